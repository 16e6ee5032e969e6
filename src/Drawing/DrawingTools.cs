/*
 * Static 2D geometry and colour helpers: rectangle splitting, subtraction and merging, distances,
 * angles, point-in-triangle tests, bounds, colour arithmetic and a convex hull. Subtract is built
 * from SplitHorizontal and SplitVertical, and Split(a, b, out isect) builds on Subtract.
 * GetConvexHullIndices computes the hull by dividing the points along the line between the x
 * extremes and handing each side to the recursive QuickHull; FindBoundry and GetConvexHull wrap it
 * to return points. Several overloads convert Point or PointF to DirectX Vector2 and defer to one
 * vector version.
 */
using System;
using System.Collections.Generic;

using System.Drawing;

namespace Eldenex.Drawing
{
    public static class DrawingTools
    {
        /// <summary>
        /// Returns the parts of a not covered by b as up to eight non-overlapping rectangles. E.g.
        /// a=(0,0,10,10), b=(3,3,4,4): cuts at y=3 and y=7 give three bands, cuts at x=3 and x=7
        /// give nine pieces, and dropping the centre one leaves eight.
        /// </summary>
        public static Rectangle[] Subtract(Rectangle a, Rectangle b)
        {
            // no overlap, nothing to subtract; an empty b, such as a disjoint pair's intersection,
            // overlaps nothing
            if (b.Width <= 0 || b.Height <= 0 || a.Left >= b.Right || a.Right <= b.Left || a.Top >= b.Bottom || a.Bottom <= b.Top)
                return new Rectangle[] { a };

            // first, cut all first level rectangles on the top and bottom of b
            Rectangle[] rects = SplitHorizontal(a, b.Top);

            // cut the new set of rectangles in the center level
            List<Rectangle> rectList = new List<Rectangle>();
            // A cut line outside a piece leaves the piece whole, so pieces that don't reach
            // b.Bottom pass through unchanged.
            foreach (Rectangle rect in rects)
                rectList.AddRange(SplitHorizontal(rect, b.Bottom));

            // get rid of all the left and right side rectangles
            List<Rectangle> rectList2 = new List<Rectangle>();
            foreach (Rectangle rect in rectList)
                rectList2.AddRange(SplitVertical(rect, b.Left));
            List<Rectangle> rectList3 = new List<Rectangle>();
            foreach (Rectangle rect in rectList2)
                rectList3.AddRange(SplitVertical(rect, b.Right));

            // rectList3 contains one rectangle inside the b rectangle, so remove it
            rects = new Rectangle[rectList3.Count - 1];
            // Exactly one piece, the overlap of a and b, lies inside b, which is why the result
            // array is one shorter than the piece count.
            int idx = 0;
            for (int i = 0; i < rectList3.Count; ++i)
            {
                Rectangle rect = rectList3[i];
                if (!b.Contains(rect))
                    rects[idx++] = rect;
            }
            return rects;
        }

        /// <summary>
        /// Copies each integer point into a new PointF array; an empty list yields an empty array.
        /// </summary>
        public static IList<PointF> Convert(IList<Point> points)
        {
            PointF[] p = new PointF[points.Count];
            for (int i = 0; i < points.Count; ++i)
                p[i] = new PointF(points[i].X, points[i].Y);
            return p;
        }

