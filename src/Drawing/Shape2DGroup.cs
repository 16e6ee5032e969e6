/*
 * Treats a non-empty list of 2D shapes as one shape by sending each geometric query to every
 * member and merging the answers. Queries about any part of the group, Touches and Contains on a
 * point, succeed when one member succeeds. Directional and containment tests need every member to
 * agree. Measures are merged by union, sum or minimum.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using System.Drawing;
using Eldenex.Drawing.Drawing3D;

namespace Eldenex.Drawing
{
	public class Shape2DGroup : Shape2D
	{
		private IList<IShape2D> _shapes;

		public IList<IShape2D> Shapes
		{
			get { return _shapes; }
		}

		/// <summary>
		/// The list is kept by reference, not copied. Requiring at least one shape is what lets
		/// BoundingBox start from the first member. A null list throws NullReferenceException on
		/// the Count check.
		/// </summary>
		public Shape2DGroup(IList<IShape2D> shapes)
		{
			if(shapes.Count == 0) 
				throw new ApplicationException("Must be at least 1 Shape");
			_shapes = shapes;
		}

		public override Mesh Triangulate()
		{
			Mesh m = new Mesh();
			// The loop variable is typed Shape2D, so every member must derive from Shape2D or the
			// implicit cast throws InvalidCastException.
			foreach (Shape2D p in _shapes)
			{
				m.Combine(p.Triangulate());
			}
			return m;
		}

		public override RectangleF BoundingBox
		{
			get
			{
				RectangleF rTmp = _shapes[0].BoundingBox;
				for(int i = 1; i < _shapes.Count; i++)
					rTmp = RectangleF.Union(rTmp, _shapes[i].BoundingBox);
				return rTmp;
			}
		}

		public override float Area
		{
			get
			{
				// Members' areas are simply added, so a region where two members overlap is
				// counted once for each member.
				float area = 0;
				foreach (IShape2D shape in _shapes)
				{
					area += shape.Area;
				}
				return area;
			}
		}

		#region ITransformable Members

		public override void Transform(Matrix mat)
		{
			foreach (IShape2D shape in _shapes)
			{
				shape.Transform(mat);
			}
		}

		#endregion

		public override bool Touches(IShape2D s)
		{
			foreach (IShape2D shape in _shapes)
			{
				if (shape.Touches(s)) return true;
			}
			return false;
		}

		public override bool IsAbove(PointF p)
		{
			foreach (IShape2D shape in _shapes)
			{
				if (!shape.IsAbove(p)) return false;
			}
			return true;
		}

		public override float DistanceSquaredTo(IShape2D poly)
		{
			// The group's distance is the smallest distance from any member to poly.
			float min = float.MaxValue;
			foreach (IShape2D shape in _shapes)
			{
				float actual = shape.DistanceSquaredTo(poly);
				min = Math.Min(min, actual);
			}
			return min;
		}

		public override bool IsBelow(PointF p)
		{
			foreach (IShape2D shape in _shapes)
			{
				if (!shape.IsBelow(p)) return false;
			}
			return true;
		}

		public override bool IsLeftOf(PointF p)
		{
			foreach (IShape2D shape in _shapes)
			{
				if (!shape.IsLeftOf(p)) return false;
			}
			return true;
		}

		public override bool IsRightOf(PointF p)
		{
			foreach (IShape2D shape in _shapes)
			{
				if (!shape.IsRightOf(p)) return false;
			}
			return true;
		}

		public override bool CompletelyContains(IShape2D region)
		{
			foreach (IShape2D shape in _shapes)
			{
				if (!shape.CompletelyContains(region)) return false;
			}
			return true;
		}

		public override bool Contains(PointF p)
		{
			foreach (IShape2D shape in _shapes)
			{
				if (shape.Contains(p)) return true;
			}
			return false;
		}

		/// <summary>
		/// The members' results are added, so two members returning 0.25 and 0.5 give 0.75.
		/// </summary>
		public override float Contains(IShape2D shape)
		{
			float sum = 0;
			foreach (IShape2D sh in _shapes)
			{
				sum += sh.Contains(shape);
			}
			return sum;
		}

		public override object Clone()
		{
			// Each member's own Clone result goes into a new array. An array is fixed-size, so
			// calling Add on the clone's Shapes throws NotSupportedException.
			IShape2D[] newShapes = new IShape2D[_shapes.Count];
			for (int i = 0; i < _shapes.Count; i++)
				newShapes[i] = (IShape2D)_shapes[i].Clone();
			return new Shape2DGroup(newShapes);
		}
	}
}
