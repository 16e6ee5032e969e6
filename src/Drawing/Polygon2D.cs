/*
 * A simple polygon: a point list whose last point joins back to the first. It measures and
 * tests itself against points and other shapes, and fills itself with triangles by ear clipping.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Eldenex.Drawing.Drawing2D;
using Eldenex.Drawing.Drawing3D;

namespace Eldenex.Drawing
{
	[Serializable]
	public class Polygon2D : Shape2D, IPointShape2D
	{
		private List<PointF> _points;

		public Polygon2D(IList<PointF> points)
		{
			_points = new List<PointF>(points);
		}

		public IList<PointF> Points { get { return _points; } }

		public override RectangleF BoundingBox { get { return DrawingTools.FindBounds(_points); } }

		/// <summary>
		/// Twice the signed area by the shoelace formula; its sign gives the winding.
		/// </summary>
		private float DoubleSignedArea()
		{
			float sum = 0;
			for (int i = 0, j = _points.Count - 1; i < _points.Count; j = i++)
				sum += _points[j].X * _points[i].Y - _points[i].X * _points[j].Y;
			return sum;
		}

		public override float Area { get { return Math.Abs(DoubleSignedArea()) / 2; } }

		/// <summary>
		/// The segments between neighbouring points, the last one closing back to the first.
		/// </summary>
		public IList<LineF2D> GetLineSegments()
		{
			List<LineF2D> ret = new List<LineF2D>();
			for (int i = 0; i < _points.Count; i++)
				ret.Add(new LineF2D(_points[i], _points[(i + 1) % _points.Count]));
			return ret;
		}

		/// <summary>
		/// Even-odd test: counts the edges a ray from p towards +X crosses.
		/// </summary>
		public override bool Contains(PointF p)
		{
			bool inside = false;
			for (int i = 0, j = _points.Count - 1; i < _points.Count; j = i++)
			{
				PointF a = _points[i], b = _points[j];
				if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
					inside = !inside;
			}
			return inside;
		}

		/// <summary>
		/// Every point of region lies inside and no outline of region meets this one.
		/// </summary>
		public override bool CompletelyContains(IShape2D region)
		{
			return PointsOf(region).All(Contains) && !EdgesMeet(this, region);
		}

		public override void Transform(Matrix mat)
		{
			for (int i = 0; i < _points.Count; i++)
			{
				Vector3 v = new Vector3(_points[i].X, _points[i].Y, 0);
				v.TransformCoordinate(mat);
				_points[i] = new PointF(v.X, v.Y);
			}
		}

		/// <summary>
		/// Ear clipping: repeatedly cuts off a corner that turns the polygon's way and holds no
		/// other point, until one triangle is left. Points repeating their neighbour are skipped,
		/// and a corner with no area is dropped without a triangle. Stops if no corner can be cut,
		/// which happens only for an outline that crosses itself.
		/// </summary>
		public override Mesh Triangulate()
		{
			int n = _points.Count;
			List<int> ring = new List<int>();
			for (int i = 0; i < n; i++)
				if (_points[i] != _points[(i + n - 1) % n])
					ring.Add(i);
			float winding = DoubleSignedArea() < 0 ? -1 : 1;
			List<Mesh.Polygon> tris = new List<Mesh.Polygon>();
			int k = 0, misses = 0;
			while (ring.Count > 2 && misses < ring.Count)
			{
				k %= ring.Count;
				int ia = ring[(k + ring.Count - 1) % ring.Count], ib = ring[k], ic = ring[(k + 1) % ring.Count];
				PointF a = _points[ia], b = _points[ib], c = _points[ic];
				float turn = ((b.X - a.X) * (c.Y - b.Y) - (b.Y - a.Y) * (c.X - b.X)) * winding;
				bool ear = turn == 0 || (turn > 0 && !ring.Any(j => _points[j] != a && _points[j] != b
					&& _points[j] != c && DrawingTools.PointInTriangle(a, b, c, _points[j])));
				if (ear)
				{
					if (turn != 0)
						tris.Add(new Mesh.Polygon(ia, ib, ic));
					ring.RemoveAt(k);
					misses = 0;
				}
				else
				{
					k++;
					misses++;
				}
			}
			CustomVertex.PositionColoredTextured[] verts = new CustomVertex.PositionColoredTextured[n];
			for (int i = 0; i < n; i++)
			{
				verts[i].X = _points[i].X;
				verts[i].Y = _points[i].Y;
			}
			return new Mesh(verts, tris.ToArray());
		}

		public override object Clone()
		{
			return new Polygon2D(_points);
		}
	}
}
