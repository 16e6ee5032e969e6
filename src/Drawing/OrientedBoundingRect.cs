/*
 * A rectangle at any angle, found as the smallest-area rectangle around a set of points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Eldenex.Drawing
{
	public class OrientedBoundingRect
	{
		private PointF[] _corners;

		private OrientedBoundingRect(PointF[] corners)
		{
			_corners = corners;
		}

		/// <summary>
		/// The four corners in order around the rectangle.
		/// </summary>
		public PointF[] Corners { get { return _corners; } }

		/// <summary>
		/// The smallest rectangle has a side along an edge of the convex hull, so each hull edge
		/// direction (and the X axis) is tried and the one giving the least area is kept.
		/// </summary>
		public static OrientedBoundingRect FromPoints(IList<PointF> points)
		{
			PointF[] hull = DrawingTools.GetConvexHull(points);
			PointF[] best = null;
			float bestArea = float.MaxValue;
			for (int i = -1; i < hull.Length; i++)
			{
				float ux = 1, uy = 0;
				if (i >= 0)
				{
					PointF a = hull[i], b = hull[(i + 1) % hull.Length];
					float len = (float)Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
					if (len == 0)
						continue;
					ux = (b.X - a.X) / len;
					uy = (b.Y - a.Y) / len;
				}
				// Extents along the direction u and along its perpendicular v = (-uy, ux).
				float minU = float.MaxValue, maxU = float.MinValue, minV = float.MaxValue, maxV = float.MinValue;
				foreach (PointF p in hull)
				{
					float pu = p.X * ux + p.Y * uy, pv = p.Y * ux - p.X * uy;
					minU = Math.Min(minU, pu);
					maxU = Math.Max(maxU, pu);
					minV = Math.Min(minV, pv);
					maxV = Math.Max(maxV, pv);
				}
				float area = (maxU - minU) * (maxV - minV);
				if (best == null || area < bestArea)
				{
					bestArea = area;
					best = new PointF[] {
						new PointF(minU * ux - minV * uy, minU * uy + minV * ux),
						new PointF(maxU * ux - minV * uy, maxU * uy + minV * ux),
						new PointF(maxU * ux - maxV * uy, maxU * uy + maxV * ux),
						new PointF(minU * ux - maxV * uy, minU * uy + maxV * ux) };
				}
			}
			return new OrientedBoundingRect(best);
		}
	}
}
