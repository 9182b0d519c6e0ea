/*
 * Provides two value containers used to edit layout elements. LayoutElementSettingsControlData
 * holds position, size, link and text category. MapSettingsControlData embeds it and adds the
 * map's angles, center point, scale and background scale factor. Each type has a DeepClone and a
 * field-by-field MembersEqual, and the outer type calls the inner one for both.
 */
using System.Drawing;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	/// <summary>
	/// Microdata container for LayoutElementSettingsControl
	/// </summary>
	internal struct LayoutElementSettingsControlData
	{
		public int LeftPosition;
		public int TopPosition;
		public int Width;
		public int Height;

		/// <summary>
		/// Address description of "hyperlinks".
		/// </summary>
		public string Link;

		/// <summary>
		/// Kind of text display (headings, body text...).
		/// </summary>
		public TextElementCategory TextCategory;

		/// <summary>
		/// Every field is a value type or an immutable string, so this gives the same result as a
		/// plain struct assignment.
		/// </summary>
		public LayoutElementSettingsControlData DeepClone()
		{
			LayoutElementSettingsControlData data = new LayoutElementSettingsControlData();
			data.LeftPosition = this.LeftPosition;
			data.TopPosition = this.TopPosition;
			data.Width = this.Width;
			data.Height = this.Height;
			data.Link = this.Link;
			data.TextCategory = this.TextCategory;
			return data;
		}

		/// <summary>
		/// Return true if all members are equal on value-basis.
		/// </summary>
		public bool MembersEqual(LayoutElementSettingsControlData other)
		{
			if (this.LeftPosition != other.LeftPosition) { return false; }
			if (this.TopPosition != other.TopPosition) { return false; }
			if (this.Width != other.Width) { return false; }
			if (this.Height != other.Height) { return false; }
			// String != compares contents; null equals only null.
			if (this.Link != other.Link) { return false; }
			if (this.TextCategory != other.TextCategory) { return false; }
			return true;
		}
	}

	/// <summary>
	/// Data container for a MapSettingsControl, containing all properties of a
	/// MapElement relevant for editing.
	/// </summary>
	internal struct MapSettingsControlData
    {
        /// <summary>
        /// Cloned and compared by calling its own DeepClone and MembersEqual.
        /// </summary>
        public LayoutElementSettingsControlData LayoutElementSettings;

        public float RotationAngle;
        public float TiltAngle;
        public float TiltAxisAngle;

        public Point CenterPoint;
        public float Scale;

		public float BackgroundScaleFactor;

        public MapSettingsControlData DeepClone()
        {
            MapSettingsControlData result = new MapSettingsControlData();
            result.LayoutElementSettings = this.LayoutElementSettings.DeepClone();
            result.RotationAngle = this.RotationAngle;
            result.TiltAngle = this.TiltAngle;
            result.TiltAxisAngle = this.TiltAxisAngle;
            result.CenterPoint = this.CenterPoint;
            result.Scale = this.Scale;
			result.BackgroundScaleFactor = this.BackgroundScaleFactor;
            return result;
        }

        public bool MembersEqual(MapSettingsControlData other)
        {
            if (!LayoutElementSettings.MembersEqual(other.LayoutElementSettings))
            {
                return false;
            }
            // Floats are compared exactly. A NaN angle never equals itself, so data holding NaN
            // never compares equal, not even to its own clone.
            if (RotationAngle != other.RotationAngle)
            {
                return false;
            }
            if (TiltAngle != other.TiltAngle)
            {
                return false;
            }
            if (TiltAxisAngle != other.TiltAxisAngle)
            {
                return false;
            }
            // Compares X and Y one by one, which gives the same result as Point equality.
            if (CenterPoint.X != other.CenterPoint.X ||
                CenterPoint.Y != other.CenterPoint.Y)
            {
                return false;
            }
            if (Scale != other.Scale)
            {
                return false;
            }
			if (BackgroundScaleFactor != other.BackgroundScaleFactor)
			{
				return false;
			}
            return true;
        }
    }

}