        /// <summary>
        /// Merges two rectangles when their union is itself a rectangle. That holds for equal left
        /// and right edges with vertical ranges that overlap or touch, or equal top and bottom
        /// edges with horizontal ranges that overlap or touch. E.g. (0,0,5,5) and (0,5,5,3) give
        /// (0,0,5,8). Otherwise outrect is Rectangle.Empty and the result is false.
        /// </summary>
        public static bool Combine(Rectangle a, Rectangle b, out Rectangle outrect)
        {
            if (a.Left == b.Left && a.Right == b.Right)
            {
                if (a.Top <= b.Bottom && b.Top <= a.Bottom)
                {
                    int top = Math.Min(a.Top, b.Top);
                    int bottom = Math.Max(a.Bottom, b.Bottom);
                    outrect = new Rectangle(a.Left, top, a.Width, bottom - top);
                    return true;
                }                
            }
            else if (a.Top == b.Top && a.Bottom == b.Bottom)
            {
                if (a.Left <= b.Right && b.Left <= a.Right)
                {
                    int left = Math.Min(a.Left, b.Left);
                    int right = Math.Max(a.Right, b.Right);
                    outrect = new Rectangle(left, a.Top, right - left, a.Height);
                    return true;
                }
            }
            outrect = Rectangle.Empty;
            return false;
        }

        /// <summary>
        /// Cuts rect at p's row and then at its column into up to four pieces; a coordinate on or
        /// outside the edges makes no cut, so p at a corner returns rect unchanged.
        /// </summary>
        public static Rectangle[] Split(Rectangle rect, Point p)
        {
            List<Rectangle> rects = new List<Rectangle>();
            Rectangle[] rects2 = SplitHorizontal(rect, p.Y);
            foreach (Rectangle r in rects2)
                rects.AddRange(SplitVertical(r, p.X));
            return rects.ToArray();
        }

        /// <summary>
        /// Splits at x = xline into left and right parts, and returns rect alone for a line on or
        /// outside an edge; e.g. (0,0,10,4) at 3 gives (0,0,3,4) and (3,0,7,4).
        /// </summary>
        public static Rectangle[] SplitVertical(Rectangle rect, int xline)
        {
            if (xline <= rect.Left || xline >= rect.Right)
                return new Rectangle[] { rect };
            else
                return new Rectangle[] {
                    new Rectangle(rect.Left, rect.Top, xline - rect.Left, rect.Height),
                    new Rectangle(xline, rect.Top, rect.Right - xline, rect.Height)
                };
        }

        /// <summary>
        /// Horizontal counterpart: splits at y = yline into top and bottom parts, with the same
        /// rule for lines on or outside an edge.
        /// </summary>
        public static Rectangle[] SplitHorizontal(Rectangle rect, int yline)
        {
            if (yline <= rect.Top || yline >= rect.Bottom)
                return new Rectangle[] { rect };
            else
                return new Rectangle[] {
                    new Rectangle(rect.Left, rect.Top, rect.Width, yline - rect.Top),
                    new Rectangle(rect.Left, yline, rect.Width, rect.Bottom - yline)
                };
        }

        /// <summary>
        /// Returns the pieces of a outside b and passes back their overlap through isect.
        /// </summary>
        public static Rectangle[] Split(Rectangle a, Rectangle b, out Rectangle isect)
        {
            isect = Rectangle.Intersect(a, b);
            return Subtract(a, isect);
        }

        /// <summary>
        /// Integer division truncates, so (0,0,5,5) has centre (2,2).
        /// </summary>
        public static Point CenterOf(Rectangle r)
        {
            return new Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
        }

        /// <summary>
        /// The squared distance is summed in int before the root, e.g. (0,0) to (3,4) gives 25 and
        /// then 5.
        /// </summary>
        public static float Distance(Point p1, Point p2)
        {
            int dx = p2.X - p1.X;
            int dy = p2.Y - p1.Y;
            int di = dx * dx + dy * dy;
            return (float)Math.Sqrt(di);
        }

        /// <summary>
        /// The same sum without the root; ordering by it matches ordering by Distance.
        /// </summary>
        public static int DistanceSquared(Point p1, Point p2)
        {
            int dx = p2.X - p1.X;
            int dy = p2.Y - p1.Y;
            return dx * dx + dy * dy;
        }

        public static float Distance(PointF p1, PointF p2)
        {
            float dx = p2.X - p1.X;
            float dy = p2.Y - p1.Y;
            float df = dx * dx + dy * dy;
            return (float)Math.Sqrt(df);
        }

