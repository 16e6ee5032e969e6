/*
 * An angle held in radians, made from degrees or radians and compared by size.
 */
using System;

namespace Eldenex.Drawing
{
	public struct Angle
	{
		private float _radians;

		public static readonly Angle Zero = new Angle();
		/// <summary>
		/// Larger than any other angle, a start value for searches for the smallest one.
		/// </summary>
		public static readonly Angle Max = FromRadians(float.MaxValue);

		public float Radians { get { return _radians; } }

		public static Angle FromRadians(float radians)
		{
			Angle a;
			a._radians = radians;
			return a;
		}

		public static Angle FromDegrees(float degrees)
		{
			return FromRadians(degrees * (float)Math.PI / 180f);
		}

		/// <summary>
		/// The angle whose cosine is value, from 0 to a half turn; a value just past -1 or 1 by
		/// rounding counts as -1 or 1.
		/// </summary>
		public static Angle ACos(float value)
		{
			return FromRadians((float)Math.Acos(Math.Max(-1f, Math.Min(1f, value))));
		}

		public static Angle operator -(Angle a, Angle b) { return FromRadians(a._radians - b._radians); }
		public static bool operator <(Angle a, Angle b) { return a._radians < b._radians; }
		public static bool operator >(Angle a, Angle b) { return a._radians > b._radians; }
		public static bool operator ==(Angle a, Angle b) { return a._radians == b._radians; }
		public static bool operator !=(Angle a, Angle b) { return a._radians != b._radians; }

		public override bool Equals(object obj)
		{
			return obj is Angle && ((Angle)obj)._radians == _radians;
		}

		public override int GetHashCode()
		{
			return _radians.GetHashCode();
		}
	}
}
