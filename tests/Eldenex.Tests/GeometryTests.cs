/*
 * Tests for the geometry helpers: rectangle subtraction, splitting and merging in DrawingTools;
 * convex hulls and boundary edges; angle, triangle and colour arithmetic; the SegmentedLineF
 * stroke; and Polygon2DGroup, which breaks a self-crossing outline into simple shapes and
 * triangulates them into a Mesh. P builds point arrays from flat coordinate lists. The two Area
 * overloads sum rectangle areas or mesh triangle areas, so results can be checked against the area
 * they should cover. One test draws a stroke through TestSupport's renderer and reads back the
 * vertex buffer of the single recorded draw call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Eldenex.Drawing;
using Eldenex.Drawing.Drawing3D;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Eldenex.Tests
{
	public class GeometryTests
	{
		/// <summary>
		/// Pairs the values in order as x,y. Because Length / 2 truncates, an odd trailing value is
		/// dropped.
		/// </summary>
		internal static PointF[] P(params float[] xy)
		{
			PointF[] r = new PointF[xy.Length / 2];
			for (int i = 0; i < r.Length; i++)
				r[i] = new PointF(xy[2 * i], xy[2 * i + 1]);
			return r;
		}

		static int Area(IEnumerable<Rectangle> rects) { return rects.Sum(r => r.Width * r.Height); }

		static double Deg(Angle a) { return a.Radians * 180 / Math.PI; }

		/// <summary>The summed area of a mesh's triangles.</summary>
		internal static float Area(Mesh m)
		{
			var v = m.Verticies;
			// Each triangle's area is half the absolute cross product of two of its edges, using X
			// and Y only. For example, (0,0),(10,0),(0,10) gives |10*10 - 0*0| / 2 = 50.
			return m.PolyGons.Sum(t => Math.Abs((v[t.V2].X - v[t.V1].X) * (v[t.V3].Y - v[t.V1].Y)
				- (v[t.V3].X - v[t.V1].X) * (v[t.V2].Y - v[t.V1].Y)) / 2);
		}

		[Fact]
		public void RectanglesSubtractSplitAndCombine()
		{
			Rectangle a = new Rectangle(0, 0, 10, 10), b = new Rectangle(3, 3, 4, 4);
			Rectangle[] rest = DrawingTools.Subtract(a, b);
			// The 10x10 rectangle minus the 4x4 hole leaves 100 - 16 = 84, in eight pieces around
			// the hole.
			Assert.Equal(8, rest.Length);
			Assert.Equal(84, Area(rest));
			Assert.All(rest, r => Assert.False(r.IntersectsWith(b)));
			// This b covers a's bottom-right corner, so three pieces remain. The next b only
			// touches a's right edge at x = 10 without overlapping, so a comes back whole.
			Assert.Equal(3, DrawingTools.Subtract(a, new Rectangle(5, 5, 10, 10)).Length);
			Assert.Equal(new[] { a }, DrawingTools.Subtract(a, new Rectangle(10, 0, 5, 5)));
			Rectangle isect, c;
			// Split returns the overlap through isect and the remainder of a. Here that is 100 -
			// 25 = 75.
			rest = DrawingTools.Split(a, new Rectangle(5, -5, 10, 10), out isect);
			Assert.Equal(new Rectangle(5, 0, 5, 5), isect);
			Assert.Equal(75, Area(rest));
			Assert.Equal(new[] { new Rectangle(-5, -5, 10, 10) }, DrawingTools.Split(new Rectangle(-5, -5, 10, 10), new Rectangle(20, 20, 5, 5), out isect));
			// A point inside the rectangle splits it into four pieces, while a point on its edge
			// at (0,10) leaves a single piece.
			Assert.Equal(4, DrawingTools.Split(a, new Point(4, 6)).Length);
			Assert.Single(DrawingTools.Split(a, new Point(0, 10)));
			// Combine succeeds when the rectangles line up along a full side. Overlapping spans
			// such as x 4..9 with 0..5 also merge, into 0..9. A gap (y 5 to 6) or a side shift (x
			// 1) makes it fail.
			Assert.True(DrawingTools.Combine(new Rectangle(0, 0, 5, 5), new Rectangle(0, 5, 5, 3), out c));
			Assert.Equal(new Rectangle(0, 0, 5, 8), c);
			Assert.True(DrawingTools.Combine(new Rectangle(4, 0, 5, 5), new Rectangle(0, 0, 5, 5), out c));
			Assert.Equal(new Rectangle(0, 0, 9, 5), c);
			Assert.False(DrawingTools.Combine(new Rectangle(0, 0, 5, 5), new Rectangle(0, 6, 5, 3), out c));
			Assert.False(DrawingTools.Combine(new Rectangle(0, 0, 5, 5), new Rectangle(1, 5, 5, 3), out c));
		}

		[Fact]
		public void ConvexHullKeepsTheOuterPointsInOrder()
		{
			PointF[] pts = P(5, 5, 0, 0, 3, 7, 5, -3, 10, 0, 13, 5, 10, 10, 0, 10, 6, 2, 2, 9, 12, 6);
			PointF[] hull = DrawingTools.GetConvexHull(pts);
			// Sorting makes this comparison independent of where the hull starts. The order itself
			// is checked edge by edge in the loop below.
			Assert.Equal(P(0, 0, 0, 10, 5, -3, 10, 0, 10, 10, 13, 5), hull.OrderBy(p => p.X).ThenBy(p => p.Y));
			for (int i = 0; i < hull.Length; i++)
			{
				PointF a = hull[i], b = hull[(i + 1) % hull.Length];
				// Each pair of neighbouring hull points, looked up by index in pts, must form a
				// boundary edge. Indices 1 and 6, (0,0) and (10,10), form a diagonal instead.
				Assert.True(DrawingTools.IsBoundary(Array.IndexOf(pts, a), Array.IndexOf(pts, b), pts));
			}
			Assert.False(DrawingTools.IsBoundary(1, 6, pts));
			Point[] ints = DrawingTools.FindBoundry(pts.Select(Point.Round).ToList());
			Assert.Equal(hull.Select(Point.Round), ints);
			Assert.Equal(3, DrawingTools.GetConvexHull(P(0, 0, 1, 1, 2, 0)).Length);
		}

		[Fact]
		public void AnglesTrianglesAndColours()
		{
			Assert.Equal(90, Deg(DrawingTools.AngleBetween(new Point(1, 0), Point.Empty, new Point(0, 1))), 3);
			Assert.Equal(180, Deg(DrawingTools.AngleBetween(new PointF(-2, 0), PointF.Empty, new PointF(3, 0))), 3);
			// The vectors (0,0,2) and (1,0,1) are 45 degrees apart. The two 2D calls above measure
			// the angle at their middle argument.
			Assert.Equal(45, Deg(DrawingTools.AngleBetween(new Vector3(0, 0, 2), new Vector3(1, 0, 1))), 3);
			Point o = Point.Empty, x = new Point(10, 0), y = new Point(0, 10);
			Assert.True(DrawingTools.PointInTriangle(o, x, y, new Point(2, 2)));
			// (5,5) lies on the hypotenuse and counts as inside; (6,5) lies just beyond it.
			Assert.True(DrawingTools.PointInTriangle(o, x, y, new Point(5, 5)));
			Assert.False(DrawingTools.PointInTriangle(o, x, y, new Point(6, 5)));
			Assert.False(DrawingTools.PointInTriangle(new PointF(0, 0), new PointF(0, 10), new PointF(10, 0), new PointF(-1, 1)));
			// Channels are added and capped at 255: alpha 200+100 and red 200+100 both become 255,
			// green 100+50 = 150, and blue 0+30 = 30.
			Assert.Equal(Color.FromArgb(255, 255, 150, 30),
				DrawingTools.AddColors(Color.FromArgb(200, 200, 100, 0), Color.FromArgb(100, 100, 50, 30)));
			// Channels are multiplied and scaled by 255: red 128*128/255 is about 64, green 0, and
			// blue 255*128/255 = 128.
			Assert.Equal(Color.FromArgb(255, 64, 0, 128),
				DrawingTools.ModulateColors(Color.FromArgb(255, 128, 0, 255), Color.FromArgb(255, 128, 90, 128)));
			Color c1 = Color.FromArgb(255, 0, 100, 200), c2 = Color.FromArgb(55, 255, 0, 100);
			// Halfway blending: alpha (255+55)/2 = 155, red 255/2 truncates to 127, green 50, and
			// blue (200+100)/2 = 150. At an amount of 1 the result is c2.
			Assert.Equal(Color.FromArgb(155, 127, 50, 150), DrawingTools.BlendColors(c1, c2, 0.5f));
			Assert.Equal(c2, DrawingTools.BlendColors(c1, c2, 1));
		}

		[Fact]
		public void StrokeClosesTransformsAndMeasures()
		{
			var line = new SegmentedLineF(P(0, 0, 3, 4, 3, 10));
			// The segments are 5 and 6 long, giving 11. The asserted box is one unit wider and
			// taller than the 3x10 span of the points.
			Assert.Equal(11, line.Length, 3);
			Assert.Equal(new RectangleF(0, 0, 4, 11), line.BoundingBox);
			Assert.False(line.IsClosed);
			line.Close();
			// Closing twice adds only one point, a copy of the start, so there are 4 points.
			line.Close();
			Assert.Equal(4, line.Points.Count);
			Assert.True(line.IsClosed);
			// The closing segment from (3,10) back to (0,0) adds sqrt(9 + 100) = sqrt(109).
			Assert.Equal(11 + Math.Sqrt(109), line.Length, 3);
			// With DirectX matrices the left factor applies first, so (3,4) is scaled to (6,8) and
			// then moved to (16,6).
			line.Transform(Matrix.Scaling(2, 2, 1) * Matrix.Translation(10, -2, 0));
			Assert.Equal(P(10, -2, 16, 6, 16, 18, 10, -2), line.Points);
			Assert.Equal(new RectangleF(10, -2, 7, 21), line.BoundingBox);
			Assert.Equal(22 + 2 * Math.Sqrt(109), line.Length, 3);
		}

		[Fact]
		public void StrokeSimplifiesAndSplitsAtCorners()
		{
			var s = new SegmentedLineF(P(0, 0, 5, 1, 10, 0));
			// The middle point lies 1 unit off the chord from (0,0) to (10,0). A tolerance of 0.5
			// keeps it; a tolerance of 2 drops it.
			Assert.Equal(3, SegmentedLineF.Simplify(s, 0.5f).Points.Count);
			Assert.Equal(P(0, 0, 10, 0), SegmentedLineF.Simplify(s, 2).Points);
			var zig = new SegmentedLineF(P(0, 0, 1, 0, 2, 0, 3, 5, 4, 0, 5, 0, 6, -5, 7, 0));
			// The collinear points (1,0), (4,0) and (5,0) are removed, while every peak and trough
			// is kept.
			Assert.Equal(P(0, 0, 2, 0, 3, 5, 6, -5, 7, 0), SegmentedLineF.Simplify(zig, 1).Points);
			var u = new SegmentedLineF(P(0, 0, 5, 0, 10, 0, 10, 10, 0, 10));
			// The U has 90 degree corners at (10,0) and (10,10), so a 120 degree limit splits it
			// there but not at the straight point (5,0). An 80 degree limit leaves it whole.
			SegmentedLineF[] parts = SegmentedLineF.SplitAtAngles(u, Angle.FromDegrees(120));
			Assert.Equal(3, parts.Length);
			Assert.Equal(P(0, 0, 5, 0, 10, 0), parts[0].Points);
			Assert.Equal(P(10, 0, 10, 10), parts[1].Points);
			Assert.Equal(P(10, 10, 0, 10), parts[2].Points);
			Assert.Equal(10, parts[2].Length);
			Assert.Single(SegmentedLineF.SplitAtAngles(u, Angle.FromDegrees(80)));
		}

		[Fact]
		public void StrokeDrawsAsLinesThroughTheMatrix()
		{
			Form form;
			Renderer renderer = TestSupport.NewRenderer(out form);
			renderer.BeginScene();
			new SegmentedLineF(P(0, 0, 10, 0, 10, 20)).Draw(renderer, Matrix.Translation(5, 5, 0), 0.5f, Color.Red);
			renderer.EndScene(true);
			var call = TestSupport.DeviceOf(renderer).DrawCalls.Single();
			Assert.Equal(PrimitiveType.LineList, call.PrimitiveType);
			// Two segments drawn as a line list make 2 primitives from 4 vertices.
			Assert.Equal(2, call.PrimitiveCount);
			// Each vertex is read as x, y, a third float equal to the 0.5 that was passed in, and
			// an ARGB colour. That is 16 bytes per vertex.
			var r = new BinaryReader(call.Stream.Lock(0, 0, LockFlags.ReadOnly));
			var ends = new List<PointF>();
			for (int i = 0; i < 4; i++)
			{
				ends.Add(new PointF(r.ReadSingle(), r.ReadSingle()));
				Assert.Equal(0.5f, r.ReadSingle());
				Assert.Equal(Color.Red.ToArgb(), r.ReadInt32());
			}
			// Both sides are sorted because vertex order is not part of the check. (15,5) appears
			// twice because both segments share that end.
			Assert.Equal(P(15, 5, 5, 5, 15, 25, 15, 5).OrderBy(p => p.Y).ThenBy(p => p.X), ends.OrderBy(p => p.Y).ThenBy(p => p.X));
			form.Close();
		}

		[Fact]
		public void FigureEightSeparatesIntoTwoPolygons()
		{
			var eight = new List<PointF>(P(0, 0, 10, 10, 10, 0, 0, 10));
			// The sides (0,0)-(10,10) and (10,0)-(0,10) cross at (5,5). That point is inserted
			// into both sides, and the ring is closed by repeating the first point.
			Assert.Equal(P(0, 0, 5, 5, 10, 10, 10, 0, 5, 5, 0, 10, 0, 0), Polygon2DGroup.AddIntersections(new List<PointF>(eight)));
			// The result comes back in whole numbers and closed: (0.4,0) becomes (0,0), (9.6,0.2)
			// becomes (10,0), and (10,4.5) becomes (10,4).
			Assert.Equal(P(0, 0, 10, 0, 10, 4, 0, 0), Polygon2DGroup.AddIntersections(new List<PointF>(P(0.4f, 0, 9.6f, 0.2f, 10, 4.5f))));
			// a side that runs back along another is cut where they overlap; the outline goes round both
			PointF[] overlap = P(0, 0, 20, 0, 20, 10, 10, 10, 10, 0, 15, 0, 15, -10, 0, -10);
			Assert.Equal(P(0, 0, 10, 0, 15, 0, 20, 0, 20, 10, 10, 10, 10, 0, 15, 0, 15, -10, 0, -10, 0, 0),
				Polygon2DGroup.AddIntersections(new List<PointF>(overlap)));
			// The shape is the square x 10..20, y 0..10, which is 100, plus the rectangle x 0..15,
			// y -10..0, which is 150, for 250 in total.
			Assert.Equal(250, new Polygon2DGroup(overlap).Area);
			// a side that lies wholly inside another: both its ends go into that side in order
			PointF[] inside = P(60, 0, 30, 0, 30, -40, 0, -40, 0, 0, 100, 0, 100, 40, 60, 40);
			Assert.Equal(P(60, 0, 30, 0, 30, -40, 0, -40, 0, 0, 30, 0, 60, 0, 100, 0, 100, 40, 60, 40, 60, 0),
				Polygon2DGroup.AddIntersections(new List<PointF>(inside)));
			var g = new Polygon2DGroup(eight);
			// The lobes are (0,0),(5,5),(0,10) and (10,0),(5,5),(10,10), each of area 25. (5,2)
			// lies between them, below the crossing.
			Assert.Equal(2, g.Shapes.Count);
			Assert.All(g.Shapes, s => Assert.Equal(25, s.Area, 3));
			Assert.True(g.Contains(new PointF(2, 5)) && g.Contains(new PointF(8, 5)));
			Assert.False(g.Contains(new PointF(5, 2)));
			Mesh m = g.Triangulate();
			Assert.Equal(2, m.PolyGons.Length);
			Assert.Equal(50, Area(m), 3);
			Assert.True(m.HitTest(new Point(8, 5), Matrix.Identity));
			Assert.False(m.HitTest(new Point(5, 2), Matrix.Identity));
			// Exactly opposite sides at a crossing: the walk still finds all three lobes.
			var lobes = new Polygon2DGroup(P(14, 142, 32, 125, 164, 256, 70, 201, 260, 61));
			Assert.Equal(3, lobes.Shapes.Count);
			Assert.True(lobes.Contains(new PointF(100, 210)));
		}

		[Fact]
		public void SpurIsPrunedAndConcaveOutlineTriangulates()
		{
			// an L with a spur out of its right side and back
			var g = new Polygon2DGroup(P(0, 0, 20, 0, 20, 5, 25, 5, 20, 5, 20, 10, 10, 10, 10, 20, 0, 20));
			Assert.Single(g.Shapes);
			Assert.Equal(300, g.Area, 3);
			Assert.False(g.Contains(new PointF(22, 5)));
			Mesh m = g.Triangulate();
			Assert.Equal(300, Area(m), 3);
			// (15,15) sits in the L's notch. The second triangle below reaches into that notch, so
			// the group does not contain it.
			Assert.False(m.HitTest(new Point(15, 15), Matrix.Identity));
			Assert.True(m.HitTest(new Point(5, 15), Matrix.Identity) && m.HitTest(new Point(15, 5), Matrix.Identity));
			Assert.True(g.CompletelyContains(new Polygon2D(P(1, 1, 5, 1, 5, 15))));
			Assert.False(g.CompletelyContains(new Polygon2D(P(1, 1, 15, 15, 5, 15))));
		}

		[Fact]
		public void GroupQueriesJoinItsMembers()
		{
			var g = new Polygon2DGroup(new List<PointF>(P(0, 0, 10, 10, 10, 0, 0, 10)));
			// The right lobe's edge at x = 10 is 10 units from the polygon at x = 20, so the
			// squared distance is 100.
			Assert.Equal(100, g.DistanceSquaredTo(new Polygon2D(P(20, 0, 30, 0, 30, 10))), 2);
			Assert.Equal(0, g.DistanceSquaredTo(new Polygon2D(P(8, 4, 12, 4, 12, 6))));
			// These hold when the point lies beyond the group's extent on that side. The group
			// spans 0..10 on both axes, so 11 and -1 qualify while 9 does not.
			Assert.True(g.IsLeftOf(new PointF(11, 0)) && !g.IsLeftOf(new PointF(9, 0)));
			Assert.True(g.IsRightOf(new PointF(-1, 0)) && g.IsAbove(new PointF(0, 11)) && g.IsBelow(new PointF(0, -1)));
			Assert.False(g.IsAbove(new PointF(0, 9)));
			// The result is the share of the group's vertices inside the polygon. The two lobes
			// have 6 vertices, with (5,5) counted twice. A box reaching to x = 6 holds the left
			// lobe's 3 plus the right lobe's (5,5), giving 4/6.
			Assert.Equal(1, g.PointsInside(new Polygon2D(P(-1, -1, 11, -1, 11, 11, -1, 11))));
			Assert.Equal(4f / 6, g.PointsInside(new Polygon2D(P(-1, -1, 6, -1, 6, 11, -1, 11))), 3);
			Assert.Equal(0, g.PointsInside(g));
			// This returns the share of the given polygon's points that lie inside the group. In
			// the second polygon, (1,4) and (2,4) fall inside the left lobe and (12,6) and (13,6)
			// do not, giving 0.5.
			Assert.Equal(1, g.Contains(new Polygon2D(P(1, 4, 2, 4, 2, 6))));
			Assert.Equal(0.5f, g.Contains(new Polygon2D(P(1, 4, 2, 4, 12, 6, 13, 6))));
		}
	}
}