        public static float DistanceSquared(PointF p1, PointF p2)
        {
            float dx = p2.X - p1.X;
            float dy = p2.Y - p1.Y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Angle at p2 between the rays to p1 and p3, e.g. (1,0), (0,0), (0,1) gives a right angle.
        /// </summary>
        public static Angle AngleBetween(Point p1, Point p2, Point p3)
        {
            Microsoft.DirectX.Vector2 d1 = new Microsoft.DirectX.Vector2(p1.X - p2.X, p1.Y - p2.Y);
            Microsoft.DirectX.Vector2 d2 = new Microsoft.DirectX.Vector2(p3.X - p2.X, p3.Y - p2.Y);
            return AngleBetween(d1, d2);
        }

        public static Angle AngleBetween(PointF p1, PointF p2, PointF p3)
        {
            Microsoft.DirectX.Vector2 d1 = new Microsoft.DirectX.Vector2(p1.X - p2.X, p1.Y - p2.Y);
            Microsoft.DirectX.Vector2 d2 = new Microsoft.DirectX.Vector2(p3.X - p2.X, p3.Y - p2.Y);
            return AngleBetween(d1, d2);
        }

        /// <summary>
        /// The dot product divided by both lengths is the cosine of the angle, so the result lies
        /// between 0 and a half turn and carries no sign of direction.
        /// </summary>
        public static Angle AngleBetween(Microsoft.DirectX.Vector2 v1, Microsoft.DirectX.Vector2 v2)
        {
            float c = Microsoft.DirectX.Vector2.Dot(v1, v2);
            float value = c / (v1.Length() * v2.Length());
            return Angle.ACos(value);
        }

        public static Angle AngleBetween(Microsoft.DirectX.Vector3 v1, Microsoft.DirectX.Vector3 v2)
        {
            float c = Microsoft.DirectX.Vector3.Dot(v1, v2);
            float value = c / (v1.Length() * v2.Length());
            return Angle.ACos(value);
        }

        /// <summary>
        /// Solves the 2x2 system from dot products to write p - a as u·(c - a) + v·(b - a). p is
        /// inside when u and v are non-negative and sum to at most 1, so points on an edge or
        /// vertex count as inside.
        /// </summary>
        public static bool PointInTriangle(Microsoft.DirectX.Vector2 a, Microsoft.DirectX.Vector2 b, Microsoft.DirectX.Vector2 c, Microsoft.DirectX.Vector2 p)
        {
            // Compute vectors        
            Microsoft.DirectX.Vector2 v0 = c - a;
            Microsoft.DirectX.Vector2 v1 = b - a;
            Microsoft.DirectX.Vector2 v2 = p - a;

            // Compute dot products
            float dot00 = Microsoft.DirectX.Vector2.Dot(v0, v0);
            float dot01 = Microsoft.DirectX.Vector2.Dot(v0, v1);
            float dot02 = Microsoft.DirectX.Vector2.Dot(v0, v2);
            float dot11 = Microsoft.DirectX.Vector2.Dot(v1, v1);
            float dot12 = Microsoft.DirectX.Vector2.Dot(v1, v2);

            // Compute barycentric coordinates
            float invDenom = 1 / (dot00 * dot11 - dot01 * dot01);
            float u = (dot11 * dot02 - dot01 * dot12) * invDenom;
            float v = (dot00 * dot12 - dot01 * dot02) * invDenom;

            // Check if point is in triangle
            return (u >= 0) && (v >= 0) && (u + v <= 1);
        }

        /// <summary>
        /// Converts to Vector2 and uses the vector test; the Point overload below does the same.
        /// </summary>
        public static bool PointInTriangle(PointF vert1, PointF vert2, PointF vert3, PointF point)
        {
            Microsoft.DirectX.Vector2 p = new Microsoft.DirectX.Vector2(point.X, point.Y);
            Microsoft.DirectX.Vector2 v1 = new Microsoft.DirectX.Vector2(vert1.X, vert1.Y);
            Microsoft.DirectX.Vector2 v2 = new Microsoft.DirectX.Vector2(vert2.X, vert2.Y);
            Microsoft.DirectX.Vector2 v3 = new Microsoft.DirectX.Vector2(vert3.X, vert3.Y);

            return PointInTriangle(v1, v2, v3, p);
        }

        public static bool PointInTriangle(Point vert1, Point vert2, Point vert3, Point point)
        {
            Microsoft.DirectX.Vector2 p = new Microsoft.DirectX.Vector2(point.X, point.Y);
            Microsoft.DirectX.Vector2 v1 = new Microsoft.DirectX.Vector2(vert1.X, vert1.Y);
            Microsoft.DirectX.Vector2 v2 = new Microsoft.DirectX.Vector2(vert2.X, vert2.Y);
            Microsoft.DirectX.Vector2 v3 = new Microsoft.DirectX.Vector2(vert3.X, vert3.Y);

            return PointInTriangle(v1, v2, v3, p);
        }

        /// <summary>
        /// Adds each channel, alpha included, clamping at 255, e.g. R 200 + 100 gives 255.
        /// </summary>
        public static System.Drawing.Color AddColors(System.Drawing.Color c1, System.Drawing.Color c2)
        {
            int red = Math.Min(c1.R + c2.R, 255);
            int green = Math.Min(c1.G + c2.G, 255);
            int blue = Math.Min(c1.B + c2.B, 255);
            int alpha = Math.Min(c1.A + c2.A, 255);
            return System.Drawing.Color.FromArgb(alpha, red, green, blue);
        }

        /// <summary>
        /// Multiplies channels as fractions of 255 with truncation, e.g. 255·255/255 = 255 and
        /// 128·128/255 = 64.
        /// </summary>
        public static System.Drawing.Color ModulateColors(System.Drawing.Color c1, System.Drawing.Color c2)
        {
            int red = (c1.R * c2.R) / 255;
            int green = (c1.G * c2.G) / 255;
            int blue = (c1.B * c2.B) / 255;
            int alpha = (c1.A * c2.A) / 255;
            return System.Drawing.Color.FromArgb(alpha, red, green, blue);
        }

        /// <summary>
        /// Linear interpolation per channel, truncated toward zero: factor 0 gives c1, 1 gives c2,
        /// and 0.5 between 0 and 255 gives 127. Factors outside 0 to 1 can push a channel outside
        /// 0..255, which Color.FromArgb rejects with an exception.
        /// </summary>
        public static System.Drawing.Color BlendColors(Color c1, Color c2, float factor)
        {
            int red = (int)(c1.R + (c2.R - c1.R) * factor);
            int green = (int)(c1.G + (c2.G - c1.G) * factor);
            int blue = (int)(c1.B + (c2.B - c1.B) * factor);
            int alpha = (int)(c1.A + (c2.A - c1.A) * factor);
            return System.Drawing.Color.FromArgb(alpha,red,green,blue);
        }

        /// <summary>
        /// Smallest rectangle whose edges pass through the extreme points; width and height are the
        /// exact coordinate spans, e.g. (1,2) and (4,6) give (1,2,3,4).
        /// </summary>
        public static Rectangle FindBounds(IList<Point> points)
        {
            int minx = Int32.MaxValue, miny = Int32.MaxValue;
            int maxx = Int32.MinValue, maxy = Int32.MinValue;
            foreach (Point p in points)
            {
                minx = Math.Min(p.X, minx);
                miny = Math.Min(p.Y, miny);
                maxx = Math.Max(p.X, maxx);
                maxy = Math.Max(p.Y, maxy);
            }
            return new Rectangle(minx, miny, maxx - minx, maxy - miny);
        }

        public static RectangleF FindBounds(IList<PointF> points)
        {
            float minx = Single.MaxValue, miny = Single.MaxValue;
            float maxx = Single.MinValue, maxy = Single.MinValue;
            foreach (PointF p in points)
            {
                minx = Math.Min(p.X, minx);
                miny = Math.Min(p.Y, miny);
                maxx = Math.Max(p.X, maxx);
                maxy = Math.Max(p.Y, maxy);
            }
            return new RectangleF(minx, miny, maxx - minx, maxy - miny);
        }

        /// <summary>
        /// Returns the hull points of integer input. The hull only picks input points, so the round
        /// trip through float is exact for coordinates within ±16,777,216, where float holds
        /// integers exactly.
        /// </summary>
        public static Point[] FindBoundry(IList<Point> points)
        {
            PointF[] pts = new PointF[points.Count];
            for (int i = 0; i < pts.Length; ++i)
                pts[i] = new PointF(points[i].X, points[i].Y);
            pts = GetConvexHull(pts);
            Point[] ret = new Point[pts.Length];
            for (int i = 0; i < ret.Length; ++i)
                ret[i] = new Point((int)pts[i].X, (int)pts[i].Y);
            return ret;
        }

        /// <summary>
        /// Reports whether every other point lies on one side of the line through points[startIdx]
        /// and points[endIdx], i.e. whether that pair forms a hull edge. c keeps the sign of the
        /// last nonzero cross product, and points on the line (cross product 0) are ignored.
        /// </summary>
        public static bool IsBoundary(int startIdx, int endIdx, IList<PointF> points)
        {
            // make a line from the given points.
            PointF start = points[startIdx];
            PointF end = points[endIdx];
            Microsoft.DirectX.Vector2 line = new Microsoft.DirectX.Vector2(
                end.X - start.X, end.Y - start.Y);
            float c = 0;
            float c2 = 0;

            for (int i = 0; i < points.Count; ++i)
            {
                // skip the two given points
                if (i == startIdx || i == endIdx)
                    continue;

                // create a ray from the line start to the current point
                Microsoft.DirectX.Vector2 ray = new Microsoft.DirectX.Vector2(
                    points[i].X - start.X, points[i].Y - start.Y);

                // AB x AC
                c2 = Microsoft.DirectX.Vector2.Ccw(ray, line);
                if (c2 != 0)
                {
                    // A sign opposite to the earlier one means points lie on both sides.
                    if (c2 > 0 && c < 0)
                        return false;
                    else if (c2 < 0 && c > 0)
                        return false;

                    c = c2;
                }                
            }
            return true;
        }

        /// <summary>
        /// With three or fewer points, every index is returned in input order without any test.
        /// </summary>
        public static int[] GetConvexHullIndices(IList<PointF> points)
        {
            if (points.Count <= 3)
            {
                int[] r = new int[points.Count];
                for (int i = 0; i < points.Count; ++i)
                    r[i] = i;
                return r;
            }

            // find the two points with the most extreme x coordinates
            // initially, all points are considered outside the hull
            LinkedList<int> listUp = new LinkedList<int>();
            LinkedList<int> listDown = new LinkedList<int>();
            LinkedList<int> hull = new LinkedList<int>();

            int lexi = -1;
            float leastx = Single.MaxValue;

            int mexi = -1;
            float mostx = Single.MinValue;

            // The <= and >= comparisons let later points win ties, so among equal x values the
            // last index is chosen.
            for (int i = 0; i < points.Count; ++i)
            {
                PointF p = points[i];

                // find lexicographic extreme
                if (p.X <= leastx)
                {
                    lexi = i;
                    leastx = p.X;
                }

                // find X most extreme
                if (p.X >= mostx)
                {
                    mexi = i;
                    mostx = p.X;
                }
            }

            // make a line segment between the two lexicographic extremes
            PointF pLine = points[lexi];
            PointF pLine2 = points[mexi];
            Microsoft.DirectX.Vector2 line = new Microsoft.DirectX.Vector2(
                pLine2.X - pLine.X, pLine2.Y - pLine.Y);

            // find the most extreme points on either side of the line, and if any points are
            // on the line, remove them from the point list. Put all points that are on one side
            // or the other into the corresponding list, given that they are outside the hull line.
            float maxUp = Single.MinValue;
            LinkedListNode<int> pUp = null;

            float maxDown = Single.MaxValue;
            LinkedListNode<int> pDown = null;            

            // Each other point is sorted by the sign of the cross product of the line with the
            // vector from the point back to the line start. Positive goes to listUp, negative to
            // listDown, and zero (a point on the line) is dropped. The largest magnitude on each
            // side marks the point farthest from the line.
            for (int i = 0; i < points.Count; ++i)
            {
                // skip the lexicographic and x most extremes
                if (i == lexi || i == mexi)
                    continue;

                // make a ray from the line start to the current point
                PointF p = points[i];
                Microsoft.DirectX.Vector2 ray = new Microsoft.DirectX.Vector2(
                    pLine.X - p.X, pLine.Y - p.Y);

                // cross product magnitude is a pretty good estimator.
                // if cross product of the line and ray > 0, up.
                // if cross product of the line and ray < 0, down.                
                float d = Microsoft.DirectX.Vector2.Ccw(line, ray);

                if (d > 0)
                {
                    LinkedListNode<int> node = listUp.AddLast(i);
                    if (d > maxUp)
                    {
                        maxUp = d;
                        pUp = node;
                    }
                }

                if (d < 0)
                {
                    LinkedListNode<int> node = listDown.AddLast(i);
                    if (d < maxDown)
                    {
                        maxDown = d;
                        pDown = node;
                    }
                }
            }

            // add the lexigraphic and x most extreme to the hull
            LinkedListNode<int> pLexi = hull.AddFirst(lexi);
            LinkedListNode<int> pMexi = hull.AddLast(mexi);

            // remove maximum points from their lists
            if (pUp != null) listUp.Remove(pUp);
            if (pDown != null) listDown.Remove(pDown);
            
            // add maximum points to the hull, keeping the counterclockwise winding
            if (pUp != null) hull.AddAfter(pLexi, pUp);
            if (pDown != null) hull.AddAfter(pMexi, pDown);

            // recursively process
            if (pUp != null) QuickHull(points, listUp, hull, pMexi, pLexi, pUp);
            if (pDown != null) QuickHull(points, listDown, hull, pLexi, pMexi, pDown);

            // The hull list is copied out in its linked order.
            int[] ret = new int[hull.Count];
            hull.CopyTo(ret, 0);
            return ret;
        }

        /// <summary>
        /// Refines the hull between nodes that appear in hull as b, c, a, in that order. Each
        /// listed point gets barycentric coordinates in triangle a, b, c, with u along c - a and v
        /// along b - a; points inside the triangle are dropped. A point with v &lt;= 0 lies across
        /// AC from b, and one with u + v &gt;= 1 lies across BC from a. The farthest point of each
        /// group is inserted into hull right after c or b, and each group recurses with its own
        /// triangle.
        /// </summary>
        private static void QuickHull(IList<PointF> points,
            LinkedList<Int32> pointList, LinkedList<Int32> hull,
            LinkedListNode<int> aNode, LinkedListNode<int> bNode, LinkedListNode<int> cNode)
        {
            // set up the triangle
            PointF a = points[aNode.Value];
            PointF b = points[bNode.Value];
            PointF c = points[cNode.Value];

            Microsoft.DirectX.Vector2 v0 = new Microsoft.DirectX.Vector2(c.X - a.X, c.Y - a.Y);
            Microsoft.DirectX.Vector2 v1 = new Microsoft.DirectX.Vector2(b.X - a.X, b.Y - a.Y);
            Microsoft.DirectX.Vector2 v2 = new Microsoft.DirectX.Vector2(c.X - b.X, c.Y - b.Y);
            float dot00 = Microsoft.DirectX.Vector2.Dot(v0, v0);
            float dot01 = Microsoft.DirectX.Vector2.Dot(v0, v1);
            float dot11 = Microsoft.DirectX.Vector2.Dot(v1, v1);
            float invDenom = 1.0f / (dot00 * dot11 - dot01 * dot01);

            LinkedList<int> pUp = new LinkedList<int>();
            LinkedList<int> pDown = new LinkedList<int>();

            // find points outside triangle
            LinkedListNode<int> pUpMax = null;
            LinkedListNode<int> pDownMax = null;
            float maxUp = Single.MinValue;
            float maxDown = Single.MinValue;
            foreach (int i in pointList)
            {
                // barycentric coordinate computations
                PointF p = points[i];
                Microsoft.DirectX.Vector2 v3 = new Microsoft.DirectX.Vector2(p.X - a.X, p.Y - a.Y);
                float dot02 = Microsoft.DirectX.Vector2.Dot(v0, v3);
                float dot12 = Microsoft.DirectX.Vector2.Dot(v1, v3);
                float u = (dot11 * dot02 - dot01 * dot12) * invDenom;
                float v = (dot00 * dot12 - dot01 * dot02) * invDenom;

                // check for out of bounds, adding points outside the triangle to the correct list
                if (u >= 0.0f) // inside AC line
                {
                    if (v <= 0.0f) // inside AB line
                    {
                        LinkedListNode<int> node = pUp.AddLast(i);
                        // AC has a fixed length, so the size of this cross product ranks distance
                        // from AC; negatives are clamped to 0.
                        float d = Microsoft.DirectX.Vector2.Ccw(v0, v3); // compute distance
                        if (d < 0) d = 0;
                        if (d > maxUp)
                        {
                            maxUp = d;
                            pUpMax = node;
                        }
                    }
                    else if (u + v >= 1) // inside BC line
                    {
                        // vp runs from p to b, so the cross product with BC ranks distance from
                        // BC, clamped at 0 as above.
                        Microsoft.DirectX.Vector2 vp = new Microsoft.DirectX.Vector2(b.X - p.X, b.Y - p.Y);

                        // add to the list 
                        LinkedListNode<int> node = pDown.AddLast(i);

                        // compute distance from BC
                        float d = Microsoft.DirectX.Vector2.Ccw(v2, vp);
                        if (d < 0) d = 0;
                        if (d > maxDown)
                        {
                            maxDown = d;
                            pDownMax = node;
                        }
                    }
                }
            }

            if (pDownMax != null)
            {
                // remove from the list and add to the hull                
                pDown.Remove(pDownMax);                
                // Inserting after b places the new point between b and c, and inserting after c
                // places it between c and a, which keeps the hull order.
                hull.AddAfter(bNode, pDownMax);
            }

            if (pUpMax != null)
            {
                // remove from the list and add to the hull
                pUp.Remove(pUpMax);
                hull.AddAfter(cNode, pUpMax);
            }

            // The recursive calls pass triangles (c, b, new) and (a, c, new), which again appear
            // in hull as b, c, a.
            if (pDownMax != null)
            {
                // recursively handle sides.
                QuickHull(points, pDown, hull, cNode, bNode, pDownMax);
            }
            if (pUpMax != null)
            {                
                // recursively handle sides.
                QuickHull(points, pUp, hull, aNode, cNode, pUpMax);
            }
        }

        /// <summary>
        /// Maps the hull indices back to the points they name.
        /// </summary>
        public static PointF[] GetConvexHull(IList<PointF> points)
        {
            int[] idxs = GetConvexHullIndices(points);
            PointF[] ret = new PointF[idxs.Length];
            for (int i = 0; i < idxs.Length; ++i)
                ret[i] = points[idxs[i]];
            return ret;
        }
    }
}
