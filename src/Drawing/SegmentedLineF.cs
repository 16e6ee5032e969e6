/*
 * Holds an open or closed polyline, with a cached length and bounding box that are recomputed
 * after every change that moves or adds points. Besides transforming, closing and drawing, it
 * offers static helpers. One splits a stroke at sharp corners; the other simplifies it by
 * recursive farthest-point subdivision. Both return new lines built from copied points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Eldenex.Drawing.Drawing2D;

namespace Eldenex.Drawing
{
	[Serializable]
	public partial class SegmentedLineF : Shape2D, IPointShape2D, ICloneable
	{
		public IList<PointF>                Points      { get { return _points; } }
		/// <summary>
		/// A line counts as closed when its first and last points are equal; at least one point is
		/// required.
		/// </summary>
		public bool                         IsClosed    { get { return _points[0] == _points[_points.Count -1]; } }
		public float                        Length      { get { return _length;                                 } }
		public override RectangleF          BoundingBox { get { return _boundingBox;                            } }
		private List<PointF>	           _points;
		private float		               _length;
		private RectangleF	               _boundingBox;

		public void Close()
		{
			// Appends a copy of the first point only when the ends differ, so calling it twice
			// adds nothing more.
			if (!(_points[0] == _points[_points.Count -1])) {
				_points.Add(_points[0]);
				ComputeBounds();
				ComputeLength();
			}
		}
		
		public SegmentedLineF(IList<PointF> points)
		{
			_points = new List<PointF>(points);
			ComputeBounds();
			ComputeLength();
		}
		
		public override void Transform(Microsoft.DirectX.Matrix trans) {
			for (int i=0; i<_points.Count; i++) {
				Microsoft.DirectX.Vector3 v = new Microsoft.DirectX.Vector3(_points[i].X, _points[i].Y, 0);
				
				v.TransformCoordinate(trans);
				// Transformed coordinates are truncated to whole numbers before being stored.
				_points[i] = new Point((int) v.X, (int) v.Y);
			}
			
			ComputeBounds();
			ComputeLength();
		}
		
		public void Reverse() {
			// Length and bounds stay valid without recomputing, since neither depends on point
			// order.
			_points.Reverse();
		}
		
		private void ComputeLength() {
			_length = 0;
			
			// Sums the distances between consecutive points; a single point gives zero.
			for (int i=1; i<_points.Count; i++) {
				_length += DrawingTools.Distance(_points[i], _points[i-1]);
			}
		}
		
		private void ComputeBounds() {
			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;

			foreach (PointF p in this.Points) {
				minX = Math.Min(minX, p.X);
				minY = Math.Min(minY, p.Y);
				maxX = Math.Max(maxX, p.X);
				maxY = Math.Max(maxY, p.Y);
			}
			
			// Width and height each add one, so a single point yields a 1x1 box.
			_boundingBox = new RectangleF(minX, minY, maxX - minX + 1, maxY - minY + 1);
		}
		
		/// <summary>
		/// Finds the interior point between start and end that lies farthest from their chord,
		/// counting only points beyond the threshold. If one exists, it is inserted after startNode
		/// and both halves are processed the same way. The left half reuses startNode, so its
		/// points land before the chosen one and the original order is kept.
		/// </summary>
		static private void Simplify(SegmentedLineF stroke, float threshhold, int start, int end, LinkedList<PointF> newPoints, LinkedListNode<PointF> startNode) {
			LineF2D line = new LineF2D(stroke.Points[start], stroke.Points[end]);

			int bestIndex = -1;
			float maxDist = float.MinValue;
			
			for (int i=start + 1; i<=end - 1; i++) {
				PointF p = stroke.Points[i];
				
				float dist = line.DistanceTo(p);
				if ((dist > threshhold) && (dist > maxDist)) {
					maxDist = dist;
					bestIndex = i;
				}
			}
			
			if (bestIndex >= 0) {
				LinkedListNode<PointF> currNode = newPoints.AddAfter(startNode, stroke.Points[bestIndex]);
				
				Simplify(stroke, threshhold, start, bestIndex, newPoints, startNode);
				Simplify(stroke, threshhold, bestIndex, end, newPoints, currNode);
			}
		}
		
		private static SegmentedLineF GetSubStroke(SegmentedLineF stroke, int start, int end) {
			PointF[] newStroke = new PointF[end - start + 1];
			
			// Copies the inclusive range, so neighbouring sub-strokes share their joining point.
			for (int i=start, j=0; i<=end; i++, j++) {
				newStroke[j] = stroke.Points[i];
			}
			
			return new SegmentedLineF(newStroke);
		}
		
		/// <summary>
		/// At each interior vertex whose angle p1-p2-p3 is below the threshold, ends the current
		/// piece there and starts the next piece at that vertex; the rest becomes the last piece. A
		/// stroke with no sharp corner comes back as a single copy.
		/// </summary>
		public static SegmentedLineF[] SplitAtAngles(SegmentedLineF stroke, Angle threshold) 
		{
			PointF p1 = stroke.Points[0];
			PointF p2, p3;
			List<SegmentedLineF>	strokes = new List<SegmentedLineF>();
			int currStart = 0;

			for (int i=1; i<stroke.Points.Count-1; i++) {
				p2 = stroke.Points[i];
				p3 = stroke.Points[i + 1];
				
				Angle a = DrawingTools.AngleBetween(p1, p2, p3);
				
				if (a < threshold) {
					strokes.Add(GetSubStroke(stroke, currStart, i));
					currStart = i;
				}
				
				p1 = p2;
			}

			strokes.Add(GetSubStroke(stroke, currStart, stroke.Points.Count-1));
			
			return strokes.ToArray();
		}
		
		/// <summary>
		/// Keeps the first and last points and lets the helper insert only points farther than the
		/// threshold from their chord. On (0,0),(5,1),(10,0) with threshold 0.5, the middle point
		/// is kept because it lies 1 unit off the chord.
		/// </summary>
		public static SegmentedLineF Simplify(SegmentedLineF stroke, float threshhold)
		{
			LinkedList<PointF> newPoints = new LinkedList<PointF>();
			LinkedListNode<PointF> newNode = newPoints.AddFirst(stroke.Points[0]);
			
			newPoints.AddLast(stroke.Points[stroke.Points.Count - 1]);
			
			Simplify(stroke, threshhold, 0, stroke.Points.Count - 1, newPoints, newNode);

			PointF[] list = new PointF[newPoints.Count];

			newPoints.CopyTo(list, 0);

			SegmentedLineF newStroke = new SegmentedLineF(list);
			return newStroke;
		}

		public void Draw(Renderer renderer, Microsoft.DirectX.Matrix mat, float depth, Color color) {
			LineF3D[] lines = new LineF3D[Points.Count - 1];

			Microsoft.DirectX.Vector3 p1 = new Microsoft.DirectX.Vector3(Points[0].X, Points[0].Y, depth);
			p1.TransformCoordinate(mat);
			
			for (int i=1; i<Points.Count; i++) {
				Microsoft.DirectX.Vector3 p2 = new Microsoft.DirectX.Vector3(Points[i].X, Points[i].Y, depth);
				p2.TransformCoordinate(mat);
				
				// Each piece runs from a point to its predecessor, all at the given depth, giving
				// Count-1 lines.
				lines[i - 1] = new LineF3D(p2, p1);
				p1 = p2;
			}
			
			renderer.DrawLines(lines, color);
		}
		
		#region IShape2D interface implementation
		public override object Clone()
		{
			// The constructor copies the list, so the clone does not share its point list with
			// this line.
			return new SegmentedLineF(_points);
		}
		
		public override float Area {
			get {
				return 0;
			}
		}
		#endregion
	}
}
