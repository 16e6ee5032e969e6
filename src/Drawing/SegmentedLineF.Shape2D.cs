/*
 * The Shape2D queries of SegmentedLineF. A line has no inside: it contains only the points on
 * it and triangulates to an empty mesh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Eldenex.Drawing.Drawing2D;
using Eldenex.Drawing.Drawing3D;

namespace Eldenex.Drawing
{
	public partial class SegmentedLineF
	{
		/// <summary>
		/// The segments between consecutive points; a closed line repeats its first point, so it
		/// needs no extra closing segment.
		/// </summary>
		public IList<LineF2D> GetLineSegments()
		{
			List<LineF2D> ret = new List<LineF2D>();
			for (int i = 1; i < _points.Count; i++)
				ret.Add(new LineF2D(_points[i - 1], _points[i]));
			return ret;
		}

		public override Mesh Triangulate()
		{
			return new Mesh();
		}

		public override bool Contains(PointF p)
		{
			return _points.Contains(p) || GetLineSegments().Any(l => l.DistanceTo(p) == 0);
		}

		public override bool CompletelyContains(IShape2D region)
		{
			return PointsOf(region).All(Contains);
		}
	}
}
