/*
 * A 3D direction and length in spherical form: an inclination from the Z axis, an azimuth
 * around it measured from the X axis, and a radius.
 */
using System;
using Microsoft.DirectX;

namespace Eldenex.Drawing
{
	public struct Polar3
	{
		public Angle Inclination;
		public Angle Azimuth;
		public float Radius;

		public Polar3(Angle inclination, Angle azimuth, float radius)
		{
			Inclination = inclination;
			Azimuth = azimuth;
			Radius = radius;
		}

		/// <summary>
		/// Inclination 0 points along +Z; a quarter turn with azimuth 0 points along +X.
		/// </summary>
		public Vector3 GetCartesian()
		{
			double s = Math.Sin(Inclination.Radians);
			return new Vector3((float)(Radius * s * Math.Cos(Azimuth.Radians)),
				(float)(Radius * s * Math.Sin(Azimuth.Radians)),
				(float)(Radius * Math.Cos(Inclination.Radians)));
		}
	}
}
