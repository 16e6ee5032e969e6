/*
 * Draws a mesh as a scene entity and caches two things: its world-space vertices and the screen
 * bounding box taken from them. The vertex array is built lazily from the mesh and the
 * local-to-world matrix on first use. A dirty notification drops both caches, so drawing and
 * screen bounds follow the current transform. Texture changes go through the mesh, which either
 * swaps one texture element for another or projects a new one onto the vertices; either drops
 * the cached vertices, so the next draw takes the new texture coordinates.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Eldenex.Drawing.SceneManagement;
using CustomVertex = Microsoft.DirectX.Direct3D.CustomVertex;

namespace Eldenex.Drawing.Drawing3D
{
	public class MeshEntity : Entity
	{
		private TextureElement _texture = null;
		private CustomVertex.PositionColoredTextured[] _polyVerts = null;
		private Box3F? _screenBox;
		public TextureElement _original;
		private Mesh _mesh = null;
		
		protected CustomVertex.PositionColoredTextured[] PolyVerts
		{
			get {
				if (_polyVerts == null) {
					// Built on the first access after a reset; assigning Mesh or a dirty
					// notification sets it back to null.
					_polyVerts = _mesh.SetupVerts(this.LocalToWorld);
				}

				return _polyVerts;
			}
		}

		protected override void OnDirty()
		{
			// Both caches derive from LocalToWorld, so a changed transform must discard them.
			_polyVerts = null;
			_screenBox = null;
			base.OnDirty ();
		}
		
		public TextureElement Texture {
			get {
				return _texture;
			}
			set {
				_texture = value;
			}
		}

		public Mesh Mesh {
			get {
				return _mesh;
			}
			set {
				_mesh	 = value;
				// Clearing both caches makes the next PolyVerts access rebuild the vertices, and
				// the screen box, from the new mesh.
				_polyVerts = null;
				_screenBox = null;
			}
		}
		
		public void ResetTexture() {
			// Switches back to whatever element _original holds.
			this.SwitchTexture(_original);
		}

		protected virtual Color GetMeshColor() {
			return EntityColor.Value;
		}
		
		protected override void OnDraw(Renderer renderer)
		{
			if (_mesh != null) {
				TexturePage texturePage = null;
				
				if (_texture != null) {
					texturePage = _texture.TexturePage;
				}
				
				// Without a texture element the page passed is null; the color comes from
				// GetMeshColor, which subclasses override.
				Mesh.Draw(renderer, this.PolyVerts, texturePage, GetMeshColor());
			}
		}
		
		public MeshEntity(Mesh mesh) : base()
		{
			_mesh = mesh;
		}
		
		public MeshEntity() : base()
		{
		}

		/// <summary>
		/// Does nothing when the element is already current. Otherwise the mesh swaps from the old
		/// element to the new one before the field changes, so the old element is still known
		/// during the swap.
		/// </summary>
		public void SwitchTexture(TextureElement element) {
			if (element != _texture) {
				_mesh.SwitchTextures(_texture, element);
				_texture = element;
				_polyVerts = null;
			}
		}

		public void ProjectTexture(TextureElement element) {
			_texture = element;
			this.Mesh.ProjectTexture(element);
			_polyVerts = null;
		}
		
		public override Box3F GetScreenBoundingBox()
		{
			// Computed once per transform from the cached world vertices. The min and max on each
			// axis give the corner and extents; vertices at x 2 and x 10 give x 2 and width 8.
			if (!_screenBox.HasValue) {
				CustomVertex.PositionColoredTextured[] verts = this.PolyVerts;

				// An empty vertex array yields Box3F.Empty instead of a box built from the
				// sentinel min and max values.
				if (verts.Length == 0) {
					_screenBox = Box3F.Empty;
				} else {
					float minx, miny, minz, maxx, maxy, maxz;
					
					minx = miny = minz = float.MaxValue;
					maxx = maxy = maxz = float.MinValue;
					
					foreach (CustomVertex.PositionColoredTextured vert in verts) {
						minx = Math.Min(vert.X, minx);
						miny = Math.Min(vert.Y, miny);
						minz = Math.Min(vert.Z, minz);
						maxx = Math.Max(vert.X, maxx);
						maxy = Math.Max(vert.Y, maxy);
						maxz = Math.Max(vert.Z, maxz);
					}
					
					_screenBox = new Box3F(minx, miny, minz, maxx - minx, maxy - miny, maxz - minz);
				}
			}
			
			return _screenBox.Value;
		}
		
		protected override Box3F GetBoundingBox() {
			if (_mesh == null) {
				return Box3F.Empty;
			} else {
				// Unlike the screen box, these are the mesh's own bounds without the entity
				// transform.
				return _mesh.Bounds;
			}
		}
		
		protected override bool HitTest(Point screenPoint) {
			if (_mesh == null) {
				return false;
			} else {
				return _mesh.HitTest(screenPoint, LocalToWorld);
			}
		}
	}
}
