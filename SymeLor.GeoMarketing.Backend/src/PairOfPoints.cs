/*
 * Holds two points as an ordered pair with a total ordering and field-wise equality, so pairs can
 * be sorted and compared.
 */
using System;
using SymeLor.GeoMarketing.Backend.Renderers;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;


using System.Drawing;


namespace SymeLor.GeoMarketing.Backend
{
	internal struct PairOfPoints : IComparable<PairOfPoints>, IEquatable<PairOfPoints>
	{
		public Point P;
		public Point Q;

		public PairOfPoints(Point p, Point q)
		{
			P = p;
			Q = q;
		}

		public int CompareTo(PairOfPoints other)
		{
			// Orders by P.Y, then P.X, then Q.Y, then Q.X: ((5,1),(0,0)) sorts before
			// ((2,3),(0,0)) because 1 < 3.
			if (P.Y != other.P.Y) return P.Y.CompareTo(other.P.Y);
			if (P.X != other.P.X) return P.X.CompareTo(other.P.X);
			if (Q.Y != other.Q.Y) return Q.Y.CompareTo(other.Q.Y);
			return Q.X.CompareTo(other.Q.X);
		}

		public bool Equals(PairOfPoints other)
		{
			return P.X == other.P.X && P.Y == other.P.Y && Q.X == other.Q.X && Q.Y == other.Q.Y;
		}
	}
}
