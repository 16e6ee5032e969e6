/*
 * Checks how Sprite turns its frame, visible region and page position into quad vertices, texture
 * coordinates and alpha hit tests, and how FlipBook picks frames over time. DrawOne wraps one draw
 * in a scene and reads back the first recorded draw call's vertices, or null when nothing was
 * drawn. AssertCorner scales texture coordinates by the 256x128 page so they compare in page
 * pixels.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Eldenex.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Eldenex.Tests
{
	public class SpriteTests
	{
		/// <summary>The six vertices one draw queued, read back from the device after EndScene.</summary>
		static CustomVertex.PositionColoredTextured[] DrawOne(Renderer renderer, Action draw)
		{
			renderer.BeginScene();
			draw();
			renderer.EndScene(true);
			var calls = TestSupport.DeviceOf(renderer).DrawCalls;
			return calls.Count == 0 ? null : RendererTests.Verts(calls[0]);
		}

		static void AssertCorner(CustomVertex.PositionColoredTextured v, float x, float y, float u, float tv)
		{
			Assert.Equal(new[] { x, y, u, tv }, new[] { v.X, v.Y, v.Tu * 256, v.Tv * 128 });
		}

		[Fact]
		public void DrawClipsAndMirrorsItsVisibleRegionIntoTheQueue()
		{
			Form form;
			Renderer renderer = TestSupport.NewRenderer(out form);
			// A 64x64 frame whose visible 40x50 region at (10,5) sits at (100,20) on a 256x128 page.
			Sprite sprite = new Sprite(renderer.LoadTexturePage(new Bitmap(256, 128)), new Rectangle(10, 5, 40, 50),
				new Size(64, 64), new Point(100, 20), "s");
			Matrix at = Matrix.Translation(200, 100, 3);
			var v = DrawOne(renderer, () => sprite.Draw(renderer, at, Color.Green, false, false));
			// Quad corners (0,0) and (1,1) are vertices 0 and 4, half a pixel up and left.
			AssertCorner(v[0], 209.5f, 104.5f, 100, 20);
			AssertCorner(v[4], 249.5f, 154.5f, 140, 70);
			// Region (10,5) under a translation of (200,100) puts corner 0 at 209.5,104.5 over
			// page (100,20). Corner 4 adds the 40x50 size, and Z is the matrix's 3.
			Assert.Equal(3, v[0].Z);
			Assert.Equal(Color.Green.ToArgb(), v[0].Color);
			v = DrawOne(renderer, () => sprite.Draw(renderer, at, Color.Green, true, true));
			// Mirrored both ways, corner 0 lands at 200 + 64 - 10 - 0.5 = 253.5 and 100 + 64 - 5 -
			// 0.5 = 158.5, while the texture coordinates stay the same.
			AssertCorner(v[0], 253.5f, 158.5f, 100, 20);
			AssertCorner(v[4], 213.5f, 108.5f, 140, 70);
			// The source (0,0,30,20) cuts the region to (10,5)-(30,20), 20x15 pixels, ending at
			// page (120,35).
			v = DrawOne(renderer, () => sprite.Draw(renderer, at, Color.Green, false, false, new Rectangle(0, 0, 30, 20)));
			AssertCorner(v[0], 209.5f, 104.5f, 100, 20);
			AssertCorner(v[4], 229.5f, 119.5f, 120, 35);
			// A source one pixel before the region puts the region one pixel in.
			v = DrawOne(renderer, () => sprite.Draw(renderer, at, Color.Green, false, false, new Rectangle(9, 0, 30, 20)));
			AssertCorner(v[0], 200.5f, 104.5f, 100, 20);
			AssertCorner(v[4], 229.5f, 119.5f, 129, 35);
			// This source starts inside the region, so its corner goes to the draw origin,
			// 199.5,99.5. The texture starts 10 and 5 pixels in, at (110,25).
			v = DrawOne(renderer, () => sprite.Draw(renderer, at, Color.Green, false, false, new Rectangle(20, 10, 100, 100)));
			AssertCorner(v[0], 199.5f, 99.5f, 110, 25);
			AssertCorner(v[4], 229.5f, 144.5f, 140, 70);
			// A source entirely beside the region queues no draw call.
			Assert.Null(DrawOne(renderer, () => sprite.Draw(renderer, at, Color.Green, false, false, new Rectangle(51, 0, 9, 9))));
			form.Close();
		}

		[Fact]
		public void HitTestReadsTheAlphaOfPagesLoadedFromBitmapStreamAndFile()
		{
			Form form;
			Renderer renderer = TestSupport.NewRenderer(out form);
			Bitmap bitmap = new Bitmap(32, 16, PixelFormat.Format32bppArgb);
			bitmap.SetPixel(0, 0, Color.Red);
			bitmap.SetPixel(10, 6, Color.FromArgb(1, Color.Red));
			bitmap.SetPixel(12, 8, Color.Red);
			MemoryStream png = new MemoryStream();
			bitmap.Save(png, ImageFormat.Png);
			png.Position = 0;
			string file = Path.GetTempFileName();
			bitmap.Save(file, ImageFormat.Png);
			foreach (TexturePage page in new[] { renderer.LoadTexturePage(bitmap), renderer.LoadTexturePage(png), renderer.LoadTexturePage(file) })
			{
				// Frame 16x10, visible region (2,1) 10x6 stored at (8,4): page (10,6) is frame (4,3).
				Sprite sprite = new Sprite(page, new Rectangle(2, 1, 10, 6), new Size(16, 10), new Point(8, 4), "s");
				// Page (10,6) has alpha 1, which already counts as a hit.
				Assert.True(sprite.HitTest(new Point(4, 3)));
				Assert.True(sprite.HitTest(new Point(6, 5)));
				// Frame (5,4) is page (11,7), which is transparent.
				Assert.False(sprite.HitTest(new Point(5, 4)));
				Assert.True(sprite.HitTest(new Point(5, 4), true));
				Assert.False(sprite.HitTest(new Point(3, 3), true));
				Assert.False(sprite.HitTest(new Point(1, 1)));
				// Frame (-8,-4) would be page (0,0), which is opaque red, yet it lies outside the
				// frame and misses.
				Assert.False(sprite.HitTest(new Point(-8, -4)));
			}
			File.Delete(file);
			form.Close();
		}

		[Fact]
		public void UVSpaceIsTheStoredRegionOverThePageHalfATexelBack()
		{
			var page = new TexturePage(new Texture(null, 256, 128, 1, Usage.None, Format.A8R8G8B8, Pool.Managed), new Size(256, 128));
			var sprite = new Sprite(page, new Rectangle(5, 7, 32, 16), new Size(40, 40), new Point(64, 32), "s");
			// The region is stored at (64,32) and is 32x16 on a 256x128 page. That gives (64 -
			// 0.5)/256 and (32 - 0.5)/128 for the corner, and 32/256 = 16/128 = 0.125 for the
			// size.
			Assert.Equal(new RectangleF(63.5f / 256, 31.5f / 128, 0.125f, 0.125f), sprite.UVSpace);
		}

		[Fact]
		public void FlipBookPicksTheFrameByTimeAndReverses()
		{
			Sprite[] frames = new Sprite[4];
			for (int i = 0; i < frames.Length; i++)
				frames[i] = new Sprite(null, Rectangle.Empty, Size.Empty, Point.Empty, "f" + i);
			// Four frames over 2 s give 0.5 s each.
			FlipBook book = new FlipBook(frames, TimeSpan.FromSeconds(2));
			FlipBook back = FlipBook.Reverse(book);
			string picked = "";
			foreach (double t in new[] { 0, 0.49, 0.5, 1.2, 1.99, 2, 9 })
				picked += book.GetSprite(TimeSpan.FromSeconds(t)) + ":" + back.GetSprite(TimeSpan.FromSeconds(t)) + " ";
			// Times at or past the end, 2 s and 9 s, hold the last frame rather than wrapping. The
			// reversed book runs f3 down to f0.
			Assert.Equal("f0:f3 f0:f3 f1:f2 f2:f1 f3:f0 f3:f0 f3:f0 ", picked);
		}
	}
}
