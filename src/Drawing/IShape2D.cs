/*
 * The queries every 2D shape answers: measures, position relative to a point, and relations to
 * other shapes.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Eldenex.Drawing.Drawing3D;

namespace Eldenex.Drawing
{
	public interface IShape2D : ICloneable
	{
		RectangleF BoundingBox { get; }
		float Area { get; }
		Mesh Triangulate();
		void Transform(Matrix mat);
		bool Touches(IShape2D s);
		bool IsAbove(PointF p);
		bool IsBelow(PointF p);
		bool IsLeftOf(PointF p);
		bool IsRightOf(PointF p);
		float DistanceSquaredTo(IShape2D shape);
		/// <summary>
		/// Whether all of region lies inside this shape.
		/// </summary>
		bool CompletelyContains(IShape2D region);
		bool Contains(PointF p);
		/// <summary>
		/// The fraction of shape's points that this shape contains, from 0 to 1.
		/// </summary>
		float Contains(IShape2D shape);
	}
}
