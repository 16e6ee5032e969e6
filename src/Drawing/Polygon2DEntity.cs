/*
 * Draws a closed 2D polygon as a filled, triangulated mesh with an optional outline traced along
 * its stroke. The constructor closes the given stroke and triangulates it; replacing the polygon
 * retriangulates and reprojects any sprite texture. The fill and outline colors are each combined
 * with the entity color by their blend mode, and fall back to the entity color or white when
 * unset. Drawing runs the mesh fill first, then the outline flattened to one depth.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Eldenex.Drawing.Drawing3D;
using Eldenex.Drawing.SceneManagement;
using Microsoft.DirectX;

namespace Eldenex.Drawing
{
	public partial class Polygon2DEntity : MeshEntity, ISpriteObject
	{
		/// <summary>
		/// Drawn as the outline; it is set from the constructor's stroke and rebuilt from the
		/// polygon by TraceBorder.
		/// </summary>
		private SegmentedLineF         _stroke = null;
		private Polygon2DGroup         _polygon = null;
		
		private BlendModes _outlineBlendMode = BlendModes.Modulate;
		private BlendModes _fillBlendMode = BlendModes.Modulate;
		
		private bool _drawOutline = true;
		private bool _drawFill = true;
		
		public SegmentedLineF		Stroke 	 { get {  return _stroke; } }
		public IList<PointF>		Points 	 { get {  return _polygon.Points;  } }
		public LineStyle 	LineStyle 	 { get; set; }
		public BlendModes           OutlineBlendMode {
			get {
				return _outlineBlendMode;
			}
			
			set {
				_outlineBlendMode = value;
			}
		}
		public BlendModes            FillBlendMode {
			get {
				return _fillBlendMode;
			}
			
			set {
				_fillBlendMode = value;
			}
		}
		
		/// <summary>
		/// Replacing the polygon does not update the stroke, so this must be called afterwards for
		/// the outline to follow it.
		/// </summary>
		public void TraceBorder() {
			_stroke = new SegmentedLineF(_polygon.Points);
		}
		
		private Color? _outlineColor = null;
		
		/// <summary>
		/// Used if the original single material, background colored, is in use.
		/// </summary>
		public Color? OutlineColor {
			get {
				Color newColor = default(Color);

				// With no outline color of its own, the entity color is returned unmodified, or
				// white when there is none, whatever the blend mode.
				if (_outlineColor == null) {
					if (EntityColor == null) {
						return Color.White;
					} else {
						return EntityColor;
					}
				}

				switch (_outlineBlendMode) {
					case BlendModes.Override:
						return _outlineColor;
					case BlendModes.Modulate:
						if (EntityColor == null) { 
							return _outlineColor;
						} else {
							return DrawingTools.ModulateColors((Color)_outlineColor, (Color)EntityColor);
						}
					case BlendModes.ModulateAlphaOverrideColor:
						if (EntityColor == null) { 
							return _outlineColor;
						} else {
							// Takes alpha from the modulated color and RGB from the outline's own color.
							newColor = DrawingTools.ModulateColors((Color)_outlineColor, (Color)EntityColor);
						
							return Color.FromArgb(newColor.A, (Color)_outlineColor);
						}
					case BlendModes.ModulateColorOverrideAlpha:
						if (EntityColor == null) { 
							return _outlineColor;
						} else {
							// Keeps the outline's own alpha with the modulated RGB.
							newColor = DrawingTools.ModulateColors((Color)_outlineColor, (Color)EntityColor);
						
							return Color.FromArgb(((Color) _outlineColor).A, newColor);
						}
					default:
						throw new System.ApplicationException("Unsupported Blend Mode");
				}
			}
			
			set {
				_outlineColor = value;
			}
		}
		
		private Color? _fillColor = null;
		
		public Color? FillColor {
			get {
				if (_fillColor == null) {
					if (EntityColor == null) {
						return Color.White;
					} else {
						return EntityColor;
					}
				}

				Color newColor = default(Color);

				switch (_fillBlendMode) {
					case BlendModes.Override:
						return _fillColor;
					case BlendModes.Modulate:
						if (EntityColor == null) { 
							return _fillColor;
						} else {
							return DrawingTools.ModulateColors((Color)_fillColor, (Color)EntityColor);
						}
					case BlendModes.ModulateAlphaOverrideColor:
						if (EntityColor == null) { 
							return _fillColor;
						} else {
							newColor = DrawingTools.ModulateColors((Color)_fillColor, (Color)EntityColor);
						
							return Color.FromArgb(newColor.A, (Color)_fillColor);
						}
					case BlendModes.ModulateColorOverrideAlpha:
						if (EntityColor == null) { 
							return _fillColor;
						} else {
							newColor = DrawingTools.ModulateColors((Color)_fillColor, (Color)EntityColor);
						
							return Color.FromArgb(((Color) _fillColor).A, newColor);
						}
					default:
						throw new System.ApplicationException("Unsupported Blend Mode");
				}
			}
			
			set {
				_fillColor = value;
			}
		}
		
		private Sprite _texture = null;

		/// <summary>
		/// The sprite is projected onto the mesh as its texture.
		/// </summary>
		public Sprite Sprite {
			get {
				return _texture;
			}
			set {
			    _texture = value;
			    
			    if (_texture == null) {
			    	// Clearing assigns a null texture element directly instead of switching
			    	// through the mesh.
			    	this.Texture = null;
			    } else {
					ProjectTexture(_texture);
			    }
			}
		}

		public Polygon2DEntity(SegmentedLineF stroke) : base() {
			_stroke = stroke;
			// Closing changes the caller's stroke, which this entity then keeps and shares.
			_stroke.Close();
			
			_polygon = new Polygon2DGroup(_stroke.Points);

			this.Mesh = _polygon.Triangulate();
		}
		
		public bool DrawOutline {
			get {
				return _drawOutline;
			}
			
			set {
				_drawOutline = value;
			}
		}
		
		public bool DrawFill {
			get {
				return _drawFill;
			}

			set {
				_drawFill = value;
			}
		}
		
		public Polygon2DGroup Polygon {
			get {
				return _polygon;
			}
			set {
				_polygon = value;
				
				// The new triangles have no projection yet, so the sprite has to be projected
				// again.
				Mesh = _polygon.Triangulate();
			    
			    if (_texture != null) {
					ProjectTexture(_texture);
			    }
			}
		}

		protected override Color GetMeshColor()
		{
			// Every branch of FillColor returns a color, so Value does not fail here.
			return this.FillColor.Value;
		}
		
		protected override void OnDraw(Renderer renderer)
		{
			if (DrawFill) {
				base.OnDraw (renderer);
			}

			if (DrawOutline) {
				IList<PointF> points = _stroke.Points;
				Vector3[] tpoints = new Vector3[points.Count];
				Matrix trans = LocalToWorld;
				
				for (int i=0; i<points.Count; i++) {
					// A small negative z moves the outline slightly off the fill's plane before
					// transforming.
					tpoints[i] = new Vector3(points[i].X, points[i].Y, -.01f);
					tpoints[i].TransformCoordinate(trans);
				}
				
				// All points take the smallest transformed z, so the whole outline lies in one
				// plane.
				float z = float.MaxValue;
				
				for (int i=0; i<points.Count; i++) {
					if (tpoints[i].Z < z) z = tpoints[i].Z;
				}
				
				for (int i=0; i<points.Count; i++) {
					tpoints[i].Z = z;
				}
				
				Color color = this.OutlineColor.Value;
				
				DrawLines(renderer, tpoints, color);
			}
		}
	}
}
