/*
 * Plain value type holding the metadata fields of a generated document, with a factory that fills
 * them with defaults.
 */
using System;
using Infragistics.Documents.Report;

namespace SymeLor.GeoMarketing.Gui
{
  public struct PdfInfo
  {
    public string Author;
    public string Category;
    public string Comments;
    public string Company;
    public string Copyright;
    public DateTime Created;
    public string Creator;
    public string Keywords;
    public string Manager;
    public DateTime Modified;
    public string Subject;
    public string Title;
    /// <summary>
    /// Unlike default(PdfInfo), whose strings are null, this gives empty strings. Created and
    /// Modified each come from their own DateTime.Now call, in local time.
    /// </summary>
    public static PdfInfo CreateDefault()
    {
      PdfInfo info = new PdfInfo();
      info.Author = "";
      info.Category = "";
      info.Comments = "";
      info.Company = "";
      info.Copyright = "";
      info.Created = DateTime.Now;
      info.Creator = "SymeLor GeoMarketing reporting engine";
      info.Keywords = "";
      info.Manager = "";
      info.Modified = DateTime.Now;
      info.Subject = "";
      info.Title = "";
      return info;
    }
  }
}
