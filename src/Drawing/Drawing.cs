/*
 * Holds a freehand drawing as a list of strokes and derives geometry from them. Strokes can be
 * parsed from a compact text form, transformed in place, merged end to end or removed. GetShapes
 * simplifies every stroke with a tolerance tied to the whole drawing's size, closes each stroke
 * into a polygon group and sorts the results by area. GetOrientedBoundingRect gathers the points
 * of those shapes into one rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.DirectX;

namespace Eldenex.Drawing 
{
	/// <summary>
	/// 
	/// </summary>
	[Serializable]
	public class Drawing : ICloneable
	{
		private const int CloseSnapThreshold = 20;
		/// <summary>
		/// 
		/// </summary>
		public System.Drawing.RectangleF BoundingBox
		{
			get
			{
				// An empty drawing returns an empty rectangle instead of reading Strokes[0].
				if( Strokes.Count == 0 )
					return Rectangle.Empty;

				RectangleF rect = Strokes[0].BoundingBox;
				for( int i = 1; i < this._strokes.Count; ++i )
				{
					rect = RectangleF.Union( rect, this._strokes[i].BoundingBox );
				}
				return rect;
			}
		}

		private List<SegmentedLineF> _strokes = new List<SegmentedLineF>();
		/// <summary>
		/// 
		/// </summary>
		public Drawing(){}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="strokes"></param> 
		public Drawing( IList<SegmentedLineF> strokes )
		{
			// The stroke references are copied into this drawing's own list, so the strokes are
			// shared but later changes to the caller's list are not seen.
			_strokes.AddRange( strokes );
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="trans"></param> 
		public void Transform( Matrix trans )
		{
			// The existing strokes are changed in place rather than copied.
			foreach( SegmentedLineF line in _strokes )
			{
				line.Transform( trans );
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns> 
		public OrientedBoundingRect GetOrientedBoundingRect()
		{
			IShape2D[] shapes = GetShapes();
			List<PointF> points=new List<PointF>();
			foreach( IShape2D s in shapes)
			{
				IPointShape2D p=(IPointShape2D)s;
				points.AddRange(p.Points);
			}
			return OrientedBoundingRect.FromPoints(points);

		}

		/// <summary>
		/// 
		/// </summary>
		public List<SegmentedLineF> Strokes
		{
			get{ return this._strokes; }
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param> 
		public static Drawing FromStudyData( string data )
		{
			Drawing drawing = new Drawing();
			// In the text form, strokes are separated by 'S', points by 'P', and integer x and y
			// by 'C'. For example, "1C2P3C4S5C6" gives a two-point stroke and a one-point stroke,
			// and any empty or malformed piece makes int.Parse throw.
			string[] lines = data.Split('S');
			foreach( string l in lines )
			{
				string[] points = l.Split('P');
				List<PointF> pts = new List<PointF>();
				foreach( string p in points )
				{
					string[] coords = p.Split('C');
					int x = int.Parse( coords[0] );
					int y = int.Parse( coords[1] );
					pts.Add( new Point(x,y) );
				}
				SegmentedLineF sl = new SegmentedLineF( pts.ToArray() );
				drawing.Strokes.Add( sl );
			}
			return drawing;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="strokes"></param> 
		private RectangleF GetBounds( IList<SegmentedLineF> strokes )
		{
			// Needs at least one stroke, since strokes[0] is read directly.
			RectangleF rect = strokes[0].BoundingBox;
			for( int i = 1; i < strokes.Count; ++i )
			{
				rect = RectangleF.Union( rect, strokes[i].BoundingBox );
			}
			return rect;
		}
		/// <summary>
		/// 
		/// </summary>
		public IList<SegmentedLineF> GetSimplifedStrokes()
		{
			if( _strokes.Count == 0 )
				return new SegmentedLineF[]{};

			List<SegmentedLineF> ret = new List<SegmentedLineF>();

			foreach( SegmentedLineF line in Strokes )
			{
				RectangleF bounds = GetBounds( _strokes );
				float max = System.Math.Max( bounds.Width, bounds.Height );
				// The tolerance is one percent of the drawing's larger side, for example 4 for a
				// 400 by 200 drawing, so every stroke is simplified on the same scale.
				float error = (max)/100;
				ret.Add( SegmentedLineF.Simplify( line, error ) );
			}
			return ret;
		}
		/// <summary>
		/// 
		/// </summary>
		public IShape2D[] GetShapes()
		{
			if( _strokes.Count == 0 )
				return new Polygon2D[]{};

			IList<SegmentedLineF> simplifiedLines = GetSimplifedStrokes();

			IShape2D[] polyShapes = new IShape2D[simplifiedLines.Count];

			for( int i = 0; i < simplifiedLines.Count; ++i )
			{
				simplifiedLines[i].Close();
				polyShapes[i]=new Polygon2DGroup( simplifiedLines[i].Points );
			}

			Array.Sort( polyShapes, new Comparison<IShape2D>( Shape2D.CompareByArea ) );

			return polyShapes;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="strokes"></param> 
		/// <param name="threshhold"></param> 
		public SegmentedLineF[] CombineStrokes( SegmentedLineF[] strokes, float threshhold, List<List<int>> strokeMap )
		{
			// strokeMap should arrive empty. One entry per input stroke is appended and then
			// addressed by stroke index, and each entry ends up listing the input strokes merged
			// into the matching result.
			List<SegmentedLineF> ret = new List<SegmentedLineF>(strokes);

			for( int i = 0; i < ret.Count; ++i )
			{
				strokeMap.Add( new List<int>( new int[]{i} ) );
			}

			for( int i = 0; i < ret.Count-1; ++i )
			{
				SegmentedLineF line1 = ret[i];
				PointF head1 = line1.Points[0];
				PointF tail1 = line1.Points[line1.Points.Count-1];

				// Only open strokes, whose ends are more than four times the threshold apart, are
				// joined; with threshold 5 the ends must be over 20 apart.
				if( DrawingTools.Distance(head1,tail1) > threshhold*4 )
				{
					for( int j = i+1; j < ret.Count; ++j )
					{
						SegmentedLineF line2 = ret[j];
						PointF head2 = line2.Points[0];
						PointF tail2 = line2.Points[line2.Points.Count-1];

						if( DrawingTools.Distance(head2,tail2) > threshhold*4 )
						{
							List<PointF> result = null;
							// The four end pairings are tried in order, and line2 is reversed
							// where needed so the joined point list runs continuously.
							if( DrawingTools.Distance(tail1,head2) < threshhold )
							{
								result = new List<PointF>(line1.Points);
								result.AddRange( line2.Points );
							}
							else if( DrawingTools.Distance(tail2,head1) < threshhold )
							{
								result = new List<PointF>(line2.Points);
								result.AddRange( line1.Points );
							}
							else if( DrawingTools.Distance(head1,head2) < threshhold )
							{
								result = new List<PointF>(line2.Points);
								result.Reverse();
								result.AddRange( line1.Points );
							}
							else if( DrawingTools.Distance(tail1,tail2) < threshhold )
							{
								result = new List<PointF>(line1.Points);
								List<PointF> tmp = new List<PointF>( line2.Points );
								tmp.Reverse();
								result.AddRange( tmp );
							}

							if( result != null )
							{
								strokeMap[i].AddRange( strokeMap[j] );
								strokeMap.Remove( strokeMap[j] );
								ret[i] = new SegmentedLineF( result );
								ret.RemoveAt(j);
								// Stepping i back before the break makes the loop revisit the
								// merged stroke, which can then absorb more strokes until no end
								// matches or it becomes closed.
								--i;
								break;
							}
						}
					}
				}
			}

			return ret.ToArray();
		}
		/// <summary>
		/// 
		/// </summary>
		public void Clear()
		{
			_strokes.Clear();
		}
		/// <summary>
		/// 
		/// </summary>
		public void RemoveStroke()
		{
			// Only the most recent stroke is removed, and nothing happens on an empty drawing.
			if( _strokes.Count > 0 )
				_strokes.RemoveAt( this._strokes.Count-1 );
		}

		/// <summary>
		/// 
		/// </summary>
		public void RemoveAllStrokes()
		{
			while( _strokes.Count > 0 )
				_strokes.RemoveAt( this._strokes.Count-1 );
		}
		/// <summary>
		/// 
		/// </summary>
		public object Clone()
		{
			Drawing drawing = new Drawing();
			drawing._strokes = new List<SegmentedLineF>();
			foreach( SegmentedLineF line in _strokes )
			{
				// Each stroke is copied through its own Clone rather than shared with the new
				// drawing.
				drawing._strokes.Add( (SegmentedLineF)line.Clone() );
			}
			return drawing;
		}
	}
}
