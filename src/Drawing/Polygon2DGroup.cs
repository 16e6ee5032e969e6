/*
 * Splits a possibly self-crossing outline into simple polygons. The constructors pass the points
 * to Separate, which inserts every crossing through AddIntersections and builds a graph of Node
 * objects whose paired Links share one Edge. It then prunes dead-end spurs and walks the outer
 * boundary from a convex hull corner, marking edges Outer and queueing them. GetPolys cuts that
 * queue into closed loops at nodes the walk passed more than once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Eldenex.Collections;
using Eldenex.Drawing.Drawing2D;

namespace Eldenex.Drawing
{
    /// <summary>
    /// Represents a closed set of <see cref="Polygon2D"/> shapes
    /// </summary>
	public class Polygon2DGroup : Shape2DGroup, IPointShape2D
	{
        /// <summary>
        /// Creates a normalized polygon with potentially non-integer coordinates
        /// </summary>
        /// <param name="points">Array of points that define the polygon</param>
		public Polygon2DGroup(IList<PointF> points)
            : base(Separate(points))
		{
		}

        /// <summary>
        /// Creates a normalized polygon with potentially non-integer coordinates
        /// </summary>
        /// <param name="points">Array of points that define the polygon</param>
        public Polygon2DGroup(IList<Point> points)
            : base(Separate(DrawingTools.Convert(points)))
        {
        }

        /// <summary>
        /// Wraps shapes that are already separated, without running Separate again.
        /// </summary>
        private Polygon2DGroup(IList<IShape2D> shapes)
            :base(shapes)
        {
        }

        /// <summary>
        /// Snaps points to whole integers
        /// </summary>
        /// <param name="points">The list to store these snapped points in</param>
        public static void SnapPoints(IList<PointF> points)
        {
            // Rounds in place, so the caller's list changes and must be writable; (2.5, 3.4)
            // becomes (2, 3), because Math.Round rounds halves to even.
            for (int i = 0; i < points.Count; i++)
            {
                points[i] = new PointF((float)Math.Round(points[i].X), (float)Math.Round(points[i].Y));
            }
        }

        /// <summary>
        /// Adds intersections to a closed polygon
        /// </summary>
        /// <param name="points">The array of points that represent the polygon</param>
        /// <returns>The list of points that represent the polygon, with intersections added</returns>
        public static LinkedList<PointF> AddIntersections(IList<PointF> points)
        {
            // Snapping first puts every vertex on the integer grid, so the rounded crossings
            // inserted below can match existing vertices exactly. The list must hold at least one
            // point, because its first element is read.
            SnapPoints(points);
            LinkedList<PointF> pointList = new LinkedList<PointF>(points);
            // Closes the ring by repeating the first point, so the last segment is tested like the
            // others.
            if (points[0] != points[points.Count - 1]) pointList.AddLast(points[0]);

            LinkedListNode<PointF> node1 = pointList.First;
            // node1 advances only after a pass inserts nothing into its own segment, so a segment
            // that was split is tested again with its new, shorter end.
            while (node1.Next != null)
            {
                bool advance = true;
                var line1 = new LineF2D(node1.Value, node1.Next.Value);
                for (LinkedListNode<PointF> node2 = pointList.First; node2.Next != null; node2 = node2.Next)
                {
                    var line2 = new LineF2D(node2.Value, node2.Next.Value);
                    PointF collisionPt;
                    bool collinear;
                    if (line1.Intersects(line2, out collisionPt, out collinear))
                    {
                        if (collinear)
                        {
                            // For overlapping collinear segments, each endpoint of one segment
                            // that lies strictly inside the other (parameter between 0 and 1) is
                            // inserted into it. Both AddAfter calls insert right after the
                            // segment's start node, so the second insert ends up in front of the
                            // first: the farther point goes in first.
                            float t0 = line2.Intersect(line1.Start);
                            float t1 = line2.Intersect(line1.End);
                            if (t0 < t1)
                            {
                                if (t1 > 0 && t1 < 1) pointList.AddAfter(node2, line1.End);
                                if (t0 > 0 && t0 < 1) pointList.AddAfter(node2, line1.Start);
                            }
                            else
                            {
                                if (t0 > 0 && t0 < 1) pointList.AddAfter(node2, line1.Start);
                                if (t1 > 0 && t1 < 1) pointList.AddAfter(node2, line1.End);
                            }
                            t0 = line1.Intersect(line2.Start);
                            t1 = line1.Intersect(line2.End);
                            bool addedIntersection = false;
                            if (t0 < t1)
                            {
                                if (t1 > 0 && t1 < 1) { pointList.AddAfter(node1, line2.End); addedIntersection = true; }
                                if (t0 > 0 && t0 < 1) { pointList.AddAfter(node1, line2.Start); addedIntersection = true; }
                            }
                            else
                            {
                                if (t0 > 0 && t0 < 1) { pointList.AddAfter(node1, line2.Start); addedIntersection = true; }
                                if (t1 > 0 && t1 < 1) { pointList.AddAfter(node1, line2.End); addedIntersection = true; }
                            }
                            // Only an insert into node1's own segment forces a retest; points
                            // added to node2's segment are handled when node1 reaches them.
                            if (addedIntersection)
                            {
                                advance = false;
                                break;
                            }
                        }
                        else
                        {
                            // The inserted crossing is rounded to stay on the grid, but the
                            // endpoint tests use the unrounded point, so a crossing exactly at an
                            // existing vertex adds nothing.
                            PointF v = new PointF((float)Math.Round(collisionPt.X), (float)Math.Round(collisionPt.Y));
                            if (collisionPt != node2.Value && collisionPt != node2.Next.Value) pointList.AddAfter(node2, v);
                            if (collisionPt != node1.Value && collisionPt != node1.Next.Value)
                            {
                                pointList.AddAfter(node1, v);
                                advance = false;
                                break;
                            }
                        }
                    }
                }
                if (advance) node1 = node1.Next;
            }

            // Collapses runs of equal neighbours left by the inserts, so A, P, P, B becomes A, P,
            // B.
            node1 = pointList.First;
            while (node1.Next != null)
            {
                if (node1.Value == node1.Next.Value) pointList.Remove(node1.Next);
                else node1 = node1.Next;
            }
            return pointList;
        }

        /// <summary>
        /// Both ends of a link hold the same Edge object, so an EdgeType set from either Node is
        /// seen from the other.
        /// </summary>
        private class Edge
		{
			public EdgeType EdgeType;

            public override string ToString()
            {
                return EdgeType.ToString();
            }
		}

		/// <summary>
		/// One distinct outline point. ListNode is the first list entry that produced it, and Links
		/// maps each neighbouring Node to the Edge they share.
		/// </summary>
		private class Node
		{
            public LinkedListNode<PointF> ListNode;
            public PointF Point { get { return ListNode.Value; } }
			public Dictionary<Node, Edge> Links = new Dictionary<Node, Edge>();

            public Node(LinkedListNode<PointF> node)
            {
                ListNode = node;
            }

			/// <summary>
			/// GetPolys treats a count above one as a node that the boundary walk passes more than
			/// once.
			/// </summary>
			public int OuterEdgeCount
			{
				get
				{
				    int ret = 0;
                    foreach (var link in Links) if (link.Value.EdgeType == EdgeType.Outer) ret++;
				    return ret;
				}
			}

			public bool HasUnknownEdge
			{
				get
				{
                    foreach (var link in Links) if (link.Value.EdgeType == EdgeType.Unknown) return true;
				    return false;
				}
			}

			public bool HasOuterEdge
			{
				get
				{
                    foreach (var link in Links) if (link.Value.EdgeType == EdgeType.Outer) return true;
				    return false;
				}
			}

			public bool HasInterEdge
			{
				get
				{
                    foreach (var link in Links) if (link.Value.EdgeType == EdgeType.Inner) return true;
				    return false;
				}
			}

			/// <summary>
			/// Compares every pair of distinct links (only Outer links when checkOuter is set),
			/// skips pairs whose Ccw value is negative, and keeps the link that forms the largest
			/// angle. While bestAngle is still zero, ret is overwritten by each link in turn, so a
			/// node with one link returns that link.
			/// </summary>
			public KeyValuePair<Node, Edge> GetClockwiseLink(bool checkOuter)
			{
				Angle bestAngle = Angle.Zero;
				KeyValuePair<Node, Edge> ret = new KeyValuePair<Node,Edge>();
				foreach (KeyValuePair<Node, Edge> link in Links)
				{
					if(bestAngle == Angle.Zero) ret = link;
					if (!checkOuter || link.Value.EdgeType == EdgeType.Outer)
					{
						PointF p = link.Key.Point;
                        Microsoft.DirectX.Vector2 v1 = new Microsoft.DirectX.Vector2(p.X - Point.X, p.Y - Point.Y);
                        v1.Normalize();
                        foreach (KeyValuePair<Node, Edge> link2 in Links)
                        {
                            if(!checkOuter || link2.Value.EdgeType == EdgeType.Outer)
                            {
                                if (link.Key == link2.Key) continue;
                                p = link2.Key.Point;
                                Microsoft.DirectX.Vector2 v2 = new Microsoft.DirectX.Vector2(p.X - Point.X, p.Y - Point.Y);
                                v2.Normalize();
                                var angle = DrawingTools.AngleBetween(v1, v2);
                                float val = Microsoft.DirectX.Vector2.Ccw(v1, v2);
                                if (val < 0)
                                {
                                    continue;
                                }
                                if (angle > bestAngle)
                                {
                                    bestAngle = angle;
                                    ret = link;
                                }
                            }
                        }
					}
				}
				return ret;
			}

			public void MarkEdges(EdgeType type)
			{
				foreach (KeyValuePair<Node, Edge> link in Links) link.Value.EdgeType = type;
			}

            public override string ToString()
            {
                return Point.ToString();
            }
		}

        /// <summary>
        /// Unknown means the boundary walk has not taken the edge; GetPolys resets consumed edges
        /// back to Unknown.
        /// </summary>
        private enum EdgeType
        {
            Unknown = 0,
            Inner = 1,
            Outer = 2,
        }

        private static Polygon2D[] Separate(IList<PointF> pointArray)
        {
            // Three or fewer points cannot cross themselves, so they become one polygon as given.
            if (pointArray.Count <= 3) return new Polygon2D[] { new Polygon2D(pointArray) };

            LinkedList<PointF> pointList = AddIntersections(pointArray);

            // Keyed by point, so a crossing inserted into two segments, or the closing copy of the
            // first point, maps to one shared Node.
            Dictionary<PointF, Node> nodeDict = new Dictionary<PointF, Node>(pointList.Count);

            //construct a node list for easy access
            List<Node> nodeList = new List<Node>();
            Node first = new Node(pointList.First);
            nodeList.Add(first);
            nodeDict[first.Point] = first;
            for (LinkedListNode<PointF> node2 = pointList.First.Next; node2 != null; node2 = node2.Next)
            {
                Node cur;
                if (!nodeDict.TryGetValue(node2.Value, out cur))
                {
                    cur = new Node(node2);
                    nodeList.Add(cur);
                    nodeDict[cur.Point] = cur;
                }
                // first is reused here as the previous distinct node; the closing point links the
                // last node back to the starting one.
                if (cur != first)
                {
                    cur.Links[first] = first.Links[cur] = new Edge();
                    first = cur;
                }
            }

            //reduce while unnecessary points
            foreach (Node i in nodeList)
            {
                Node newN = null;
                // A node with exactly one link is the tip of a spur that encloses nothing. It is
                // unlinked and removed, and the loop moves to its neighbour until it reaches a
                // node with two or more links. Nodes whose ListNode was already removed are
                // skipped.
                for (Node n = i; n.Links.Count == 1 && n.ListNode.List != null; n = newN)
                {
                    newN = null;
                    foreach (KeyValuePair<Node, Edge> p in n.Links)
                    {
                        newN = p.Key;
                        p.Key.Links.Remove(n);
                    }
                    // If the tip is the first list entry, the closing copy at the end is dropped
                    // too.
                    if (n.ListNode == pointList.First && pointList.Last.Value == pointList.First.Value) pointList.RemoveLast();
                    pointList.Remove(n.ListNode);
                    nodeDict.Remove(n.Point);
                }
            }

            // get convex hull
            PointF[] hullPoints = DrawingTools.GetConvexHull(ArrayTools.ToArray(pointList));

            #region Start at top-left point
            // A convex hull corner lies on the outer boundary, so the walk starts outside every
            // inner loop.
            float best = float.MaxValue;
            float besty = float.MaxValue;
            int bestIndex = -1;
            for (int i = 0; i < hullPoints.Length; i++)
            {
                if (hullPoints[i].X <= best && hullPoints[i].Y < besty)
                {
                    best = hullPoints[i].X;
                    besty = hullPoints[i].Y;
                    bestIndex = i;
                }
            }
            #endregion

            // Falls back to the unsplit outline when the chosen point has no node or no links.
            if (!nodeDict.TryGetValue(hullPoints[bestIndex], out first) || first.Links.Count == 0) return new Polygon2D[] { new Polygon2D(pointArray) };

            var bestKeyValuePair = first.GetClockwiseLink(false);
            var edgeQueue = new Queue<KeyValuePair<Node, Edge>>();
            edgeQueue.Enqueue(bestKeyValuePair);
            bestKeyValuePair.Value.EdgeType = EdgeType.Outer;
            Node prev1 = first;
            Node node1 = bestKeyValuePair.Key;
            // dir1 always points from the current node back to the node just left, so the angles
            // below are measured from the incoming edge.
            Microsoft.DirectX.Vector2 dir1 = new Microsoft.DirectX.Vector2(first.Point.X - node1.Point.X, first.Point.Y - node1.Point.Y);
            dir1.Normalize();
            // k caps the walk at the point count plus two steps in case it never returns to first.
            int k = 0;
            do
            {
                k++;
                Angle bestAngle = Angle.Max;
                PointF p1 = node1.Point;
                Microsoft.DirectX.Vector2 v2 = new Microsoft.DirectX.Vector2();
                bestKeyValuePair = new KeyValuePair<Node, Edge>();
                bool foundOuter = false;
                foreach (KeyValuePair<Node, Edge> link in node1.Links)
                {
                    if (link.Key == prev1) continue;
                    PointF p2 = link.Key.Point;
                    Microsoft.DirectX.Vector2 dir2 = new Microsoft.DirectX.Vector2(p2.X - p1.X, p2.Y - p1.Y);
                    dir2.Normalize();
                    var angle = DrawingTools.AngleBetween(dir1, dir2);
                    float val = Microsoft.DirectX.Vector2.Ccw(dir1, dir2);
                    // Uses the Ccw sign to turn the unsigned angle into a full-turn measure, so 90
                    // degrees with a negative Ccw becomes 270. This orders the links all the way
                    // around node1.
                    if (val < 0)
                    {
                        angle = Angle.FromDegrees(360) - angle;
                    }
                    // The first Unknown link is taken at once, and afterwards only a smaller-angle
                    // Unknown link replaces it. A walked link is kept only until an Unknown one
                    // appears. The result is the least-turning unwalked link, or the least-turning
                    // link of any kind if none is unwalked.
                    if (link.Value.EdgeType == EdgeType.Unknown && (angle < bestAngle || !foundOuter))
                    {
                        bestAngle = angle;
                        bestKeyValuePair = link;
                        v2 = dir2;
                        foundOuter = true;
                    }
                    if (foundOuter == false  && angle < bestAngle)
                    {
                        bestAngle = angle;
                        bestKeyValuePair = link;
                        v2 = dir2;
                    }
                }
                // A node linked only back to prev1 leaves no candidate, which ends the walk.
                if (bestKeyValuePair.Value == null)
                {
                    break;
                }
                bestKeyValuePair.Value.EdgeType = EdgeType.Outer;
                edgeQueue.Enqueue(bestKeyValuePair);
                prev1 = node1;
                node1 = bestKeyValuePair.Key;
                // The negated outgoing direction becomes the back direction at the next node.
                dir1 = -v2;
            } while (k <= pointList.Count + 1 && node1 != first);
            var polys = new List<Polygon2D>();

            GetPolys(polys, first, edgeQueue);

            return polys.ToArray();
        }

        /// <summary>
        /// Dequeues the boundary edges in walk order, records each reached point and resets each
        /// edge to Unknown. A node that still has more than one Outer edge will be reached again
        /// later, so a recursive call collects the loop up to that return as its own polygon. This
        /// loop then continues from the same point. For a figure eight crossing at X, the walk
        /// first, X, a, X, b gives the polygons X, a and first, X, b.
        /// </summary>
        private static void GetPolys(List<Polygon2D> polys, Node startNode, Queue<KeyValuePair<Node, Edge>> edgeQueue)
		{
			List<PointF> newPoints = new List<PointF>();
			Node curNode = startNode;
			do
			{
                PointF p = curNode.Point;
                newPoints.Add(p);
				// An empty queue closes the current polygon with the points gathered so far.
				if (edgeQueue.Count == 0)
				{
					break;
				}
				
				KeyValuePair<Node, Edge> linkPair = edgeQueue.Dequeue();
                linkPair.Value.EdgeType = EdgeType.Unknown;

				curNode = linkPair.Key;
				if (curNode.OuterEdgeCount > 1)
				{
					GetPolys(polys, curNode, edgeQueue);
				}
			}
			while (curNode != startNode);
			polys.Add(new Polygon2D(newPoints));
		}

        public IList<PointF> Points
        {
            get
            {
                List<PointF> ret = new List<PointF>();
                foreach(IPointShape2D shape in Shapes)
                {
                    ret.AddRange(shape.Points);
                }
                return ret;
            }
        }

        public override object Clone()
        {
            Shape2DGroup clone = (Shape2DGroup)base.Clone();
            // Goes through the private constructor, so the cloned shapes are wrapped as they are.
            return new Polygon2DGroup(clone.Shapes);
        }

        /// <summary>
        /// The line segments of this polygon
        /// </summary>
        /// <returns></returns>
        public IList<LineF2D> GetLineSegments()
        {
            List<LineF2D> ret = new List<LineF2D>();
            foreach(IPointShape2D shape in Shapes)
            {
                ret.AddRange(shape.GetLineSegments());
            }
            return ret;
        }

        /// <summary>
        /// Returns the fraction of this group's points that shape contains, so 3 of 4 gives 0.75.
        /// The group compared with itself gives 0, and no points gives 0/0, which is NaN in float
        /// arithmetic.
        /// </summary>
        public float PointsInside(IShape2D shape)
        {
            if (shape == this) return 0;
            var points = Points;
            int inside = 0;
            foreach (PointF p in points) if (shape.Contains(p)) inside++;
            return (float)inside / points.Count;
        }
	}
}
