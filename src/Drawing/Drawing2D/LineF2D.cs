/*
 * A 2D segment from Start to End, with the intersection, projection and distance tests the
 * polygon code builds on.
 */
using System;
using System.Drawing;

namespace Eldenex.Drawing.Drawing2D
{
	public struct LineF2D
	{
		public PointF Start;
		public PointF End;

		public LineF2D(PointF start, PointF end)
		{
			Start = start;
			End = end;
		}

		/// <summary>
		/// Whether the two segments share a point, ends included. For segments on one line that
		/// overlap, collinear is set and point is the overlap's end nearest Start; otherwise point
		/// is the crossing.
		/// </summary>
		public bool Intersects(LineF2D line, out PointF point, out bool collinear)
		{
			float rx = End.X - Start.X, ry = End.Y - Start.Y;
			float sx = line.End.X - line.Start.X, sy = line.End.Y - line.Start.Y;
			float qx = line.Start.X - Start.X, qy = line.Start.Y - Start.Y;
			float denom = rx * sy - ry * sx;
			point = PointF.Empty;
			collinear = false;
			if (denom == 0)
			{
				if (qx * ry - qy * rx != 0)
					return false;
				float t0 = Intersect(line.Start), t1 = Intersect(line.End);
				// When this segment has zero length, t0 and t1 are NaN and it meets nothing.
				if (!(Math.Max(t0, t1) >= 0 && Math.Min(t0, t1) <= 1))
					return false;
				float t = Math.Max(0, Math.Min(t0, t1));
				point = new PointF(Start.X + t * rx, Start.Y + t * ry);
				collinear = true;
				return true;
			}
			float ta = (qx * sy - qy * sx) / denom;
			float ub = (qx * ry - qy * rx) / denom;
			if (ta < 0 || ta > 1 || ub < 0 || ub > 1)
				return false;
			// An end of the other segment is taken as it is, so a touch at a vertex is exact.
			point = (ub == 0 || ub == 1) ? new PointF(line.Start.X + ub * sx, line.Start.Y + ub * sy)
				: new PointF(Start.X + ta * rx, Start.Y + ta * ry);
			return true;
		}

		/// <summary>
		/// The parameter of p projected onto the line: 0 at Start, 1 at End.
		/// </summary>
		public float Intersect(PointF p)
		{
			float rx = End.X - Start.X, ry = End.Y - Start.Y;
			return ((p.X - Start.X) * rx + (p.Y - Start.Y) * ry) / (rx * rx + ry * ry);
		}

		/// <summary>
		/// The distance from p to the nearest point of the segment.
		/// </summary>
		public float DistanceTo(PointF p)
		{
			float t = Intersect(p);
			if (!(t > 0))
				return DrawingTools.Distance(Start, p);
			if (t >= 1)
				return DrawingTools.Distance(End, p);
			float rx = End.X - Start.X, ry = End.Y - Start.Y;
			return Math.Abs(rx * (p.Y - Start.Y) - ry * (p.X - Start.X)) / (float)Math.Sqrt(rx * rx + ry * ry);
		}
	}
}
