/*
 * Drives a shown SketchControl with synthetic mouse input and checks the strokes it keeps and the
 * shapes it renders into GetImage. It also covers save, load, simplify and clear. Walk builds
 * dense point paths along straight lines, and Sketch.Mouse replays them as a press, moves and a
 * release. Shift sets the toolkit's own key state to simulate shift-clicks.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Eldenex.Drawing;
using Xunit;

namespace Eldenex.Tests
{
	public class SketchControlTests
	{
		class Sketch : SketchControl
		{
			/// <summary>Presses the button at the first point, drags through the rest and releases.</summary>
			public void Mouse(MouseButtons b, params int[] xy)
			{
				OnMouseDown(new MouseEventArgs(b, 1, xy[0], xy[1], 0));
				for (int i = 2; i < xy.Length; i += 2)
					OnMouseMove(new MouseEventArgs(b, 0, xy[i], xy[i + 1], 0));
				OnMouseUp(new MouseEventArgs(b, 1, xy[xy.Length - 2], xy[xy.Length - 1], 0));
				Application.DoEvents();
			}
		}

		/// <summary>The points every 10 pixels along the lines through the corners.</summary>
		static int[] Walk(params int[] c)
		{
			var r = new List<int> { c[0], c[1] };
			for (int i = 2; i < c.Length; i += 2)
				for (int x = r[r.Count - 2], y = r[r.Count - 1]; x != c[i] || y != c[i + 1]; )
				{
					// Each step moves each coordinate 10 toward the next corner, or leaves it once
					// it matches. Each corner must therefore differ from the previous one by
					// multiples of 10 on both axes, or the loop overshoots and never ends.
					// Example: Walk(50, 50, 150, 50) yields the 11 points x = 50, 60, ..., 150 at
					// y = 50.
					x += System.Math.Sign(c[i] - x) * 10;
					y += System.Math.Sign(c[i + 1] - y) * 10;
					r.Add(x);
					r.Add(y);
				}
			return r.ToArray();
		}

		/// <summary>
		/// An L-shaped outline through six corners, giving 1 + 20 + 5 + 15 + 15 + 5 = 61 points.
		/// The first test expects the stroke to keep all of them and the simplified stroke to have
		/// 6.
		/// </summary>
		static readonly int[] L = Walk(50, 50, 250, 50, 250, 100, 100, 100, 100, 250, 50, 250);

		static Sketch Shown(out Form form)
		{
			form = new Form { ClientSize = new Size(400, 300) };
			// The overlays are off so the sampled pixels show only strokes and shapes.
			var s = new Sketch { Dock = DockStyle.Fill, ShowPointInfo = false, ShowOrginalPoints = false,
				ShowSimplifiedPoints = false, ShowMeshWireFrame = false, ShowMeshVerticies = false };
			form.Controls.Add(s);
			form.Show();
			Application.DoEvents();
			return s;
		}

		/// <summary>Sets Mono's record of the shift key, which Control.ModifierKeys reads.</summary>
		static void Shift(bool down)
		{
			const BindingFlags any = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
			object kb = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", any).GetValue(null);
			((byte[])kb.GetType().GetField("key_state_table", any).GetValue(kb))[(int)Keys.ShiftKey] = (byte)(down ? 0x80 : 0);
		}

		static int Pixel(Bitmap b, int x, int y) { return b.GetPixel(x, y).ToArgb(); }

		/// <summary>Mesh red, allowing for smoothed seams between its triangles.</summary>
		static bool Red(Bitmap b, int x, int y)
		{
			Color c = b.GetPixel(x, y);
			return c.R == 255 && c.G < 64 && c.B < 64;
		}

		[Fact]
		public void DrawnStrokeShowsWithItsShapes()
		{
			Form form;
			Sketch s = Shown(out form);
			int added = 0, recognized = 0;
			s.StrokeAdded += delegate { added++; };
			s.RecoCompleted += delegate { recognized++; };
			s.Mouse(MouseButtons.Left, L);
			Assert.Equal(1, added);
			Assert.True(recognized > 0);
			Assert.Equal(L.Length / 2, s.Drawing.Strokes.Single().Points.Count);
			Assert.Equal(6, s.Drawing.GetSimplifedStrokes()[0].Points.Count);
			using (Bitmap hull = s.GetImage())
			{
				// The mesh shows red in both arms of the L, while (130,130) stays white. That
				// point lies inside the L's convex hull but outside the L.
				Assert.True(Red(hull, 75, 150) && Red(hull, 200, 75));
				Assert.Equal(Color.White.ToArgb(), Pixel(hull, 130, 130));
				s.ShowConvexHull = false;
				using (Bitmap plain = s.GetImage())
					Assert.Contains(Enumerable.Range(170, 10), x => Pixel(hull, x, 350 - x) != Pixel(plain, x, 350 - x));
			}
			// A right-button drag and a left click with no movement both leave the drawing at one
			// stroke and raise no StrokeAdded.
			s.Mouse(MouseButtons.Right, 300, 250, 350, 250);
			s.Mouse(MouseButtons.Left, 300, 250);
			Assert.Single(s.Drawing.Strokes);
			Assert.Equal(1, added);
			form.Close();
		}

		[Fact]
		public void ShiftClickRemovesTheNearestPoint()
		{
			Form form;
			Sketch s = Shown(out form);
			s.Mouse(MouseButtons.Left, Walk(50, 50, 150, 50));
			s.Mouse(MouseButtons.Left, Walk(50, 100, 150, 100));
			s.Mouse(MouseButtons.Left, 50, 200, 60, 200);
			Shift(true);
			try
			{
				// Only one point goes: (120,100), the point nearest the press, in the second
				// 11-point stroke. The drag passes near other points, yet that stroke keeps 10.
				s.Mouse(MouseButtons.Left, 118, 96, 130, 96, 140, 96);
				// a stroke cut to one point goes
				s.Mouse(MouseButtons.Left, 50, 200);
			}
			finally
			{
				Shift(false);
			}
			Assert.Equal(2, s.Drawing.Strokes.Count);
			Assert.Equal(11, s.Drawing.Strokes[0].Points.Count);
			Assert.Equal(10, s.Drawing.Strokes[1].Points.Count);
			Assert.DoesNotContain(new PointF(120, 100), s.Drawing.Strokes[1].Points);
			s.GetImage().Dispose();
			form.Close();
		}

		/// <summary>A type that is no part of a drawing, and notes when a file makes one.</summary>
		[System.Serializable]
		class Foreign
		{
			public static bool Made;
			[System.Runtime.Serialization.OnDeserialized]
			void Deserialized(System.Runtime.Serialization.StreamingContext c) { Made = true; }
		}

		[Fact]
		public void SavedDrawingLoadsBackAndClears()
		{
			Form form;
			Sketch s = Shown(out form);
			s.Mouse(MouseButtons.Left, L);
			string path = Path.GetTempFileName();
			s.Save(path);
			var loaded = new Sketch();
			int recognized = 0;
			loaded.RecoCompleted += delegate { recognized++; };
			loaded.LoadDrawing(path);
			Assert.Equal(s.Drawing.Strokes[0].Points, loaded.Drawing.Strokes.Single().Points);
			Assert.True(recognized > 0);
			using (Stream file = File.Create(path))
				new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(file, new Foreign());
			// The file now holds an unrelated type serialized with BinaryFormatter, and loading it
			// throws. Foreign.Made staying false shows that Foreign's deserialization callback
			// never ran.
			Assert.ThrowsAny<System.Exception>(() => loaded.LoadDrawing(path));
			Assert.False(Foreign.Made);
			File.Delete(path);
			s.Simplify();
			Assert.Equal(6, s.Drawing.Strokes.Single().Points.Count);
			s.Clear();
			Assert.Empty(s.Drawing.Strokes);
			using (Bitmap b = s.GetImage())
				Assert.False(Red(b, 75, 150));
			form.Close();
		}
	}
}
