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
				CustomVertex.PositionColoredTextured positionColoredTextured = verts[V1];
				CustomVertex.PositionColoredTextured positionColoredTextured2 = verts[V2];
				CustomVertex.PositionColoredTextured positionColoredTextured3 = verts[V3];
				Vector2 point2 = new Vector2((float)point.X, (float)point.Y);
				P1 = new Vector2(positionColoredTextured.X, positionColoredTextured.Y);
				P2 = new Vector2(positionColoredTextured2.X, positionColoredTextured2.Y);
				P3 = new Vector2(positionColoredTextured3.X, positionColoredTextured3.Y);
				return DrawingTools.PointInTriangle(P1, P2, P3, point2);
			}

			public bool PointInPoly(CustomVertex.PositionColoredTextured[] verts, Point point) {
				CustomVertex.PositionColoredTextured positionColoredTextured = verts[V1];
				CustomVertex.PositionColoredTextured positionColoredTextured2 = verts[V2];
				CustomVertex.PositionColoredTextured positionColoredTextured3 = verts[V3];
				Vector2 point2 = new Vector2((float)point.X, (float)point.Y);
				Vector2 p = new Vector2(positionColoredTextured.X, positionColoredTextured.Y);
				Vector2 p2 = new Vector2(positionColoredTextured2.X, positionColoredTextured2.Y);
				Vector2 p3 = new Vector2(positionColoredTextured3.X, positionColoredTextured3.Y);
				return DrawingTools.PointInTriangle(p, p2, p3, point2);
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
			int num = reader.ReadInt32();
			_verticies = new CustomVertex.PositionColoredTextured[num];
			for (int i = 0; i < num; i = checked(i + 1)) {
				CustomVertex.PositionColoredTextured positionColoredTextured = _verticies[i] = DXIO.ReadVertex(reader);
			}
			int num2 = reader.ReadInt32();
			_polys = new Polygon[num2];
			for (int j = 0; j < num2; j = checked(j + 1)) {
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
			int num = _verticies.Length - 1;
			for (int i = 0; i <= num; i = checked(i + 1)) {
				float num2 = (_verticies[i].Tu - oldElement.UVSpace.Left) / oldElement.UVSpace.Width;
				_verticies[i].Tu = num2 * newElement.UVSpace.Width + newElement.UVSpace.Left;
				float num3 = (_verticies[i].Tv - oldElement.UVSpace.Top) / oldElement.UVSpace.Height;
				_verticies[i].Tv = num3 * newElement.UVSpace.Height + newElement.UVSpace.Top;
			}
		}

		/// <summary>
		/// Sets UV from the raw vertex X and Y, not from offsets relative to Bounds. The values are
		/// scaled so the bounds fit the rectangle's size, and the rectangle's origin is not added.
		/// </summary>
		public void ProjectTexture(RectangleF uvSpace) {
			Box3F box3F = Bounds;
			float num = 1f;
			float num2 = 1f;
			// Example: bounds width 200 into UV width 100 gives a factor of 0.5, so a vertex at X
			// 200 gets Tu 200 * 0.5 / 100 = 1. The second factor applies only if the height,
			// scaled by the first factor, still exceeds the UV height.
			if (Bounds.Width > uvSpace.Width) {
				num = uvSpace.Width / Bounds.Width;
			}
			if (Bounds.Height * num > uvSpace.Height) {
				num2 = uvSpace.Height / (Bounds.Height * num);
			}
			int num3 = _verticies.Length - 1;
			for (int i = 0; i <= num3; i = checked(i + 1)) {
				float num4 = _verticies[i].X * num * num2 / uvSpace.Width;
				float num5 = _verticies[i].Y * num * num2 / uvSpace.Height;
				_verticies[i].Tu = num4;
				_verticies[i].Tv = num5;
			}
		}

		/// <summary>
		/// Fits the bounds into the element's UV rectangle. Which aspect ratio is larger decides
		/// whether the mapping spans the rectangle's full height or full width; the other axis is
		/// centered with equal margins.
		/// </summary>
		public void ProjectTexture(TextureElement element) {
			Box3F bounds = Bounds;
			RectangleF uVSpace = element.UVSpace;
			float num = uVSpace.Width / uVSpace.Height;
			float num2 = bounds.Width / bounds.Height;
			// Example: bounds 50x100 (ratio 0.5) into a 1x0.5 UV rect (ratio 2). The used width is
			// 0.5 * 1 = 0.5 with a margin of 0.25, so Tu runs from 0.25 to 0.75 past the rect's X,
			// and Tv spans the full height.
			if (num2 < num) {
				float num3 = num2 * uVSpace.Width;
				float num4 = (uVSpace.Width - num3) / 2f;
				int num5 = _verticies.Length - 1;
				for (int i = 0; i <= num5; i = checked(i + 1)) {
					float num6 = num4 + (_verticies[i].X - bounds.Left) / bounds.Width * num3;
					float num7 = (_verticies[i].Y - bounds.Top) / bounds.Height * uVSpace.Height;
					_verticies[i].Tu = uVSpace.X + num6;
					_verticies[i].Tv = uVSpace.Y + num7;
				}
			} else {
				// Example: bounds 200x100 (ratio 2) into the same 1x0.5 rect. The used height is
				// 0.5 / 2 = 0.25 with a margin of 0.125, and Tu spans the full width.
				float num8 = uVSpace.Height / num2;
				float num9 = (uVSpace.Height - num8) / 2f;
				int num10 = _verticies.Length - 1;
				for (int j = 0; j <= num10; j = checked(j + 1)) {
					float num11 = (_verticies[j].X - bounds.Left) / bounds.Width * uVSpace.Width;
					float num12 = num9 + (_verticies[j].Y - bounds.Top) / bounds.Height * num8;
					_verticies[j].Tu = uVSpace.X + num11;
					_verticies[j].Tv = uVSpace.Y + num12;
				}
			}
		}

		/// <summary>
		/// Returns a new array and leaves the mesh unchanged. TransformCoordinate projects each
		/// position back to w = 1, texture coordinates are kept, and every vertex color is reset to
		/// opaque white.
		/// </summary>
		public CustomVertex.PositionColoredTextured[] TransformVerts(Matrix localToWorld) {
			CustomVertex.PositionColoredTextured[] array = new CustomVertex.PositionColoredTextured[_verticies.Length];
			Vector3 vector = default(Vector3);
			int num = _verticies.Length - 1;
			for (int i = 0; i <= num; i = checked(i + 1)) {
				CustomVertex.PositionColoredTextured positionColoredTextured = _verticies[i];
				CustomVertex.PositionColoredTextured positionColoredTextured2 = positionColoredTextured;
				vector.X = positionColoredTextured.X;
				vector.Y = positionColoredTextured.Y;
				vector.Z = positionColoredTextured.Z;
				vector.TransformCoordinate(localToWorld);
				positionColoredTextured2.X = vector.X;
				positionColoredTextured2.Y = vector.Y;
				positionColoredTextured2.Z = vector.Z;
				positionColoredTextured2.Color = Color.FromArgb(255, 255, 255, 255).ToArgb();
				array[i] = positionColoredTextured2;
			}
			return array;
		}

		/// <summary>
		/// Expands the indexed triangles into a flat list of three vertices per triangle, which is
		/// the array handed to DrawTexturedTris.
		/// </summary>
		public CustomVertex.PositionColoredTextured[] SetupVerts(Matrix localToWorld) {
			CustomVertex.PositionColoredTextured[] array = TransformVerts(localToWorld);
			CustomVertex.PositionColoredTextured[] array2 = new CustomVertex.PositionColoredTextured[checked(_polys.Length * 3)];
			// A mesh with one or two vertices ignores its triangles and yields a single triangle
			// padded with the first vertex. For example, two vertices give v0, v1, v0.
			if (array.Length > 0 && array.Length < 3) {
				array2 = new CustomVertex.PositionColoredTextured[3];
				int num = array.Length - 1;
				for (int i = 0; i <= num; i = checked(i + 1)) {
					array2[i] = array[i];
				}
				int num2 = array.Length;
				for (int num3 = 3 - 1; num2 <= num3; num2 = checked(num2 + 1)) {
					array2[num2] = array[0];
				}
			} else {
				int num4 = _polys.Length - 1;
				for (int j = 0; j <= num4; j = checked(j + 1)) {
					Polygon polygon = _polys[j];
					array2[checked(j * 3)] = array[polygon.V1];
					array2[checked(j * 3 + 1)] = array[polygon.V2];
					array2[checked(j * 3 + 2)] = array[polygon.V3];
				}
			}
			return array2;
		}

		/// <summary>
		/// A null texture page passes a null texture to the renderer.
		/// </summary>
		public static void Draw(Renderer renderer, CustomVertex.PositionColoredTextured[] verts, TexturePage texture, Color color) {
			Microsoft.DirectX.Direct3D.Texture texture2 = null;
			if (texture != null) {
				texture2 = texture.Texture;
			}
			renderer.DrawTexturedTris(texture2, verts, color);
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
			float num = float.MaxValue;
			float num2 = float.MaxValue;
			float num3 = float.MaxValue;
			float num4 = float.MinValue;
			float num5 = float.MinValue;
			float num6 = float.MinValue;
			CustomVertex.PositionColoredTextured[] verticies = _verticies;
			foreach (CustomVertex.PositionColoredTextured positionColoredTextured in verticies) {
				num = Math.Min(positionColoredTextured.X, num);
				num2 = Math.Min(positionColoredTextured.Y, num2);
				num3 = Math.Min(positionColoredTextured.Z, num3);
				num4 = Math.Max(positionColoredTextured.X, num4);
				num5 = Math.Max(positionColoredTextured.Y, num5);
				num6 = Math.Max(positionColoredTextured.Z, num6);
			}
			return new Box3F(num, num2, num3, num4 - num, num5 - num2, num6 - num3);
		}

		/// <summary>
		/// Performs the same scan over vertices transformed by the matrix. The result is not
		/// cached.
		/// </summary>
		public Box3F GetBoundingBox(Matrix mat) {
			if (_verticies.Length == 0) {
				return Box3F.Empty;
			}
			float num = float.MaxValue;
			float num2 = float.MaxValue;
			float num3 = float.MaxValue;
			float num4 = float.MinValue;
			float num5 = float.MinValue;
			float num6 = float.MinValue;
			CustomVertex.PositionColoredTextured[] array = TransformVerts(mat);
			foreach (CustomVertex.PositionColoredTextured positionColoredTextured in array) {
				num = Math.Min(positionColoredTextured.X, num);
				num2 = Math.Min(positionColoredTextured.Y, num2);
				num3 = Math.Min(positionColoredTextured.Z, num3);
				num4 = Math.Max(positionColoredTextured.X, num4);
				num5 = Math.Max(positionColoredTextured.Y, num5);
				num6 = Math.Max(positionColoredTextured.Z, num6);
			}
			return new Box3F(num, num2, num3, num4 - num, num5 - num2, num6 - num3);
		}

		/// <summary>
		/// Compares only the transformed X and Y with the point, so the matrix must map into the
		/// same pixel space as screenPoint. The test stops at the first hit, and a mesh with no
		/// triangles returns false.
		/// </summary>
		public bool HitTest(Point screenPoint, Matrix localToWorld) {
			CustomVertex.PositionColoredTextured[] verts = TransformVerts(localToWorld);
			Polygon[] polys = _polys;
			foreach (Polygon polygon in polys) {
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
			CustomVertex.PositionColoredTextured[] array = new CustomVertex.PositionColoredTextured[checked(_verticies.Length + mesh._verticies.Length)];
			Polygon[] array2 = new Polygon[checked(_polys.Length + mesh._polys.Length)];
			Array.Copy(_verticies, 0, array, 0, _verticies.Length);
			Array.Copy(mesh._verticies, 0, array, _verticies.Length, mesh._verticies.Length);
			Array.Copy(_polys, 0, array2, 0, _polys.Length);
			Array.Copy(mesh._polys, 0, array2, _polys.Length, mesh._polys.Length);
			int num = mesh._polys.Length - 1;
			for (int i = 0; i <= num; i = checked(i + 1)) {
				// Shifts the appended indices past this mesh's vertices. For example, with 4
				// existing vertices an appended (0,1,2) becomes (4,5,6).
				array2[checked(i + _polys.Length)].V1 += _verticies.Length;
				array2[checked(i + _polys.Length)].V2 += _verticies.Length;
				array2[checked(i + _polys.Length)].V3 += _verticies.Length;
			}
			_verticies = array;
			_polys = array2;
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
