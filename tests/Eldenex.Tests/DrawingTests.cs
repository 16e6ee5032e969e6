using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Eldenex.Drawing;
using Microsoft.DirectX;
using Xunit;
using static Eldenex.Tests.GeometryTests;

namespace Eldenex.Tests
{
	using Drawing = Eldenex.Drawing.Drawing;

	public class DrawingTests
	{
		static SegmentedLineF L(params float[] xy) { return new SegmentedLineF(P(xy)); }

		[Fact]
		public void StudyDataBoundsCloneAndRemove()
		{
			Drawing d = Drawing.FromStudyData("0C0P100C0P100C50S10C10P20C40");
			Assert.Equal(2, d.Strokes.Count);
			Assert.Equal(P(0, 0, 100, 0, 100, 50), d.Strokes[0].Points);
			Assert.Equal(P(10, 10, 20, 40), d.Strokes[1].Points);
			Assert.Equal(new RectangleF(0, 0, 101, 51), d.BoundingBox);
			Assert.Throws<FormatException>(() => Drawing.FromStudyData("1C2PS"));
			Drawing copy = (Drawing)d.Clone();
			copy.Transform(Matrix.Translation(5, 0, 0));
			Assert.Equal(new RectangleF(5, 0, 101, 51), copy.BoundingBox);
			Assert.Equal(new RectangleF(0, 0, 101, 51), d.BoundingBox);
			d.RemoveStroke();
			Assert.Equal(P(0, 0, 100, 0, 100, 50), d.Strokes.Single().Points);
			d.RemoveStroke();
			d.RemoveStroke();
			Assert.Equal(RectangleF.Empty, d.BoundingBox);
			Assert.Equal(2, copy.Strokes.Count);
		}

		[Fact]
		public void StrokesSimplifyOnTheDrawingsScale()
		{
			// 401 by 201: the tolerance is 4.01 for every stroke
			var d = new Drawing(new[] { L(0, 0, 200, 3, 400, 0), L(0, 200, 200, 195, 400, 200), L(0, 0, 5, 3, 10, 0) });
			IList<SegmentedLineF> s = d.GetSimplifedStrokes();
			Assert.Equal(P(0, 0, 400, 0), s[0].Points);
			Assert.Equal(3, s[1].Points.Count);
			Assert.Equal(2, s[2].Points.Count);
			Assert.Equal(3, SegmentedLineF.Simplify(d.Strokes[2], 0.1f).Points.Count);
			Assert.Empty(new Drawing().GetSimplifedStrokes());
		}

		[Fact]
		public void ShapesAreClosedOutlinesSortedByArea()
		{
			var d = new Drawing(new[] { L(0, 0, 100, 0, 100, 100, 0, 100), L(200, 0, 210, 0, 210, 10), L(300, 0, 320, 0, 320, 20, 300, 20) });
			IShape2D[] shapes = d.GetShapes();
			Assert.Equal(new float[] { 50, 400, 10000 }, shapes.Select(s => s.Area));
			Assert.All(shapes, s => Assert.IsType<Polygon2DGroup>(s));
			Assert.True(shapes[2].Contains(new PointF(50, 50)));
			Assert.Equal(4, d.Strokes[0].Points.Count);
			Assert.Empty(new Drawing().GetShapes());
		}

		[Fact]
		public void OrientedBoundingRectFollowsATiltedShape()
		{
			var d = new Drawing(new[] { L(50, 0, 100, 50, 50, 100, 0, 50) });
			PointF[] c = d.GetOrientedBoundingRect().Corners;
			Assert.Equal(4, c.Length);
			float twiceArea = 0;
			for (int i = 0; i < 4; i++)
			{
				twiceArea += c[i].X * c[(i + 1) % 4].Y - c[(i + 1) % 4].X * c[i].Y;
				Assert.Contains(P(50, 0, 100, 50, 50, 100, 0, 50), p => DrawingTools.Distance(p, c[i]) < 0.01f);
			}
			Assert.Equal(5000, Math.Abs(twiceArea) / 2, 0);
		}

		[Fact]
		public void CombineStrokesJoinsNearEnds()
		{
			var d = new Drawing();
			SegmentedLineF[] strokes = { L(0, 0, 50, 0), L(100, 0, 52, 1), L(0, 100, 50, 100), L(2, 2, 10, 10, 2, 3),
				L(-50, 0, -2, 1), L(-52, 1, -100, 0), L(102, 0, 150, 0) };
			var map = new List<List<int>>();
			SegmentedLineF[] joined = d.CombineStrokes(strokes, 5, map);
			Assert.Equal(3, joined.Length);
			Assert.Equal(P(-100, 0, -52, 1, -50, 0, -2, 1, 0, 0, 50, 0, 52, 1, 100, 0, 102, 0, 150, 0), joined[0].Points);
			Assert.Same(strokes[2], joined[1]);
			Assert.Same(strokes[3], joined[2]);
			Assert.Equal(new[] { new[] { 0, 1, 4, 5, 6 }, new[] { 2 }, new[] { 3 } }, map.Select(m => m.ToArray()));
		}
	}
}
