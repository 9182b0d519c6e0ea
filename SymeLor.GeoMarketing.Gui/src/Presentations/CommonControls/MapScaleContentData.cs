using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	/// <summary>
	/// Datastructure to edit/save/load MapScaleElement.
	/// Needed beause MapScaleElement is a struct with readonly properties.
	/// </summary>
	internal struct MapScaleContentData
	{
		/// <summary>
		/// Description of the map scale display.
		/// </summary>
		public MapScaleDescription Description;

		/// <summary>
		/// Scale factor/denominator.
		/// </summary>
		public float Scale;

		/// <summary>
		/// Create an instance from a map scale description and scale factor/denominator.
		/// </summary>
		/// <param name="description">Description of the map scale display.</param>
		/// <param name="scale">Scale factor/denominator.</param>
		public static MapScaleContentData Create(MapScaleDescription description, float scale)
		{
			// The description is cloned so that later edits to the passed description do not
			// change this data. It must not be null.
			return new MapScaleContentData { Description = description.DeepClone(), Scale = scale };
		}

		/// <summary>
		/// Create a deep clone of this instance.
		/// </summary>
		public MapScaleContentData DeepClone()
		{
			MapScaleContentData data = new MapScaleContentData();

			data.Description = this.Description.DeepClone();
			data.Scale = this.Scale;

			return data;
		}

		/// <summary>
		/// Return true if all members are equal on value-basis.
		/// </summary>
		public bool MembersEqual(MapScaleContentData other)
		{
			if (!this.Description.MembersEqual(other.Description))
			{
				return false;
			}

			// Scales are compared exactly, without tolerance.
			if (this.Scale != other.Scale)
			{
				return false;
			}

			return true;
		}
	}
}
