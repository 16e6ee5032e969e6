/*
 * Drives the Direct3D Renderer against a Device whose recorded draw calls, render state and
 * presentation settings the tests read back. The tests cover how EndScene batches and orders
 * drawing, textured line geometry, off-screen targets, copying the back buffer into a sprite,
 * switching between windowed and full screen, recovering a lost device, and the hardware report.
 * Verts reads the vertices of a recorded call, AssertCalls checks the whole call list against a
 * compact word string, and Pixel and Project read a texture pixel and where the projection sends a
 * point.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Eldenex.Diagnostics;
using Eldenex.Drawing;
using Eldenex.Drawing.Drawing2D;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Eldenex.Tests
{
	public class RendererTests
	{
		/// <summary>The vertices the device was given for one call (the last batch's are still in its buffer).</summary>
		internal static CustomVertex.PositionColoredTextured[] Verts(DrawCall call)
		{
			// Locks the call's stream read-only and copies PrimitiveCount * 3 structs, three
			// vertices per primitive as in a triangle list, stepping by the struct's marshalled
			// size.
			IntPtr p = call.Stream.Lock(0, 0, LockFlags.ReadOnly).InternalDataPointer;
			var verts = new CustomVertex.PositionColoredTextured[call.PrimitiveCount * 3];
			for (int i = 0; i < verts.Length; i++)
				verts[i] = Marshal.PtrToStructure<CustomVertex.PositionColoredTextured>(p + i * Marshal.SizeOf(verts[i]));
			return verts;
		}

		/// <summary>One word a call: L or T, the primitive count, then the texture's letter (a solid batch: *).</summary>
		static void AssertCalls(Device device, string expected, params Texture[] named)
		{
			string[] words = expected.Split(' ');
			Assert.Equal(words.Length, device.DrawCalls.Count);
			for (int i = 0; i < words.Length; i++)
			{
				DrawCall c = device.DrawCalls[i];
				string word = (c.PrimitiveType == PrimitiveType.LineList ? "L" : "T") + c.PrimitiveCount;
				// A word ending in * is compared against a starred word, and any other word takes
				// a letter from the texture's index in named, so T4C means a four-triangle list
				// drawn with named[2].
				Assert.Equal(words[i], words[i].EndsWith("*") ? word + "*" : word + (char)('A' + Array.IndexOf(named, c.Texture)));
			}
		}

		static Sprite SpriteOn(TexturePage page)
		{
			return new Sprite(page, new Rectangle(0, 0, 16, 16), new Size(16, 16), Point.Empty, "s");
		}

		[Fact]
		public void EndSceneDrawsOpaqueByModeThenBlendedBackToFront()
		{
			Form form;
			Renderer renderer = TestSupport.NewRenderer(out form);
			Device device = TestSupport.DeviceOf(renderer);
			Sprite a = SpriteOn(renderer.LoadTexturePage(new Bitmap(16, 16)));
			Sprite b = SpriteOn(renderer.LoadTexturePage(new Bitmap(16, 16)));
			// Three separate pages give each sprite and the line texture its own letter: A, B and
			// C.
			LineStyle style = new LineStyle { LineTexture = SpriteOn(renderer.LoadTexturePage(new Bitmap(16, 16))) };
			Texture[] named = { a.TexturePage.Texture, b.TexturePage.Texture, style.LineTexture.TexturePage.Texture };
			foreach (bool blend in new[] { true, false })
			{
				renderer.AlphaBlendEnable = blend;
				Assert.True(renderer.BeginScene());
				a.Draw(renderer, Matrix.Translation(0, 0, 10), Color.White, false, false);
				b.Draw(renderer, Matrix.Translation(0, 0, 30), Color.White, false, false);
				a.Draw(renderer, Matrix.Translation(0, 0, 5), Color.White, false, false);
				// Three points make two segments of one quad each, which is four triangles on
				// texture C.
				renderer.DrawTexturedLine(style, new[] { new Vector3(0, 0, 15), new Vector3(50, 0, 15), new Vector3(50, 50, 15) },
					Color.White, new FastRand(1), 1);
				// The half-transparent rectangle counts as blended, so with blending on it is
				// drawn in depth order between b at 30 and the line at 15.
				renderer.FillRectangle(new Rectangle(0, 0, 10, 10), Color.FromArgb(128, Color.Red), 20);
				renderer.FillRectangle(new Rectangle(0, 0, 10, 10), Color.Red, 0);
				renderer.DrawLines(new[] { new LineF2D(new PointF(0, 0), new PointF(9, 9)) }, Color.Blue, 1);
				renderer.EndScene(true);
				Assert.Equal(blend, device.RenderState.AlphaBlendEnable);
				Assert.Equal(blend ? 0 : 254, device.RenderState.ReferenceAlpha);
				if (blend)
				{
					// The opaque line and rectangle first; then far to near, the two nearest sprites of A in one batch.
					AssertCalls(device, "L1* T2* T2B T2* T4C T4A", named);
					// Within the merged batch the sprite at depth 10 comes before the one at 5:
					// vertices 0 and 3 start its two triangles, and 6 and 9 start those of the
					// nearer sprite.
					var verts = Verts(device.DrawCalls[5]);
					Assert.Equal(new float[] { 10, 10, 5, 5 }, new[] { verts[0].Z, verts[3].Z, verts[6].Z, verts[9].Z });
				}
				else
					// All opaque: by mode from the last texture met in the frame down to the solid mode.
					AssertCalls(device, "T4C T2B T4A T2* L1* T2*", named);
			}
			// Lines are read from the point buffer, which holds positions and colors alone.
			renderer.BeginScene();
			renderer.DrawLines(new[] { new PointF(0, 0), new PointF(9, 9) }, Color.Blue, 1);
			renderer.EndScene(true);
			Assert.Equal(VertexFormats.Position | VertexFormats.Diffuse, device.VertexFormat);
			form.Close();
		}

		[Fact]
		public void TexturedLineLaysOneQuadPerSegmentAlongItsTexture()
		{
			Form form;
			Renderer renderer = TestSupport.NewRenderer(out form);
			Device device = TestSupport.DeviceOf(renderer);
			Sprite line = new Sprite(renderer.LoadTexturePage(new Bitmap(256, 64)), new Rectangle(0, 0, 256, 16),
				new Size(256, 16), new Point(0, 32), "line");
			LineStyle style = new LineStyle { LineTexture = line };
			renderer.BeginScene();
			// A single point lays no segment, so the one draw call holds only the second line's
			// quad.
			renderer.DrawTexturedLine(style, new[] { new Vector3(7, 7, 0) }, Color.Red, new FastRand(3), 1);
			renderer.DrawTexturedLine(style, new[] { new Vector3(0, 0, 2), new Vector3(100, 0, 2) }, Color.Red, new FastRand(3), 0.5f);
			renderer.EndScene(false);
			Assert.Single(device.DrawCalls);
			var v = Verts(device.DrawCalls[0]);
			// Weight 0.5 of a 16 high texture: 8 wide, each end pushed out by 8 / 8.
			Assert.Equal(new PointF(-1, 4), new PointF(v[0].X, v[0].Y));
			Assert.Equal(new PointF(-1, -4), new PointF(v[1].X, v[1].Y));
			Assert.Equal(new PointF(101, -4), new PointF(v[2].X, v[2].Y));
			// The quad is two triangles, six vertices; 0, 1, 2 and 4 are checked as its corners.
			Assert.Equal(new PointF(101, 4), new PointF(v[4].X, v[4].Y));
			RectangleF uv = line.UVSpace;
			Assert.Equal(uv.Bottom, v[0].Tv);
			Assert.Equal(uv.Top, v[1].Tv);
			// Along the line, Tu covers the segment's 100 pixels of the 256 wide texture, not the
			// 102 that the pushed-out ends span, and its start may fall anywhere that leaves that
			// much room before the sprite's right edge.
			Assert.Equal(100f / 256, v[2].Tu - v[0].Tu, 5);
			Assert.InRange(v[0].Tu, uv.Left, uv.Right - 100f / 256);
			Assert.Equal(Color.Red.ToArgb(), v[5].Color);
			form.Close();
		}

		static int Pixel(TexturePage page, int x, int y)
		{
			int pitch;
			// Locks only the one pixel and reads it as a 32-bit ARGB value, which compares
			// directly with Color.ToArgb.
			var r = new BinaryReader(page.Texture.LockRectangle(0, new Rectangle(x, y, 1, 1), LockFlags.ReadOnly, out pitch));
			return r.ReadInt32();
		}

		/// <summary>Where the device's projection puts a pixel: (1, -1) for the target's bottom right.</summary>
		static PointF Project(Device device, float x, float y)
		{
			Vector3 v = Vector3.TransformCoordinate(new Vector3(x, y, 0), device.GetTransform(TransformType.Projection));
			// Rounding to four places absorbs float error, so corner points compare exactly.
			return new PointF((float)Math.Round(v.X, 4), (float)Math.Round(v.Y, 4));
		}

		[Fact]
		public void OffscreenSurfaceTakesTheDrawingUntilRestoreTarget()
		{
			Form form;
			Renderer renderer = TestSupport.NewRenderer(out form);
			Device device = TestSupport.DeviceOf(renderer);
			TexturePage page = renderer.CreateOffsceenSurface(new Size(100, 50));
			Assert.Equal(new Size(100, 50), page.Size);
			// While the page is the target, the projection maps its 100 by 50 pixels to the clip
			// square, so its bottom right corner projects to (1, -1).
			renderer.SetTarget(page);
			renderer.BeginScene();
			renderer.Clear(Color.Red);
			Assert.Equal(new PointF(1, -1), Project(device, 100, 50));
			renderer.EndScene(false);
			// RestoreTarget brings back the 640 by 480 back buffer and its projection.
			renderer.RestoreTarget();
			renderer.BeginScene();
			renderer.Clear(Color.Blue);
			Assert.Equal(new PointF(1, -1), Project(device, 640, 480));
			renderer.EndScene(true);
			// The red clear reached the page's last pixel, and the blue one reached the screen.
			Assert.Equal(Color.Red.ToArgb(), Pixel(page, 99, 49));
			Assert.Equal(Color.Blue.ToArgb(), Pixel(renderer.GetScreenToSprite(new Size(8, 8)).TexturePage, 1, 1));
			// A windowed resize keeps the back buffer that the Renderer draws into.
			form.ClientSize = new Size(500, 400);
			renderer.RestoreTarget();
			renderer.Clear(Color.Lime);
			Assert.Equal(Color.Lime.ToArgb(), renderer.GetScreenShot().GetPixel(1, 1).ToArgb());
			form.Close();
		}

		[Fact]
		public void ScreenToSpriteCopiesTheBackBuffer()
		{
			Form form;
			Renderer renderer = TestSupport.NewRenderer(out form);
			renderer.Clear(Color.Red);
			// 64 by 48 is a tenth of 640 by 480, so the sprite's pixel (60, 45) comes from near
			// the back buffer's bottom right.
			Sprite shot = renderer.GetScreenToSprite(new Size(64, 48));
			Assert.Equal(new Size(64, 48), shot.ImageSize);
			Assert.Equal(Color.Red.ToArgb(), Pixel(shot.TexturePage, 5, 5));
			// The whole 640x480 back buffer, not a 1024x768 region past its edges.
			Assert.Equal(Color.Red.ToArgb(), Pixel(shot.TexturePage, 60, 45));
			// A clear screen gives a clear sprite, not the black one made when the copy fails.
			renderer.Clear(Color.Transparent);
			Assert.False(renderer.GetScreenToSprite(new Size(64, 48)).HitTest(new Point(5, 5)));
			form.Close();
		}

		[Fact]
		public void WindowedTogglesTheDeviceToFullScreenAndBack()
		{
			Form form;
			Renderer renderer = TestSupport.NewRenderer(out form);
			Device device = TestSupport.DeviceOf(renderer);
			int lost = 0;
			renderer.RegisteredDeviceLost = () => lost++;
			// Setting full screen twice resets the device once, so the lost handler runs twice in
			// all, once for each real change.
			renderer.Windowed = false;
			renderer.Windowed = false;
			PresentParameters p = device.PresentationParameters;
			Assert.False(p.Windowed);
			Assert.Equal(new Size(1024, 768), new Size(p.BackBufferWidth, p.BackBufferHeight));
			Assert.Equal(1024, device.Viewport.Width);
			Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
			// Resizing the form while in full screen leaves the 1024 wide back buffer alone.
			form.ClientSize = new Size(300, 200);
			Assert.Equal(1024, device.PresentationParameters.BackBufferWidth);
			renderer.Windowed = true;
			p = device.PresentationParameters;
			Assert.True(p.Windowed);
			Assert.Equal(new Size(640, 480), new Size(p.BackBufferWidth, p.BackBufferHeight));
			Assert.Equal(FormBorderStyle.Sizable, form.FormBorderStyle);
			Assert.Equal(2, lost);
			Assert.True(renderer.BeginScene());
			Assert.Equal(new PointF(1, -1), Project(device, 640, 480));
			renderer.EndScene(true);
			// A reset that fails on a lost device waits for CanRender to reset it to full screen.
			device.CooperativeLevel = ResultCode.DeviceLost;
			renderer.Windowed = false;
			Assert.False(renderer.BeginScene());
			// Once the device can be reset, BeginScene resets it with the full-screen settings
			// that were asked for.
			device.CooperativeLevel = ResultCode.DeviceNotReset;
			Assert.True(renderer.BeginScene());
			Assert.False(device.PresentationParameters.Windowed);
			form.Close();
		}

		[Fact]
		public void CanRenderWaitsForALostDeviceThenResetsIt()
		{
			Form form;
			Renderer renderer = TestSupport.NewRenderer(out form);
			Device device = TestSupport.DeviceOf(renderer);
			int lost = 0;
			renderer.RegisteredDeviceLost = () => lost++;
			// With the device marked lost, the test expects CanRender still to answer true, and
			// BeginScene to fail only after EndScene has presented.
			device.CooperativeLevel = ResultCode.DeviceLost;
			Assert.True(renderer.CanRender());
			renderer.BeginScene();
			renderer.EndScene(true);
			Assert.False(renderer.BeginScene());
			// DeviceNotReset lets CanRender reset the device, and the handler counts one loss.
			device.CooperativeLevel = ResultCode.DeviceNotReset;
			Assert.True(renderer.CanRender());
			Assert.True(renderer.BeginScene());
			renderer.FillRectangle(new Rectangle(10, 20, 30, 40), Color.Red, 5);
			renderer.EndScene(true);
			// The vertex stream used for drawing after the reset is live, not disposed.
			Assert.False(device.DrawCalls[0].Stream.Disposed);
			var v = Verts(device.DrawCalls[0]);
			// The 30 by 40 rectangle at (10, 20) has its far corner, vertex 4, at (40, 60), and
			// every corner at depth 5.
			Assert.Equal(new float[] { 10, 20, 5, 40, 60, 5 }, new[] { v[0].X, v[0].Y, v[0].Z, v[4].X, v[4].Y, v[4].Z });
			Assert.True(renderer.CanRender());
			Assert.Equal(1, lost);
			form.Close();
		}

		[Fact]
		public void ReportDescribesTheAdapterAndItsCaps()
		{
			string report = new DXVideoHardwareReporter().GetReport();
			// The report is tab-indented text; the test needs exactly one adapter and compares its
			// description with the one DirectX reports.
			Assert.StartsWith("Video Hardware Details:\n\tAdapter Count:\t1\n\tAdapter[0]:\n\t\tDescription:\t"
				+ Manager.Adapters[0].Information.Description + "\n", report);
			Assert.Contains("\t\tD24S8:\tTrue\n", report);
			Assert.Contains("\t\tPresentation Intervals:\n\t\t\tImmediate\n\t\t\tOne\n\n", report);
			Assert.Contains("\t\tTexture Caps:\n\t\t\tSupports Power 2:\tFalse\n\t\t\tSupports Square Only:\tFalse\n", report);
			Assert.DoesNotContain("Exception", report);
		}
	}
}
