using System;

namespace SymeLor.GeoMarketing.Gui
{
  public class SourceColumnWrapper
  {
    bool _Matched;
    bool _ImportMatchColumn = false;

    SymeLor.GeoMarketing.Api.ImportColumnMatching _ImportColumnConfig = new SymeLor.GeoMarketing.Api.ImportColumnMatching(
         "", "-2147483648", "", "", SymeLor.GeoMarketing.Api.LayerColumnType.String, SymeLor.GeoMarketing.Api.ColumnImportAction.Overwrite, -1, true,
         (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone() );

    public char DecimalChar
    {
      get { return ((System.Globalization.NumberFormatInfo)_ImportColumnConfig.Format).NumberDecimalSeparator[0]; }
      set
      {
        ((System.Globalization.NumberFormatInfo)_ImportColumnConfig.Format).NumberDecimalSeparator = value.ToString();
      }
    }
    public bool Initialize
    {
      get { return _ImportColumnConfig.Initialize; }
      set
      {
        _ImportColumnConfig.Initialize = value;
      }
    }
    public IFormatProvider NumberFormat
    {
      get { return _ImportColumnConfig.Format; }
    }
    public char GroupChar
    {
      get { return ((System.Globalization.NumberFormatInfo)_ImportColumnConfig.Format).NumberGroupSeparator[0]; }
      set
      {
        ((System.Globalization.NumberFormatInfo)_ImportColumnConfig.Format).NumberGroupSeparator = value.ToString();
      }
    }
    public bool AddUp
    {
      get
      {
        return _ImportColumnConfig.Action == SymeLor.GeoMarketing.Api.ColumnImportAction.AddUp;
      }
      set
      {
        if (value)
          _ImportColumnConfig.Action = SymeLor.GeoMarketing.Api.ColumnImportAction.AddUp;
        else
          _ImportColumnConfig.Action = SymeLor.GeoMarketing.Api.ColumnImportAction.Overwrite;
      }
    }
    public SymeLor.GeoMarketing.Api.ColumnImportAction Action
    {
      get { return _ImportColumnConfig.Action; }
      set { _ImportColumnConfig.Action = value; }
    }
    public int SourceColumnIndex
    {
      get { return _ImportColumnConfig.SourceColumnIndex; }
      set { _ImportColumnConfig.SourceColumnIndex = value; }
    }
    public string SourceColumnName
    {
      get { return _ImportColumnConfig.SourceColumnName; }
      set { _ImportColumnConfig.SourceColumnName = value; }
    }
    public string LayerColumnName
    {
      get { return _ImportColumnConfig.TargetColumnName; }
      set { _ImportColumnConfig.TargetColumnName = value; }
    }
    public bool Matched
    {
      get { return _Matched; }
      set
      {
        _Matched = value;
        if (ColumnMatched != null)
          ColumnMatched(this, null);
      }
    }
    public bool IsImportMatchColumn
    {
      get { return _ImportMatchColumn; }
      set { _ImportMatchColumn = value; }
    }
    public String LayerColumnKey
    {
      get { return _ImportColumnConfig.TargetColumnKey; }
      set { _ImportColumnConfig.TargetColumnKey = value; }
    }
    public SymeLor.GeoMarketing.Api.ImportColumnMatching ColumnConfig
    {
      get { return _ImportColumnConfig; }
      set { _ImportColumnConfig = value; }
    }
    public SymeLor.GeoMarketing.Api.LayerColumnType ColumnType
    {
      get { return _ImportColumnConfig.TargetColumnType; }
      set { _ImportColumnConfig.TargetColumnType = value; }
    }

    public override string ToString()
    {
      return SourceColumnName;
    }

    public event EventHandler ColumnMatched;

    
  }
}
