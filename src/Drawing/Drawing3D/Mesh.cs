/*
 * Holds a triangle mesh as a vertex array plus index triples, and turns it into data that can be
 * drawn or hit-tested. Texture coordinates are assigned in place, either by mapping vertex
 * positions into a UV rectangle or by moving existing UVs from one rectangle to another. For each
 * draw or hit test, the vertices are transformed by the caller's matrix into fresh arrays. Drawing
 * then expands the triples into a flat triangle list for the renderer. The local bounding box is
 * computed lazily and cached until Combine replaces the arrays.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Eldenex.IO;
using System;
using System.Drawing;
using System.IO;

namespace Eldenex.Drawing.Drawing3D {
	public class Mesh : ICloneable {
		/// <summary>
		/// Three indices into the mesh's vertex array. They are not range-checked here, so an
		/// out-of-range index throws when the triangle is used.
		/// </summary>
		public struct Polygon {
			public int V1;

			public int V2;

			public int V3;

			public Polygon(int v1, int v2, int v3) {
				V1 = v1;
				V2 = v2;
				V3 = v3;
			}

			/// <summary>
			/// Tests the point against the triangle's X and Y only, ignoring Z. It also returns the
			/// three 2D corners it tested.
			/// </summary>
			public bool PointInPoly(CustomVertex.PositionColoredTextured[] verts, Point point, out Vector2 P1, out Vector2 P2, out Vector2 P3) {
				CustomVertex.PositionColoredTextured v1 = verts[V1];
				CustomVertex.PositionColoredTextured v2 = verts[V2];
				CustomVertex.PositionColoredTextured v3 = verts[V3];
				Vector2 p = new Vector2(point.X, point.Y);
				P1 = new Vector2(v1.X, v1.Y);
				P2 = new Vector2(v2.X, v2.Y);
				P3 = new Vector2(v3.X, v3.Y);
				return DrawingTools.PointInTriangle(P1, P2, P3, p);
			}

			public bool PointInPoly(CustomVertex.PositionColoredTextured[] verts, Point point) {
				CustomVertex.PositionColoredTextured v1 = verts[V1];
				CustomVertex.PositionColoredTextured v2 = verts[V2];
				CustomVertex.PositionColoredTextured v3 = verts[V3];
				Vector2 p = new Vector2(point.X, point.Y);
				Vector2 p1 = new Vector2(v1.X, v1.Y);
				Vector2 p2 = new Vector2(v2.X, v2.Y);
				Vector2 p3 = new Vector2(v3.X, v3.Y);
				return DrawingTools.PointInTriangle(p1, p2, p3, p);
			}

			public override string ToString() {
				return "(" + V1 + "," + V2 + "," + V3 + ")";
			}
		}

		private CustomVertex.PositionColoredTextured[] _verticies;

		private Polygon[] _polys;

		/// <summary>
		/// Lazy cache for Bounds, where null means not yet computed. Only Combine clears it, so
		/// position edits made through the array returned by Verticies leave it stale.
		/// </summary>
		private Box3F? _objectBounds;

		public CustomVertex.PositionColoredTextured[] Verticies => _verticies;

		public Polygon[] PolyGons => _polys;

		public Box3F Bounds {
			get {
				if (!_objectBounds.HasValue) {
					_objectBounds = GetBoundingBox();
				}
				return _objectBounds.Value;
			}
		}

		public Mesh() {
			_verticies = new CustomVertex.PositionColoredTextured[0];
			_polys = new Polygon[0];
		}

		/// <summary>
		/// Reads, in order: an Int32 vertex count and that many vertices, then an Int32 triangle
		/// count, then three Int32 indices per triangle.
		/// </summary>
		public Mesh(BinaryReader reader) {
			int vertexCount = reader.ReadInt32();
			_verticies = new CustomVertex.PositionColoredTextured[vertexCount];
			for (int i = 0; i < vertexCount; i++) {
				_verticies[i] = DXIO.ReadVertex(reader);
			}
			int triangleCount = reader.ReadInt32();
			_polys = new Polygon[triangleCount];
			for (int j = 0; j < triangleCount; j++) {
				_polys[j].V1 = reader.ReadInt32();
				_polys[j].V2 = reader.ReadInt32();
				_polys[j].V3 = reader.ReadInt32();
			}
		}

		/// <summary>
		/// Keeps the given arrays themselves, so later changes the caller makes to them show up in
		/// this mesh.
		/// </summary>
		public Mesh(CustomVertex.PositionColoredTextured[] verts, Polygon[] polys) {
			_verticies = verts;
			_polys = polys;
		}

		/// <summary>
		/// Moves each vertex's UV from one texture rectangle to another by its relative position.
		/// Example: old Left 0.5, Width 0.25 and Tu 0.625 give a fraction of 0.5; new Left 0, Width
		/// 0.5 then give Tu 0.25.
		/// </summary>
		public void SwitchTextures(TextureElement oldElement, TextureElement newElement) {
			for (int i = 0; i < _verticies.Length; i++) {
				float uFraction = (_verticies[i].Tu - oldElement.UVSpace.Left) / oldElement.UVSpace.Width;
				_verticies[i].Tu = uFraction * newElement.UVSpace.Width + newElement.UVSpace.Left;
				float vFraction = (_verticies[i].Tv - oldElement.UVSpace.Top) / oldElement.UVSpace.Height;
				_verticies[i].Tv = vFraction * newElement.UVSpace.Height + newElement.UVSpace.Top;
			}
		}

		/// <summary>
		/// Sets UV from the raw vertex X and Y, not from offsets relative to Bounds. The values are
		/// scaled so the bounds fit the rectangle's size, and the rectangle's origin is not added.
		/// </summary>
		public void ProjectTexture(RectangleF uvSpace) {
			float widthFactor = 1f;
			float heightFactor = 1f;
			// Example: bounds width 200 into UV width 100 gives a factor of 0.5, so a vertex at X
			// 200 gets Tu 200 * 0.5 / 100 = 1. The second factor applies only if the height,
			// scaled by the first factor, still exceeds the UV height.
			if (Bounds.Width > uvSpace.Width) {
				widthFactor = uvSpace.Width / Bounds.Width;
			}
			if (Bounds.Height * widthFactor > uvSpace.Height) {
				heightFactor = uvSpace.Height / (Bounds.Height * widthFactor);
			}
			for (int i = 0; i < _verticies.Length; i++) {
				_verticies[i].Tu = _verticies[i].X * widthFactor * heightFactor / uvSpace.Width;
				_verticies[i].Tv = _verticies[i].Y * widthFactor * heightFactor / uvSpace.Height;
			}
		}

		/// <summary>
		/// Fits the bounds into the element's UV rectangle. Which aspect ratio is larger decides
		/// whether the mapping spans the rectangle's full height or full width; the other axis is
		/// centered with equal margins.
		/// </summary>
		public void ProjectTexture(TextureElement element) {
			Box3F bounds = Bounds;
			RectangleF uvSpace = element.UVSpace;
			float uvAspect = uvSpace.Width / uvSpace.Height;
			float boundsAspect = bounds.Width / bounds.Height;
			// Example: bounds 50x100 (ratio 0.5) into a 1x0.5 UV rect (ratio 2). The used width is
			// 0.5 * 1 = 0.5 with a margin of 0.25, so Tu runs from 0.25 to 0.75 past the rect's X,
			// and Tv spans the full height.
			if (boundsAspect < uvAspect) {
				float usedWidth = boundsAspect * uvSpace.Width;
				float margin = (uvSpace.Width - usedWidth) / 2f;
				for (int i = 0; i < _verticies.Length; i++) {
					float u = margin + (_verticies[i].X - bounds.Left) / bounds.Width * usedWidth;
					float v = (_verticies[i].Y - bounds.Top) / bounds.Height * uvSpace.Height;
					_verticies[i].Tu = uvSpace.X + u;
					_verticies[i].Tv = uvSpace.Y + v;
				}
			} else {
				// Example: bounds 200x100 (ratio 2) into the same 1x0.5 rect. The used height is
				// 0.5 / 2 = 0.25 with a margin of 0.125, and Tu spans the full width.
				float usedHeight = uvSpace.Height / boundsAspect;
				float margin = (uvSpace.Height - usedHeight) / 2f;
				for (int j = 0; j < _verticies.Length; j++) {
					float u = (_verticies[j].X - bounds.Left) / bounds.Width * uvSpace.Width;
					float v = margin + (_verticies[j].Y - bounds.Top) / bounds.Height * usedHeight;
					_verticies[j].Tu = uvSpace.X + u;
					_verticies[j].Tv = uvSpace.Y + v;
				}
			}
		}

		/// <summary>
		/// Returns a new array and leaves the mesh unchanged. TransformCoordinate projects each
		/// position back to w = 1, texture coordinates are kept, and every vertex color is reset to
		/// opaque white.
		/// </summary>
		public CustomVertex.PositionColoredTextured[] TransformVerts(Matrix localToWorld) {
			CustomVertex.PositionColoredTextured[] transformed = new CustomVertex.PositionColoredTextured[_verticies.Length];
			Vector3 vector = default(Vector3);
			for (int i = 0; i < _verticies.Length; i++) {
				CustomVertex.PositionColoredTextured vert = _verticies[i];
				vector.X = vert.X;
				vector.Y = vert.Y;
				vector.Z = vert.Z;
				vector.TransformCoordinate(localToWorld);
				vert.X = vector.X;
				vert.Y = vector.Y;
				vert.Z = vector.Z;
				vert.Color = Color.White.ToArgb();
				transformed[i] = vert;
			}
			return transformed;
		}

		/// <summary>
		/// Expands the indexed triangles into a flat list of three vertices per triangle, which is
		/// the array handed to DrawTexturedTris.
		/// </summary>
		public CustomVertex.PositionColoredTextured[] SetupVerts(Matrix localToWorld) {
			CustomVertex.PositionColoredTextured[] transformed = TransformVerts(localToWorld);
			CustomVertex.PositionColoredTextured[] triangleVerts = new CustomVertex.PositionColoredTextured[checked(_polys.Length * 3)];
			// A mesh with one or two vertices ignores its triangles and yields a single triangle
			// padded with the first vertex. For example, two vertices give v0, v1, v0.
			if (transformed.Length > 0 && transformed.Length < 3) {
				triangleVerts = new CustomVertex.PositionColoredTextured[3];
				for (int i = 0; i < transformed.Length; i++) {
					triangleVerts[i] = transformed[i];
				}
				for (int i = transformed.Length; i < 3; i++) {
					triangleVerts[i] = transformed[0];
				}
			} else {
				for (int j = 0; j < _polys.Length; j++) {
					Polygon polygon = _polys[j];
					triangleVerts[j * 3] = transformed[polygon.V1];
					triangleVerts[j * 3 + 1] = transformed[polygon.V2];
					triangleVerts[j * 3 + 2] = transformed[polygon.V3];
				}
			}
			return triangleVerts;
		}

		/// <summary>
		/// A null texture page passes a null texture to the renderer.
		/// </summary>
		public static void Draw(Renderer renderer, CustomVertex.PositionColoredTextured[] verts, TexturePage texture, Color color) {
			Microsoft.DirectX.Direct3D.Texture pageTexture = null;
			if (texture != null) {
				pageTexture = texture.Texture;
			}
			renderer.DrawTexturedTris(pageTexture, verts, color);
		}

		/// <summary>
		/// Transforms and expands the vertices again on every call, allocating new arrays each
		/// time.
		/// </summary>
		public void Draw(Renderer renderer, Matrix localToWorld, TexturePage texture, Color color) {
			CustomVertex.PositionColoredTextured[] verts = SetupVerts(localToWorld);
			Draw(renderer, verts, texture, color);
		}

		/// <summary>
		/// Example: vertex X values -1 and 3 give a minimum of -1 and a width of 4. The Box3F
		/// arguments are the minimum corner followed by the sizes. An empty mesh gives Box3F.Empty.
		/// </summary>
		private Box3F GetBoundingBox() {
			if (_verticies.Length == 0) {
				return Box3F.Empty;
			}
			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float minZ = float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;
			float maxZ = float.MinValue;
			foreach (CustomVertex.PositionColoredTextured vert in _verticies) {
				minX = Math.Min(vert.X, minX);
				minY = Math.Min(vert.Y, minY);
				minZ = Math.Min(vert.Z, minZ);
				maxX = Math.Max(vert.X, maxX);
				maxY = Math.Max(vert.Y, maxY);
				maxZ = Math.Max(vert.Z, maxZ);
			}
			return new Box3F(minX, minY, minZ, maxX - minX, maxY - minY, maxZ - minZ);
		}

		/// <summary>
		/// Performs the same scan over vertices transformed by the matrix. The result is not
		/// cached.
		/// </summary>
		public Box3F GetBoundingBox(Matrix mat) {
			if (_verticies.Length == 0) {
				return Box3F.Empty;
			}
			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float minZ = float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;
			float maxZ = float.MinValue;
			foreach (CustomVertex.PositionColoredTextured vert in TransformVerts(mat)) {
				minX = Math.Min(vert.X, minX);
				minY = Math.Min(vert.Y, minY);
				minZ = Math.Min(vert.Z, minZ);
				maxX = Math.Max(vert.X, maxX);
				maxY = Math.Max(vert.Y, maxY);
				maxZ = Math.Max(vert.Z, maxZ);
			}
			return new Box3F(minX, minY, minZ, maxX - minX, maxY - minY, maxZ - minZ);
		}

		/// <summary>
		/// Compares only the transformed X and Y with the point, so the matrix must map into the
		/// same pixel space as screenPoint. The test stops at the first hit, and a mesh with no
		/// triangles returns false.
		/// </summary>
		public bool HitTest(Point screenPoint, Matrix localToWorld) {
			CustomVertex.PositionColoredTextured[] verts = TransformVerts(localToWorld);
			foreach (Polygon polygon in _polys) {
				if (polygon.PointInPoly(verts, screenPoint)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Appends the other mesh's vertices and triangles. The other mesh is left unchanged.
		/// </summary>
		public void Combine(Mesh mesh) {
			CustomVertex.PositionColoredTextured[] verts = new CustomVertex.PositionColoredTextured[checked(_verticies.Length + mesh._verticies.Length)];
			Polygon[] polys = new Polygon[checked(_polys.Length + mesh._polys.Length)];
			Array.Copy(_verticies, 0, verts, 0, _verticies.Length);
			Array.Copy(mesh._verticies, 0, verts, _verticies.Length, mesh._verticies.Length);
			Array.Copy(_polys, 0, polys, 0, _polys.Length);
			Array.Copy(mesh._polys, 0, polys, _polys.Length, mesh._polys.Length);
			for (int i = 0; i < mesh._polys.Length; i++) {
				// Shifts the appended indices past this mesh's vertices. For example, with 4
				// existing vertices an appended (0,1,2) becomes (4,5,6).
				polys[i + _polys.Length].V1 += _verticies.Length;
				polys[i + _polys.Length].V2 += _verticies.Length;
				polys[i + _polys.Length].V3 += _verticies.Length;
			}
			_verticies = verts;
			_polys = polys;
			// Cleared because the vertex set changed, so Bounds recomputes on its next access.
			_objectBounds = null;
		}

		/// <summary>
		/// Copies both arrays, so edits to the clone's vertices or triangles do not reach this
		/// mesh. The clone's bounds cache starts empty.
		/// </summary>
		public object Clone() {
			CustomVertex.PositionColoredTextured[] verts = (CustomVertex.PositionColoredTextured[])_verticies.Clone();
			Polygon[] polys = (Polygon[])_polys.Clone();
			return new Mesh(verts, polys);
		}
	}
}
