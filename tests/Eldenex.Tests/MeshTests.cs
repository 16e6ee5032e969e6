/*
 * Checks Mesh on meshes it reads back from a stream that this class writes, covering the read
 * itself, bounds, hit tests, combining, expansion into a drawable vertex list, and texture
 * projection and switching. Every mesh comes from Load, so every vertex starts at z 1, colored
 * red, with UV (0.5, 0.25).
 */
using System.Drawing;
using System.IO;
using Eldenex.Drawing;
using Eldenex.Drawing.Drawing3D;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Eldenex.Tests
{
	public class MeshTests
	{
		/// <summary>A mesh read from the binary form the model files hold, then a marker.</summary>
		static Mesh Load(BinaryReader r, float[] xy, params int[] idx)
		{
			// Writing through r's own stream hands Mesh exactly these bytes, and the marker after
			// them lets a test check that Mesh read its own data and nothing more.
			var w = new BinaryWriter(r.BaseStream);
			w.Write(xy.Length / 2);
			for (int i = 0; i < xy.Length; i += 2)
			{
				w.Write(xy[i]); w.Write(xy[i + 1]); w.Write(1f);
				w.Write(Color.Red.ToArgb()); w.Write(0.5f); w.Write(0.25f);
			}
			w.Write(idx.Length / 3);
			foreach (int i in idx)
				w.Write(i);
			w.Write(1234);
			r.BaseStream.Position = 0;
			return new Mesh(r);
		}

		static Mesh Load(float[] xy, params int[] idx) { return Load(new BinaryReader(new MemoryStream()), xy, idx); }

		static Mesh Rect(float w, float h) { return Load(new float[] { 0, 0, w, 0, w, h, 0, h }, 0, 1, 2, 0, 2, 3); }

		static TextureElement Element(int x, int y, int size)
		{
			return new TextureElement(new TexturePage(new Texture(null, 128, 128, 1, Usage.None, Format.A8R8G8B8, Pool.Managed),
				new Size(128, 128)), new Rectangle(x, y, size, size));
		}

		[Fact]
		public void LoadsMeasuresHitsAndCombines()
		{
			var r = new BinaryReader(new MemoryStream());
			Mesh m = Load(r, new float[] { 0, 0, 200, 0, 200, 100, 0, 100 }, 0, 1, 2, 0, 2, 3);
			Assert.Equal(1234, r.ReadInt32());
			var v = m.Verticies[1];
			Assert.Equal(new[] { 200, 0, 1, 0.5f, 0.25f }, new[] { v.X, v.Y, v.Z, v.Tu, v.Tv });
			Assert.Equal(Color.Red.ToArgb(), v.Color);
			Assert.Equal("(0,2,3)", m.PolyGons[1].ToString());
			Assert.Equal(new[] { 0f, 0, 200, 100 }, new[] { m.Bounds.Left, m.Bounds.Top, m.Bounds.Width, m.Bounds.Height });
			// With DirectX row vectors the scaling applies first, so x 0 maps to 0 * 2 + 10 = 10
			// and the 200 wide span widens to 400.
			Box3F moved = m.GetBoundingBox(Matrix.Scaling(2, 1, 1) * Matrix.Translation(10, 0, 0));
			Assert.Equal(new[] { 10f, 400 }, new[] { moved.Left, moved.Width });

			Matrix shift = Matrix.Translation(100, 0, 0);
			Assert.True(m.HitTest(new Point(250, 60), shift));
			Assert.False(m.HitTest(new Point(50, 60), shift));
			Assert.False(new Mesh().HitTest(Point.Empty, Matrix.Identity));

			// Combine appends the triangle's three vertices after the four already there, so its
			// indices become (4,5,6) and the bounds widen to x 310.
			m.Combine(Load(new float[] { 300, 0, 310, 0, 300, 10 }, 0, 1, 2));
			Assert.Equal(7, m.Verticies.Length);
			Assert.Equal("(4,5,6)", m.PolyGons[2].ToString());
			Assert.Equal(310, m.Bounds.Width);
			Assert.True(m.HitTest(new Point(302, 2), Matrix.Identity));
		}

		[Fact]
		public void SetupVertsExpandsTheTriangles()
		{
			CustomVertex.PositionColoredTextured[] t = Rect(200, 100).SetupVerts(Matrix.Translation(5, 5, 0));
			Assert.Equal(6, t.Length);
			Assert.Equal(new[] { 5f, 205, 205, 5, 205, 5 }, new[] { t[0].X, t[1].X, t[2].X, t[3].X, t[4].X, t[5].X });
			Assert.Equal(new[] { 5f, 5, 105, 5, 105, 105 }, new[] { t[0].Y, t[1].Y, t[2].Y, t[3].Y, t[4].Y, t[5].Y });
			// The test expects -1, opaque white, not the red each vertex was loaded with.
			Assert.All(t, x => Assert.Equal(-1, x.Color));
			Assert.Equal(0.5f, t[2].Tu);
			t = Load(new float[] { 1, 2, 3, 4 }).SetupVerts(Matrix.Identity);
			Assert.Equal(new[] { 1f, 3, 1 }, new[] { t[0].X, t[1].X, t[2].X });
		}

		[Fact]
		public void TexturesProjectAndSwitch()
		{
			Mesh m = Rect(200, 100);
			// The mesh bounds are scaled evenly to fit in the rectangle from its corner: 200 by
			// 100 in 100 by 100 scales by 0.5 to 100 by 50, so (200, 100) maps to (1, 0.5); in 400
			// by 40 the scale is 0.4, so 80 wide gives Tu 80 / 400 = 0.2.
			m.ProjectTexture(new RectangleF(0, 0, 100, 100));
			Assert.Equal(new[] { 1, 0.5f }, new[] { m.Verticies[2].Tu, m.Verticies[2].Tv });
			m.ProjectTexture(new RectangleF(0, 0, 400, 40));
			Assert.Equal(new[] { 0.2f, 1 }, new[] { m.Verticies[2].Tu, m.Verticies[2].Tv });
			m.ProjectTexture(new RectangleF(0, 0, 100, 20));
			Assert.Equal(new[] { 0.4f, 1 }, new[] { m.Verticies[2].Tu, m.Verticies[2].Tv });

			TextureElement a = Element(0, 0, 64), b = Element(64, 64, 32);
			RectangleF uv = a.UVSpace;
			// Against an element the fitted mesh is centered: 200 by 100 fills the element's 0.5
			// UV width and 0.25 of its height, which leaves 0.125 above and below.
			m.ProjectTexture(a);
			Assert.Equal(new[] { uv.X, uv.Y + 0.125f }, new[] { m.Verticies[0].Tu, m.Verticies[0].Tv });
			Assert.Equal(new[] { uv.X + 0.5f, uv.Y + 0.375f }, new[] { m.Verticies[2].Tu, m.Verticies[2].Tv });
			Mesh tall = Rect(50, 100);
			tall.ProjectTexture(a);
			Assert.Equal(new[] { uv.X + 0.375f, uv.Y + 0.5f }, new[] { tall.Verticies[2].Tu, tall.Verticies[2].Tv });

			tall.SwitchTextures(a, b);
			RectangleF uvb = b.UVSpace;
			Assert.Equal(new RectangleF(63.5f / 128, 63.5f / 128, 0.25f, 0.25f), uvb);
			Assert.Equal(uvb.X + 0.75f * uvb.Width, tall.Verticies[2].Tu, 5);
			Assert.Equal(uvb.Y + uvb.Height, tall.Verticies[2].Tv, 5);
			Assert.Equal(uvb.Y, tall.Verticies[0].Tv, 5);
		}
	}
}
