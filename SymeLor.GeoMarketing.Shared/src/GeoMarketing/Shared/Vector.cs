using System;

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// Integer displacement in layout or pixel units.
	/// </summary>
	[Serializable]
	public struct Vector
	{
		public int x;
		public int y;

		public Vector(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}

	/// <summary>
	/// Float displacement or direction.
	/// </summary>
	[Serializable]
	public struct VectorF
	{
		public float x;
		public float y;

		public VectorF(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// The vector scaled to length 1; the zero vector stays zero.
		/// </summary>
		public VectorF UnitVector()
		{
			double length = Math.Sqrt((double)x * x + (double)y * y);
			if (length == 0)
				return this;
			return new VectorF((float)(x / length), (float)(y / length));
		}
	}
}
