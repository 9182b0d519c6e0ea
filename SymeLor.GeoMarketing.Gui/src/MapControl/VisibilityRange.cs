/*
 * Edits a map layer's object or label visibility range as two scale properties. The constructor
 * copies the layer's current from and to scales into fields. Each setter updates its field, builds
 * a new API range from both fields and assigns it back to the layer, optionally inside a layout
 * transaction start and commit. Through LocalizedObject, FromScale is listed before ToScale, and
 * string-table prefixes are chosen by range type.
 */
using System.ComponentModel;
using System.Drawing.Design;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.MapControl
{
	internal class VisibilityRange : LocalizedObject
	{
		#region private data

        SymeLor.GeoMarketing.Api.MapLayer _MapLayer;
        /// <summary>
        /// Decides which of the layer's two ranges is read and written; the constructor always
        /// overwrites this initial value.
        /// </summary>
        VisibilityRangeType _vrType = VisibilityRangeType.Objects;
		private float _FromScale;
		private float _ToScale;

		/// <summary>
		/// Start and commit are separate flags, so a caller can open a transaction without closing
		/// it, or close one it did not open.
		/// </summary>
		private bool _ShouldStartTransaction;
		private bool _ShouldCommitTransaction;

		#endregion

		#region constructors
		
		public VisibilityRange(SymeLor.GeoMarketing.Api.MapLayer MapLayer, VisibilityRangeType vrType, bool ShouldStartTransaction, bool ShouldCommitTransaction)
		{
			this._MapLayer = MapLayer;
            this._vrType = vrType;
            // Any type other than Objects reads the label range here, while the setters write only
            // for Objects or Labels.
            switch (_vrType)
            {
                case VisibilityRangeType.Objects:
                    this._FromScale = this._MapLayer.ObjectVisibilityRange.FromScale;
                    this._ToScale = this._MapLayer.ObjectVisibilityRange.ToScale;
                    break;
                default:
                    this._FromScale = this._MapLayer.LabelVisibilityRange.FromScale;
                    this._ToScale = this._MapLayer.LabelVisibilityRange.ToScale;
                    break;
            }

			this._ShouldStartTransaction = ShouldStartTransaction;
			this._ShouldCommitTransaction = ShouldCommitTransaction;

			// The prefix is read when GetProperties first runs, so it must be set here, before any
			// descriptor lookup.
			this.StringTablePrefix = 
                _vrType == VisibilityRangeType.Objects
                ? "ObjectProp_MapControlItem_ObjectVisibility_"
                : "ObjectProp_MapControlItem_LabelVisibility_";

			// These names match the two public properties and fix their order, as long as the
			// descriptor finds exactly two properties.
			this.OrderedProperties = new string[] {"FromScale", "ToScale"};
		}

        #endregion

        #region public properties

		[TypeConverter("SymeLor.GeoMarketing.Gui.MapControl.ScaleConverter"), 
		Editor("SymeLor.GeoMarketing.Gui.MapControl.ScaleEditor", typeof(UITypeEditor))]
		public float FromScale
		{
			get
			{
				return _FromScale;
			}
			set
			{
				// The transaction starts before the layer changes and commits after it, so the
				// assignment falls inside it.
				if (_ShouldStartTransaction) 
				{
					this._MapLayer.Map.Layout.StartTransaction("TA_ChangeProperties");
				}
				// The whole range is rebuilt from both stored scales, so the other bound is
				// written back as it was last read or set here. A change made to the layer by
				// other code after construction would be overwritten.
				_FromScale = value;
                if (_vrType == VisibilityRangeType.Objects)
                {
                    this._MapLayer.ObjectVisibilityRange = this.CreateApiVisibilityRange();
                }
                else if (_vrType == VisibilityRangeType.Labels)
                {
                    this._MapLayer.LabelVisibilityRange = this.CreateApiVisibilityRange();
                }
				if (_ShouldCommitTransaction) 
				{
					this._MapLayer.Map.Layout.CommitTransaction();
				}
			}
		}

		[TypeConverter("SymeLor.GeoMarketing.Gui.MapControl.ScaleConverter"), 
		Editor("SymeLor.GeoMarketing.Gui.MapControl.ScaleEditor", typeof(UITypeEditor))]
		public float ToScale
		{
			get
			{
				return _ToScale;
			}
			set
			{
				if (_ShouldStartTransaction) 
				{
					this._MapLayer.Map.Layout.StartTransaction("TA_ChangeProperties");
				}
				// As in FromScale, FromScale is written back from its stored field together with
				// the new ToScale.
				_ToScale = value;
                if (_vrType == VisibilityRangeType.Objects)
                {
                    this._MapLayer.ObjectVisibilityRange = this.CreateApiVisibilityRange();
                }
                else if (_vrType == VisibilityRangeType.Labels)
                {
                    this._MapLayer.LabelVisibilityRange = this.CreateApiVisibilityRange();
                }
				if (_ShouldCommitTransaction) 
				{
					this._MapLayer.Map.Layout.CommitTransaction();
				}

			}
		}

		#endregion

        #region internal methods

		/// <summary>
		/// Builds a new API range from the current fields; for example, fields of 1000 and 50000
		/// give a range from 1000 to 50000.
		/// </summary>
		internal SymeLor.GeoMarketing.Api.VisibilityRange CreateApiVisibilityRange()
		{
			return new SymeLor.GeoMarketing.Api.VisibilityRange(this._FromScale, this._ToScale);
		}

        #endregion
        #region serialization in designer

        /// <summary>
        /// Returning false keeps the designer from writing FromScale into generated code; ToScale
        /// below is handled the same way.
        /// </summary>
        private bool ShouldSerializeFromScale()
        {
            return false;
        }

        private bool ShouldSerializeToScale()
        {
            return false;
        }

        #endregion 

    }
}
