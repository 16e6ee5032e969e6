/*
 * A mouse-driven sketch surface: left drags collect points in data coordinates into a stroke that
 * joins the Drawing on release, Shift-click deletes the nearest existing point, the middle button
 * pans and the wheel zooms. After a stroke is added or a point deleted, and whenever the Drawing
 * property is set, Recognize runs on the calling thread, turning each shape the Drawing reports
 * into a triangulated mesh under a lock and then raising RecoCompleted. Draw layers those meshes,
 * raw and simplified strokes, hulls, intersections, shape outlines and a hover marker according to
 * the Show* flags, mapping every point through the shared pan and zoom. Drawings are saved and
 * loaded with BinaryFormatter, limited by a type-listing binder.
 */
namespace Eldenex.Drawing
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;

	public class SketchControl : UserControl
	{
		/// <summary>
		/// Marker put on the Show* properties; it keeps no data, so the bool given to the second
		/// constructor is discarded.
		/// </summary>
		private class UserVisibleAttribute : Attribute
		{
			public UserVisibleAttribute() { }
			public UserVisibleAttribute(bool visible) { }
		}

		/// <summary>
		/// Raised at the end of every recognition pass, after _meshs has been rebuilt and a repaint
		/// requested.
		/// </summary>
		public event EventHandler RecoCompleted;

		/// <summary>
		/// Committed strokes in data coordinates; the mouse handlers lock on this instance while
		/// editing, and Simplify, the Drawing setter and LoadDrawing swap in a new one.
		/// </summary>
		private Drawing _drawing = new Drawing();
		/// <summary>
		/// Points of the stroke being drawn, in data coordinates; on left release it becomes a
		/// stroke in _drawing only if it holds more than one point.
		/// </summary>
		private List<PointF> _currentStroke = new List<PointF>();

		private Random _rand = new Random();

		private DateTime _startTime = DateTime.Now;
		private DateTime _endTime = DateTime.Now;
		/// <summary>
		/// _pan is the data point shown at the client origin and _zoom is client pixels per data
		/// unit, so client = (data - pan) * zoom.
		/// </summary>
		private PointF _pan = new Point(0, 0);
		private float _zoom = 1f;

		/// <summary>
		/// One triangulated mesh per shape from the last recognition pass; Draw paints them beneath
		/// the strokes.
		/// </summary>
		private List<Eldenex.Drawing.Drawing3D.Mesh> _meshs = new List<Eldenex.Drawing.Drawing3D.Mesh>();

		private bool _showOrginalStrokes = true;
		private bool _showOrginalPoints = true;
		private bool _showSimplifiedStrokes = true;
		private bool _showMesh = true;
		private bool _showWireFrame = true;
		private bool _showConvexHull = true;
		private bool _showSimplifiedPoints = true;
		private bool _showBoundingBoxes = true;
		private bool _showOrientedBoundingBoxes = true;
		private bool _showMeshVerticies = true;
		private bool _showPointInfo = true;
		private Font tfont = new Font("MS Reference Sans Serif", 6);
		private bool _showPolyGon = false;
		private bool _showPolyGonVerts = false;
		private bool _showLineIntersections = false;
		/// <summary>
		/// Client position from the previous mouse move, used for pan deltas and for the hover
		/// marker and hit test in Draw.
		/// </summary>
		private Point _lastMouse;

		private System.ComponentModel.IContainer components;

		private Color GetRandomColor()
		{
			// Random.Next(255) yields 0 to 254, so each channel stays below 255.
			return Color.FromArgb(_rand.Next(255), _rand.Next(255), _rand.Next(255));
		}


		/// <summary>
		/// Each Show* property only switches a layer in Draw; its setter calls Invalidate so the
		/// change appears on the next paint without touching the drawing data.
		/// </summary>
		[Category("Appearance")]
		[UserVisible]
		public bool ShowOrginalStrokes
		{
			get { return _showOrginalStrokes; }
			set
			{
				_showOrginalStrokes = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		[UserVisible]
		public bool ShowOrginalPoints
		{
			get { return _showOrginalPoints; }
			set
			{
				_showOrginalPoints = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[UserVisible]
		public bool ShowSimplifiedStrokes
		{
			get { return _showSimplifiedStrokes; }
			set
			{
				_showSimplifiedStrokes = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[UserVisible]
		public bool ShowMesh
		{
			get { return _showMesh; }
			set
			{
				_showMesh = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[UserVisible]
		public bool ShowMeshWireFrame
		{
			get { return _showWireFrame; }
			set
			{
				_showWireFrame = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[UserVisible]
		public bool ShowConvexHull
		{
			get { return _showConvexHull; }
			set
			{
				_showConvexHull = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[UserVisible]
		public bool ShowSimplifiedPoints
		{
			get { return _showSimplifiedPoints; }
			set
			{
				_showSimplifiedPoints = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[UserVisible]
		public bool ShowBoundingBoxes
		{
			get { return _showBoundingBoxes; }
			set
			{
				_showBoundingBoxes = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[UserVisible]
		public bool ShowOrientedBoundingBoxes
		{
			get { return _showOrientedBoundingBoxes; }
			set
			{
				_showOrientedBoundingBoxes = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[UserVisible]
		public bool ShowMeshVerticies
		{
			get { return _showMeshVerticies; }
			set
			{
				_showMeshVerticies = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[UserVisible]
		public bool ShowPointInfo
		{
			get { return _showPointInfo; }
			set
			{
				_showPointInfo = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[UserVisible]
		public bool ShowPolygon
		{
			get { return _showPolyGon; }
			set
			{
				_showPolyGon = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[UserVisible]
		public bool ShowPolygonVerticies
		{
			get { return _showPolyGonVerts; }
			set
			{
				_showPolyGonVerts = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[UserVisible]
		public bool ShowLineIntersections
		{
			get { return _showLineIntersections; }
			set
			{
				_showLineIntersections = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Hidden from the designer and its serializer; setting it runs Recognize so _meshs follows
		/// the new drawing.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Drawing Drawing
		{
			get { return _drawing; }
			set
			{
				_drawing = value;
				Recognize();
			}
		}

		/// <summary>
		/// Double-buffered user painting with repaint on resize keeps the many Invalidate calls
		/// from mouse moves from flickering; Recognize then builds meshes for the empty starting
		/// drawing.
		/// </summary>
		public SketchControl()
		{
			InitializeComponent();
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			Recognize();
		}

		/// <summary>
		/// Replaces the strokes with their simplified form, so the raw points are lost; only
		/// Invalidate follows, so _meshs keeps the previous recognition until Recognize next runs.
		/// </summary>
		public void Simplify()
		{
			_drawing = new Drawing(_drawing.GetSimplifedStrokes());
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// if left button down then add the point to current stroke
			if ((e.Button & MouseButtons.Left) != 0)
			{
				lock (_drawing)
				{
					_startTime = DateTime.Now;
					_currentStroke.Clear();

					// if shift down then delte point nearest to the mouse
					if ((Control.ModifierKeys & Keys.Shift) != 0)
					{
						SegmentedLineF minline = null;
						int minPoint = -1;
						// The click is mapped into data space so its distances compare with the
						// stored points at any zoom.
						PointF pp = ClientToData(e.Location);

						// Starting at int.MaxValue makes the first point seen the candidate; the
						// strict < keeps the earliest point on ties.
						float minDistSqrd = int.MaxValue;

						foreach (SegmentedLineF line in _drawing.Strokes)
						{
							for (int i = 0; i < line.Points.Count; i++)
							{
								PointF p = line.Points[i];
								float distSqrd = DrawingTools.DistanceSquared(pp, p);
								if (distSqrd < minDistSqrd)
								{
									minDistSqrd = distSqrd;
									minline = line;
									minPoint = i;
								}
							}
						}

						// minline stays null when there are no strokes or none holds a point.
						if (minline != null)
						{
							minline.Points.RemoveAt(minPoint);
							// a stroke left with under two points is no longer a line
							if (minline.Points.Count < 2)
								_drawing.Strokes.Remove(minline);
							Recognize();
						}
					}
					else
					{
						_currentStroke.Add(ClientToData(e.Location));
					}
				}
			}

			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if ((e.Button & MouseButtons.Left) != 0)
			{
				// A Shift release never commits; a click without movement gives one point and is
				// dropped, since a stroke needs two for DrawLines.
				if ((Control.ModifierKeys & Keys.Shift) == 0)
				{
					if (_currentStroke.Count > 1)
					{
						Drawing.Strokes.Add(new SegmentedLineF(_currentStroke.ToArray()));
						// StrokeAdded fires after the stroke is in the drawing but before
						// Recognize rebuilds the meshes.
						if (StrokeAdded != null)
						{
							StrokeAdded(this, new EventArgs());
						}
					}
				}

				// The buffer is cleared and Recognize runs on every left release, including Shift
				// releases that followed a point deletion.
				_currentStroke.Clear();
				Recognize();
			}

			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// if middle mouse then pan the drawing
			if ((e.Button & MouseButtons.Middle) != 0)
			{
				// Pixel deltas are divided by _zoom to become data units; dragging right 10 px at
				// zoom 2 lowers _pan.X by 5, so the content follows the cursor.
				_pan.X += (_lastMouse.X - e.X) / _zoom;
				_pan.Y += (_lastMouse.Y - e.Y) / _zoom;
			}

			// if left mouse down then add a point to the current stroke
			if ((e.Button & MouseButtons.Left) != 0 && _currentStroke != null)
			{
				lock (_drawing)
				{
					_currentStroke.Add(ClientToData(e.Location));	
				}

				// redraw
				Invalidate();
			}

			// Repainting on every move keeps the hover marker and its shape hit test under the
			// cursor.
			_lastMouse = e.Location;
			Invalidate();

			base.OnMouseMove(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			// zoom control
			float dzoom = (float)Math.Pow(1.1, e.Delta / 120);
			_zoom *= dzoom;
			Invalidate();

			base.OnMouseWheel(e);
		}

		/// <summary>
		/// points are client positions for the dots and opoints the matching data positions for the
		/// labels, indexed alike, so opoints needs at least as many entries when ShowPointInfo is
		/// on.
		/// </summary>
		void DrawPoints(Graphics g, Brush brush, IList<PointF> points, IList<PointF> opoints)
		{
			for (int i = 0; i < points.Count; ++i)
			{
				PointF p = points[i];
				g.FillEllipse(brush, new Rectangle((int)p.X - 5, (int)p.Y - 5, 10, 10));
				if (ShowPointInfo)
				{
					string str = String.Format("{0}-({1},{2})", i, opoints[i].X, opoints[i].Y);
					g.DrawString(str, tfont, Brushes.Black, new PointF(p.X, p.Y - 15));
				}
			}
		}

		public event EventHandler StrokeAdded;

		public Point DataToClient(float x, float y)
		{
			// Truncates toward zero: with pan (10,20) and zoom 2, data (15,25) maps to client
			// (10,10).
			return new Point((int)((x - _pan.X) * _zoom), (int)((y - _pan.Y) * _zoom));
		}

		public Point DataToClient(PointF p)
		{
			return new Point((int)((p.X - _pan.X) * _zoom), (int)((p.Y - _pan.Y) * _zoom));
		}

		public PointF ClientToData(Point p)
		{
			// Inverse of DataToClient without rounding: client (10,10) with pan (10,20) and zoom 2
			// gives (15,25).
			return new PointF((p.X / _zoom) + _pan.X, (p.Y / _zoom) + _pan.Y);
		}

		/// <summary>
		/// Paints in layers, later ones on top: meshes, then for each stroke the raw and simplified
		/// lines, intersections, points and hull, then the stroke in progress, the shape outlines,
		/// and last the hover marker.
		/// </summary>
		private void Draw(Graphics g)
		{
			g.Clear(Color.White);

			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

			foreach (Eldenex.Drawing.Drawing3D.Mesh mesh in _meshs)
			{
				if (ShowMesh)
				{
					foreach (Eldenex.Drawing.Drawing3D.Mesh.Polygon poly in mesh.PolyGons)
					{
						// Only X and Y of each vertex are used, flattening the mesh onto the
						// sketch plane with the same pan and zoom as the strokes.
						Microsoft.DirectX.Direct3D.CustomVertex.PositionColoredTextured p1 = mesh.Verticies[poly.V1];
						Microsoft.DirectX.Direct3D.CustomVertex.PositionColoredTextured p2 = mesh.Verticies[poly.V2];
						Microsoft.DirectX.Direct3D.CustomVertex.PositionColoredTextured p3 = mesh.Verticies[poly.V3];
						Point cp1 = DataToClient(p1.X, p1.Y);
						Point cp2 = DataToClient(p2.X, p2.Y);
						Point cp3 = DataToClient(p3.X, p3.Y);

						g.FillPolygon(Brushes.Red, new Point[] { cp1, cp2, cp3 });
					}
				}

				if (ShowMeshWireFrame)
				{
					foreach (Eldenex.Drawing.Drawing3D.Mesh.Polygon poly in mesh.PolyGons)
					{
						Microsoft.DirectX.Direct3D.CustomVertex.PositionColoredTextured p1 = mesh.Verticies[poly.V1];
						Microsoft.DirectX.Direct3D.CustomVertex.PositionColoredTextured p2 = mesh.Verticies[poly.V2];
						Microsoft.DirectX.Direct3D.CustomVertex.PositionColoredTextured p3 = mesh.Verticies[poly.V3];
						Point cp1 = DataToClient(p1.X, p1.Y);
						Point cp2 = DataToClient(p2.X, p2.Y);
						Point cp3 = DataToClient(p3.X, p3.Y);

						g.DrawPolygon(Pens.LimeGreen, new Point[] { cp1, cp2, cp3 });
					}
				}

				if (ShowMeshVerticies)
				{
					foreach (Microsoft.DirectX.Direct3D.CustomVertex.PositionColoredTextured p in mesh.Verticies)
					{
						Point dp = DataToClient(p.X, p.Y);
						g.FillEllipse(Brushes.Blue, new Rectangle(dp.X - 5, dp.Y - 5, 10, 10));
						if (ShowPointInfo)
						{
							string str = String.Format("({0},{1})", p.X, p.Y);
							g.DrawString(str, tfont, Brushes.Black, new PointF(dp.X, dp.Y - 15));
						}
					}
				}
			}

			Pen orgpen = new Pen(Color.Black, 1.0f);
			orgpen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
			orgpen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
			orgpen.EndCap = System.Drawing.Drawing2D.LineCap.Round;

			Pen simplifiedpen = new Pen(Color.PaleVioletRed, 1.0f);
			simplifiedpen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
			simplifiedpen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
			simplifiedpen.EndCap = System.Drawing.Drawing2D.LineCap.Round;

			if (_drawing == null)
			{
				return;
			}

			Pen convexhullpen = new Pen(Color.Orange, 1.0f);
			convexhullpen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

			// Index j pairs each simplified stroke with _drawing.Strokes[j], so this list must
			// match the original strokes in count and order.
			IList<SegmentedLineF> strokes = this.Drawing.GetSimplifedStrokes();

			for (int j = 0; j < strokes.Count; j++)
			{
				SegmentedLineF line = strokes[j];

				List<PointF> simplifiedpoints = new List<PointF>(line.Points);

				List<PointF> p1 = new List<PointF>(simplifiedpoints);
				// op stays in data space for the labels, while sop, a second copy, is converted
				// for drawing.
				List<PointF> op = new List<PointF>(_drawing.Strokes[j].Points);
				List<PointF> sop = new List<PointF>(_drawing.Strokes[j].Points);

				// convert drawing space into client space
				for (int i = 0; i < p1.Count; i++)
				{
					p1[i] = DataToClient(p1[i]);
				}
				
				// convert drawing space into client space
				for (int i = 0; i < sop.Count; i++)
				{
					sop[i] = DataToClient(sop[i]);
				}

				
				// DrawLines needs two or more points; strokes enter with more than one, and
				// Shift-deletion removes any that fall below two.
				if(ShowOrginalStrokes)	g.DrawLines(orgpen, sop.ToArray());
				if(ShowOrginalPoints) DrawPoints(g, Brushes.Brown, sop.ToArray(), op.ToArray());

				if(ShowSimplifiedStrokes) g.DrawLines(simplifiedpen, p1.ToArray());

				if(ShowLineIntersections)
				{
					// The simplified points with intersections added are drawn as a closed
					// outline; the loop dots every vertex but the last, which is dotted only when
					// ShowPolygonVerticies is set.
					IList<PointF> insects = Eldenex.Collections.ArrayTools.ToArray<PointF>(Polygon2DGroup.AddIntersections(line.Points));

					for(int i=0;i<insects.Count-1;++i)
					{
						PointF p = DataToClient(insects[i]);
						PointF p2 =  DataToClient(insects[i+1]);

						g.FillEllipse(Brushes.DarkOrchid, new Rectangle((int)p.X - 5, (int)p.Y - 5, 10, 10));
						if (ShowPointInfo)
						{
							string str = String.Format("({0},{1})", insects[i].X, insects[i].Y);
							g.DrawString(str, tfont, Brushes.Black, new PointF(p.X, p.Y - 15));
						}
						g.DrawLine(Pens.DodgerBlue, p, p2);
					}

					// Closes the outline; insects must not be empty here.
					PointF t1 = DataToClient(insects[0]);
					PointF t2 = DataToClient(insects[insects.Count - 1]);
					g.DrawLine(Pens.DodgerBlue, t2, t1);

					if(ShowPolygonVerticies)
					{
						g.FillEllipse(Brushes.DarkOrchid, new Rectangle((int)t2.X - 5, (int)t2.Y - 5, 10, 10));
						if (ShowPointInfo)
						{
							string str = String.Format("({0},{1})", insects[insects.Count - 1].X, insects[insects.Count- 1].Y);
							g.DrawString(str, tfont, Brushes.Black, new PointF(t2.X, t2.Y - 15));
						}
					}
				}

				if(ShowSimplifiedPoints) DrawPoints(g, Brushes.DarkOrange, p1.ToArray(), simplifiedpoints.ToArray());
					
				if (ShowConvexHull)
				{
					// calculate orginal convex hull
					PointF[] convp1 = DrawingTools.GetConvexHull(line.Points);
					for (int i = 0; i < convp1.Length; i++)
					{
						convp1[i] = DataToClient(convp1[i]);
					}
					g.DrawLines(convexhullpen, convp1);
					g.DrawLine(convexhullpen, convp1[convp1.Length-1], convp1[0]);
				}
			}



			// The preview uses the raw pen and waits for a second point, since DrawLines needs
			// two.
			if (_currentStroke.Count > 1)
			{
				PointF[] pp = _currentStroke.ToArray();
				for (int i = 0; i < pp.Length; i++)
				{
					pp[i] = DataToClient(pp[i]);
				}
				g.DrawLines(orgpen, pp);
			}

			int fontsize = 12;
			Font font = new Font("Arail", fontsize, GraphicsUnit.Pixel);
			IShape2D [] shapes = _drawing.GetShapes();
			bool contains = false;
			foreach (IShape2D shape in shapes)
			{
				if (ShowPolygon)
				{
					// The cast assumes every shape from GetShapes implements IPointShape2D; any
					// other kind throws InvalidCastException while ShowPolygon is on.
					IPointShape2D ps = (IPointShape2D)shape;
					IList<PointF> points = ps.Points;
					for (int i = 0; i < points.Count-1; ++i)
					{
						Point p = DataToClient(points[i]);
						Point p2 = DataToClient(points[i+1]);

						if (ShowPolygonVerticies)
						{
							g.FillEllipse(Brushes.DarkKhaki, new Rectangle(p.X - 5, p.Y - 5, 10, 10));
							if (ShowPointInfo)
							{
								string str = String.Format("({0},{1})", points[i].X, points[i].Y);
								g.DrawString(str, tfont, Brushes.Black, new PointF(p.X, p.Y - 15));
							}
						}
								
						g.DrawLine(Pens.DimGray, p, p2);
					}

					// Closing edge from the last vertex back to the first; the last vertex gets
					// its dot here because the loop stops one short.
					PointF t1 = DataToClient(points[0]);
					PointF t2 = DataToClient(points[points.Count - 1]);
					g.DrawLine(Pens.DimGray, t2, t1);

					if (ShowPolygonVerticies)
					{
						g.FillEllipse(Brushes.DarkKhaki, new Rectangle((int)t2.X - 5, (int)t2.Y - 5, 10, 10));
						if (ShowPointInfo)
						{
							string str = String.Format("({0},{1})", points[points.Count-1].X, points[points.Count-1].Y);
							g.DrawString(str, tfont, Brushes.Black, new PointF(t2.X, t2.Y - 15));
						}
					}
				}

				// Hit test in data space; once a shape contains the cursor, later shapes are not
				// tested, though their outlines still draw.
				if (!contains && shape.Contains(ClientToData(_lastMouse)))
				{
					contains = true;
				}
			}
			// Yellow when the cursor is over any shape, green otherwise; drawn last so it sits on
			// top.
			g.FillEllipse(contains ? Brushes.Yellow : Brushes.Green, new Rectangle(_lastMouse.X - 5, _lastMouse.Y - 5, 10, 10));

			orgpen.Dispose();
			simplifiedpen.Dispose();
			convexhullpen.Dispose();
			font.Dispose();
		}

		/// <summary>
		/// Renders the current view, with the current pan and zoom, into a 5000 by 5000 bitmap at 3
		/// bytes per pixel, about 75 MB; anything outside that area is cut off, and the caller owns
		/// and disposes the result.
		/// </summary>
		public Bitmap GetImage()
		{
			// create huge bitmap
			Bitmap bitmap = new Bitmap(5000, 5000, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

			// get the graphics object for this bitmap
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				// draw it
				Draw(g);
			}

			// give back the huge bitmap
			return bitmap;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Draw runs before base.OnPaint, so Paint handlers draw over the sketch.
			Draw(e.Graphics);
			base.OnPaint(e);
		}

		/// <summary>
		/// Empties everything at once but neither runs Recognize nor raises RecoCompleted, so
		/// RecoTime keeps its last value.
		/// </summary>
		public void Clear()
		{
			_currentStroke.Clear();
			_drawing.Clear();
			_meshs.Clear();

			Invalidate();
		}

		/// <summary>
		/// A call that sees _doingReco set returns at once; the flag is set just before taking
		/// _recoWait and cleared as soon as it is held, so it turns away only calls that arrive
		/// while another is waiting for the lock.
		/// </summary>
		private bool _doingReco = false;
		private void RecoThread(object state)
		{
			if (_doingReco)
			{
				return;
			}

			_doingReco = true;

			lock (_recoWait)
			{
				_doingReco = false;

				DateTime wait = DateTime.Now;

				if (_drawing != null)
				{
					// Meshes are rebuilt from scratch, one Triangulate per shape; _recoTime
					// measures just this work.
					_meshs.Clear();
					IShape2D[] shapes = _drawing.GetShapes();
					foreach (IShape2D shape in shapes)
					{
						_meshs.Add(shape.Triangulate());
					}
				}
				_recoTime = DateTime.Now - wait;

				Invalidate();

				// Raised while _recoWait is still held; the lock is reentrant, so a handler
				// calling Recognize on this thread runs a nested pass.
				if (RecoCompleted != null)
				{
					RecoCompleted(this, new EventArgs());
				}
			}
		}

		private object _recoWait = new object();
		/// <summary>
		/// Calls RecoThread directly, so recognition finishes on the calling thread before this
		/// returns; in design mode nothing runs.
		/// </summary>
		public void Recognize()
		{
			if(!this.DesignMode)
			{
				RecoThread(null);
			}
		}

		public TimeSpan RecoTime
		{
			get { return _recoTime; }
		}
		private TimeSpan _recoTime;

		public void Save(string path)
		{
			// FileMode.Create overwrites an existing file and FileShare.None keeps others from
			// opening it during the write; the whole Drawing object graph is serialized.
			using (Stream stream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				binFormatter.Serialize(stream, _drawing);
			}
		}

		public void Save()
		{
			if(saveDrawingDialog.ShowDialog(this) == DialogResult.OK)
			{
				Save(saveDrawingDialog.FileName);
			}
		}

		public void LoadDrawing(string path)
		{
			using (Stream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				// The binder rejects any type not on its list, so a file naming another type fails
				// to load, the exception reaches the caller and the current drawing is kept.
				binFormatter.Binder = new DrawingBinder();
				// Assigning through the property, not the field, already runs Recognize once
				// before the call below.
				Drawing = (Drawing)binFormatter.Deserialize(stream);
			}

			Recognize();
		}

		/// <summary>
		/// Lets a drawing file name only the types that a saved Drawing holds.
		/// </summary>
		private class DrawingBinder : System.Runtime.Serialization.SerializationBinder
		{
			/// <summary>
			/// Any type a saved Drawing comes to hold must be added here, or files containing it
			/// will no longer load.
			/// </summary>
			private static readonly Type[] Allowed = { typeof(Drawing), typeof(List<SegmentedLineF>), typeof(SegmentedLineF),
				typeof(List<PointF>), typeof(PointF), typeof(RectangleF) };

			/// <summary>
			/// Matches on the full type name only, ignoring the assembly name; an unlisted name
			/// throws, which aborts Deserialize.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				foreach (Type type in Allowed)
				{
					if (type.FullName == typeName)
					{
						return type;
					}
				}
				throw new System.Runtime.Serialization.SerializationException("A drawing file may not hold " + typeName);
			}
		}

		public void LoadDrawing()
		{
			// Cancelling the dialog leaves the current drawing unchanged.
			if(openDrawingDialog.ShowDialog(this) == DialogResult.OK)
			{
				LoadDrawing(openDrawingDialog.FileName);
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) 
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private System.Windows.Forms.OpenFileDialog openDrawingDialog;
		private System.Windows.Forms.SaveFileDialog saveDrawingDialog;
		private void InitializeComponent()
		{
			this.openDrawingDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveDrawingDialog = new System.Windows.Forms.SaveFileDialog();
			this.SuspendLayout();			
			// 
			// openDrawingDialog
			// 
			this.openDrawingDialog.DefaultExt = "drawing";
			this.openDrawingDialog.Filter = "Drawings|*.drawing";
			// 
			// saveDrawingDialog
			// 
			this.saveDrawingDialog.DefaultExt = "drawing";
			this.saveDrawingDialog.Filter = "Drawings|*.drawing";
			this.saveDrawingDialog.ValidateNames = false;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "SketchControl";
			this.Size = new System.Drawing.Size(494, 468);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
