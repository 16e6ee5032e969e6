/*
 * Checks two scene-graph controls against the renderer and scene support from SceneGraphTest. A
 * DialogOutline takes its nine pieces from a texture manifest loaded into a resource pack. The
 * test checks how those pieces are laid out for a size and how the outline grows during a
 * transition. A SpriteEntityButton is checked for which visual is shown, where it hits and when it
 * clicks as mouse events and Enabled change.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Eldenex.Drawing;
using Eldenex.Drawing.Controls;
using Eldenex.Drawing.SceneManagement;
using Eldenex.IO;
using Xunit;

namespace Eldenex.Tests
{
	public class ControlTests : SceneGraphTest
	{
		/// <summary>
		/// Returns left, top, width and height, in the order the expected arrays use.
		/// </summary>
		static float[] Box(Entity e)
		{
			Box3F b = e.ScreenBoundingBox;
			return new[] { b.Left, b.Top, b.Width, b.Height };
		}

		[Fact]
		public void DialogOutlineLaysOutNinePiecesAndGrowsOverASecond()
		{
			var png = new MemoryStream();
			new Bitmap(16, 16).Save(png, ImageFormat.Png);
			G.Renderer = R;
			G.ResourceManager = new ResourceManager(G);
			G.ResourceManager.OpenResourceFile(TestSupport.Pack(new Dictionary<string, byte[]> { { "page.png", png.ToArray() } }));
			var manifest = new MemoryStream();
			var w = new BinaryWriter(manifest);
			w.Write(1);
			w.Write("page.png");
			w.Write(9);
			// Lists nine textures, all on the single page and all named under the "d/" prefix the
			// dialog is built with, each with the same nine integers. The layout below expects
			// 16-pixel corners from them.
			foreach (string n in "top_left top_middle top_right middle_left middle middle_right bottom_left bottom_middle bottom_right".Split(' '))
			{
				w.Write("d/" + n + ".png");
				foreach (int v in new[] { 0, 0, 0, 16, 16, 16, 16, 0, 0 })
					w.Write(v);
			}
			manifest.Position = 0;
			G.ResourceManager.LoadTextureManifest(manifest);

			var d = new DialogOutline(G, "d/") { Size = new Size(100, 60) };
			// At 100 by 60, the corners are 16 by 16 at x 0 and 84 (100 - 16) and at y 0 and 44
			// (60 - 16). The edges stretch between them to 68 wide (100 - 32) or 28 high (60 -
			// 32). Child 4, the middle piece, is left out of the comparison.
			float[] expected = { 0, 0, 16, 16, 16, 0, 68, 16, 84, 0, 16, 16, 0, 16, 16, 28,
				84, 16, 16, 28, 0, 44, 16, 16, 16, 44, 68, 16, 84, 44, 16, 16 };
			Assert.Equal(expected, d.Children.Where((c, i) => i != 4).SelectMany(Box));
			Assert.Equal(new float[] { 0, 0, 100, 60 }, Box(d));

			// After 0.5 s the size is halfway from 100x60 to 200x100, (150, 80). A further 0.6 s
			// ends at the target rather than past it, and the bottom-right corner moves to (184,
			// 84).
			d.StartTransition(new Size(200, 100));
			Run(d, 0.5);
			Assert.Equal(new Size(150, 80), d.Size);
			Run(d, 0.25, 0.25, 0.1);
			Assert.Equal(new Size(200, 100), d.Size);
			Assert.Equal(new float[] { 0, 0, 200, 100 }, Box(d));
			Assert.Equal(new float[] { 184, 84, 16, 16 }, Box(d.Children[8]));
		}

		[Fact]
		public void SpriteButtonShowsItsStateHitsByShapeAndClicks()
		{
			// Up is opaque only on the left half, down only on the right half and hover
			// everywhere, so hit tests follow the shown sprite's shape.
			SpriteEntity up = new SpriteEntity(MakeSprite(20, 10, (x, y) => x < 10)),
				down = new SpriteEntity(MakeSprite(20, 10, (x, y) => x >= 10)),
				hover = new SpriteEntity(MakeSprite(20, 10, (x, y) => true));
			var button = new SpriteEntityButton(G, up, down, hover);
			int clicks = 0;
			button.Click += (s, a) => clicks++;
			var scene = new Scene();
			scene.Children.Add(button);
			// Draws before looking, and expects exactly one of the three visuals to be visible.
			SpriteEntity shown()
			{
				scene.Draw(R);
				return new[] { up, down, hover }.Single(v => v.Visible);
			}
			Point left = new Point(5, 5), right = new Point(15, 5);
			Assert.Same(up, shown());
			Assert.True(button.HitTest(left, false, false, false));
			Assert.False(button.HitTest(right, false, false, false));
			scene.MouseMove(left, MouseButtons.None);
			Assert.Same(hover, shown());
			scene.MouseDown(left, MouseButtons.Left);
			Assert.Same(down, shown());
			// While pressed, down is shown and only its right half hits. Releasing at the right
			// point counts one click and shows hover again.
			Assert.False(button.HitTest(left, false, false, false));
			Assert.True(button.HitTest(right, false, false, false));
			scene.MouseUp(right, MouseButtons.Left);
			Assert.Equal(1, clicks);
			Assert.Same(hover, shown());

			// Disabled without a disabled visual: the unpressed one fades and clicks are lost.
			button.Enabled = false;
			Assert.Same(up, shown());
			Assert.Equal(64, up.EntityColor.Value.A);
			Assert.False(button.HitTest(left, false, false, false));
			scene.MouseDown(left, MouseButtons.Left);
			scene.MouseUp(left, MouseButtons.Left);
			Assert.Equal(1, clicks);
			button.Enabled = true;
			Assert.Equal(255, up.EntityColor.Value.A);

			var off = new SpriteEntity(up.Sprite);
			// With a fourth, disabled visual given, it is the only child visible while the button
			// is disabled.
			button = new SpriteEntityButton(G, new SpriteEntity(), new SpriteEntity(), new SpriteEntity(), off) { Enabled = false };
			button.Draw(R);
			Assert.Equal(new Entity[] { off }, button.Children.Where(c => c.Visible));
		}
	}
}
