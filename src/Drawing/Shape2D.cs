/*
 * Base of the 2D shapes. Point shapes share its queries, which read the points and segments of
 * any shape, a group's through its members; a group overrides them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.DirectX;
using Eldenex.Drawing.Drawing2D;
using Eldenex.Drawing.Drawing3D;

namespace Eldenex.Drawing
{
	[Serializable]
	public abstract class Shape2D : IShape2D
	{
		public abstract RectangleF BoundingBox { get; }
		public abstract float Area { get; }
		public abstract Mesh Triangulate();
		public abstract void Transform(Matrix mat);
		public abstract bool CompletelyContains(IShape2D region);
		public abstract bool Contains(PointF p);
		public abstract object Clone();

		/// <summary>
		/// Orders shapes from the smallest area to the largest.
		/// </summary>
		public static int CompareByArea(IShape2D a, IShape2D b)
		{
			return a.Area.CompareTo(b.Area);
		}

		protected static IList<PointF> PointsOf(IShape2D s)
		{
			IPointShape2D ps = s as IPointShape2D;
			if (ps != null)
				return ps.Points;
			List<PointF> ret = new List<PointF>();
			foreach (IShape2D member in ((Shape2DGroup)s).Shapes)
				ret.AddRange(PointsOf(member));
			return ret;
		}

		protected static IList<LineF2D> SegmentsOf(IShape2D s)
		{
			IPointShape2D ps = s as IPointShape2D;
			if (ps != null)
				return ps.GetLineSegments();
			List<LineF2D> ret = new List<LineF2D>();
			foreach (IShape2D member in ((Shape2DGroup)s).Shapes)
				ret.AddRange(SegmentsOf(member));
			return ret;
		}

		/// <summary>
		/// Whether a segment of a meets a segment of b.
		/// </summary>
		protected static bool EdgesMeet(IShape2D a, IShape2D b)
		{
			IList<LineF2D> other = SegmentsOf(b);
			foreach (LineF2D l1 in SegmentsOf(a))
			{
				foreach (LineF2D l2 in other)
				{
					PointF p;
					bool collinear;
					if (l1.Intersects(l2, out p, out collinear))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The shapes touch when their outlines meet or one holds a point of the other.
		/// </summary>
		public virtual bool Touches(IShape2D s)
		{
			return EdgesMeet(this, s) || PointsOf(s).Any(Contains) || PointsOf(this).Any(s.Contains);
		}

		/// <summary>
		/// 0 for shapes that touch, else the smallest squared distance from a point of one to a
		/// segment of the other.
		/// </summary>
		public virtual float DistanceSquaredTo(IShape2D s)
		{
			if (Touches(s))
				return 0;
			float min = float.MaxValue;
			foreach (LineF2D l in SegmentsOf(s))
				foreach (PointF p in PointsOf(this))
					min = Math.Min(min, l.DistanceTo(p));
			foreach (LineF2D l in SegmentsOf(this))
				foreach (PointF p in PointsOf(s))
					min = Math.Min(min, l.DistanceTo(p));
			return min * min;
		}

		/// <summary>
		/// The share of the shape's points that lie inside this one.
		/// </summary>
		public virtual float Contains(IShape2D s)
		{
			IList<PointF> points = PointsOf(s);
			return (float)points.Count(Contains) / points.Count;
		}

		// Screen coordinates: Y grows downwards, so "above" means a smaller Y.
		public virtual bool IsAbove(PointF p) { return PointsOf(this).All(q => q.Y < p.Y); }
		public virtual bool IsBelow(PointF p) { return PointsOf(this).All(q => q.Y > p.Y); }
		public virtual bool IsLeftOf(PointF p) { return PointsOf(this).All(q => q.X < p.X); }
		public virtual bool IsRightOf(PointF p) { return PointsOf(this).All(q => q.X > p.X); }
	}
}
