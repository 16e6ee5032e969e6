/*
 * Exercises the bitmap screen font and the clickable scaffolded word built on it, against a game
 * made from a packed resource set. NewGame loads a texture manifest, a three-glyph font and a
 * one-word sound database. Each test then drives the scene with mouse events and Tick calls, and
 * reads results back through entity properties, the scaffold events and Quads. Quads looks into
 * the renderer's private draw list and empties it, so each read shows only the sprites queued
 * since the previous one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Eldenex.Drawing;
using Eldenex.Input.Speech;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;
using R = Eldenex.Tests.ResourceTests;

namespace Eldenex.Tests
{
	public class TextTests
	{
		/// <summary>A font of 'a' (ABC 1,8,1; kerned -2 before 'B'), 'B' (2,6,2) and space (0,4,0), 20 high,
		/// with glyphs as wide as their B; a word database of "cat", whose sound lasts 0.8 s.</summary>
		static Game NewGame(out Form form)
		{
			Game game = R.NewGame(out form, new Dictionary<string, byte[]>
			{
				{ "page.png", R.Png() },
				{ "m", R.Manifest(new[] { "page.png" }, "Fonts\\Title_a", 0, 8, "Fonts\\TitleB", 0, 6, "Fonts\\Title ", 0, 4) },
				{ "fonts/title.fnt", R.Bin(w =>
				{
					// The header gives three glyphs and a height of 20. Each glyph follows as its
					// character, its A, B and C widths, a kerning count, and then that many
					// character and amount pairs.
					w.Write(3); w.Write(20);
					// The -2 kerning pair is listed under 'a' only, so "aB" and "Ba" measure
					// differently.
					w.Write('a'); w.Write(1); w.Write(8); w.Write(1); w.Write(1); w.Write('B'); w.Write(-2);
					w.Write('B'); w.Write(2); w.Write(6); w.Write(2); w.Write(0);
					w.Write(' '); w.Write(0); w.Write(4); w.Write(0); w.Write(0);
				}) },
				{ "words/db", R.Pairs("cat", "words/cat.wav") },
				{ "words/cat.wav", TestSupport.Wav(1, 8000, 1, 6400) },
				{ "words/cat.amp", R.Bin(w => w.Write(0)) },
			});
			// The manifest names each glyph sprite, and it is loaded here before any test asks for
			// the font.
			game.ResourceManager.LoadTextureManifest("m");
			return game;
		}

		/// <summary>The sprites the renderer has queued: left x, top y, width and colour of each quad.</summary>
		static List<float[]> Quads(Renderer renderer)
		{
			// The list is read through the IList interface, since its element type is private to
			// the renderer.
			IList list = (IList)typeof(Renderer).GetField("_drawList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);
			var quads = new List<float[]>();
			// Only every second entry is read; each one carries the A and B vertices of one
			// sprite.
			for (int i = 0; i < list.Count; i += 2)
			{
				var a = (CustomVertex.PositionColoredTextured)list[i].GetType().GetField("A").GetValue(list[i]);
				var b = (CustomVertex.PositionColoredTextured)list[i].GetType().GetField("B").GetValue(list[i]);
				quads.Add(new[] { a.X, a.Y, b.X - a.X, a.Color });
			}
			list.Clear();
			return quads;
		}

		[Fact]
		public void ScreenFontMeasuresWithKerningAndDrawsEachGlyph()
		{
			Form form;
			Game game = NewGame(out form);
			// The path's case differs from the pack entry "fonts/title.fnt", yet the load still
			// resolves.
			ScreenFont font = game.ResourceManager.LoadFont("Fonts/Title.fnt");
			// A second load of the same path returns the cached instance.
			Assert.Same(font, game.ResourceManager.LoadFont("Fonts/Title.fnt"));
			Assert.Equal(new Size(18, 20), font.MeasureText("aB"));
			Assert.Equal(new Size(22, 20), font.MeasureText("Ba"));
			// An unknown character measures and draws as the space.
			Assert.Equal(new Size(15, 20), font.MeasureText("a?"));
			Assert.Equal(new Size(26, 30), font.MeasureText("aB", 1.5f));

			font.Draw(game.Renderer, "aB?", new Vector3(10, 20.6f, 0), Color.Blue);
			var q = Quads(game.Renderer);
			Assert.Equal(3, q.Count);
			Assert.Equal(new[] { 10.5f, 19.5f, 29.5f }, new[] { q[0][0], q[1][0], q[2][0] });
			Assert.Equal(new[] { 8f, 6f, 4f }, new[] { q[0][2], q[1][2], q[2][2] });
			Assert.Equal(20.5f, q[2][1]);
			Assert.Equal(Color.Blue.ToArgb(), (int)q[1][3]);
			// At scale 2 the first glyph's width doubles from 8 to 16.
			font.Draw(game.Renderer, "aB", new Vector3(10, 0, 0), Color.Blue, 2);
			q = Quads(game.Renderer);
			Assert.Equal(new[] { 11.5f, 29.5f }, new[] { q[0][0], q[1][0] });
			Assert.Equal(16, q[0][2]);
			R.End(game, form);
		}

		/// <summary>A word on the scene at (100, 50); it measures 4 spaces, 16 by 20.</summary>
		static ScaffoldedTextEntity Word(Game game, string text)
		{
			var word = new ScaffoldedTextEntity(game.ResourceManager.LoadFont("fonts/title.fnt"), text,
				game.ResourceManager.LoadWordHelpDB("words/db"));
			word.LocalLocation = new Vector3(100, 50, 0);
			game.Scene.Children.Add(word);
			return word;
		}

		static void Tick(Game game, double seconds)
		{
			game.Scene.Tick(game, TimeSpan.FromSeconds(seconds));
		}

		[Fact]
		public void AClickedWordPlaysItsSoundWhileItGrowsThenShrinks()
		{
			Form form;
			Game game = NewGame(out form);
			int started = 0, stopped = 0;
			// Every character of "Cat!" is missing from the font, so each one measures as a space:
			// 4 × 4 = 16 wide.
			var word = Word(game, "Cat!");
			Box3F box = word.ScreenBoundingBox;
			Assert.Equal(new[] { 100f, 50, word.Font.MeasureText("Cat!").Width }, new[] { box.Left, box.Top, box.Width });
			word.ScaffoldStarted += (s, e) => started++;
			word.ScaffoldStopped += (s, e) => stopped++;
			var cat = word.SoundPlaying;
			game.Scene.MouseDown(new Point(110, 55), MouseButtons.Left);
			game.Scene.MouseUp(new Point(110, 55), MouseButtons.Left);
			// No start after 0.3 s but one after 0.4 s puts the click's delay between those two
			// times.
			Tick(game, 0.3);
			Assert.Equal(0, started);
			Assert.Same(cat, word.SoundPlaying);
			Tick(game, 0.1);
			Assert.Equal(1, started);
			// Starting swaps in a new sound object, and the one read earlier is not playing.
			Assert.NotSame(cat, word.SoundPlaying);
			Assert.True(word.SoundPlaying.Playing);
			Assert.False(cat.Playing);

			// Frames as GameControl.DoFrame runs them, each ticked by the time since the last.
			var widths = new List<float>();
			// The sound is 6400 one-byte mono frames at 8000 Hz, so it lasts 0.8 s. The 3 s
			// deadline stops the loop if the stop event never fires.
			Stopwatch clock = Stopwatch.StartNew();
			DateTime end = DateTime.Now.AddSeconds(3);
			while (stopped == 0 && DateTime.Now < end)
			{
				Thread.Sleep(10);
				game.Scene.Tick(game, clock.Elapsed);
				clock.Restart();
				game.Scene.Draw(game.Renderer);
				float[] glyph = Quads(game.Renderer)[0];
				widths.Add(glyph[2]);
				// A glyph is drawn red while it is wider than its normal 4 pixels, and black
				// otherwise.
				Assert.Equal((glyph[2] > 4 ? Color.Red : Color.Black).ToArgb(), (int)glyph[3]);
			}
			Assert.Equal(1, stopped);
			Assert.Equal(1, started);
			float most = 0;
			widths.ForEach(w => most = Math.Max(most, w));
			// The peak must exceed 4 and stay below 4.81. The last width must return exactly to 4.
			Assert.True(most > 4 && most < 4.81f);
			Assert.Equal(4, widths[widths.Count - 1]);
			int peak = widths.IndexOf(most);
			Assert.True(widths[0] < most);
			// Widths never fall up to the peak and never rise after it.
			for (int i = 1; i < widths.Count; i++)
				Assert.True(i <= peak ? widths[i] >= widths[i - 1] : widths[i] <= widths[i - 1]);
			R.End(game, form);
		}

		[Fact]
		public void HoverColoursWordsWithASoundOrPlaysThemWhenAsked()
		{
			Form form;
			Game game = NewGame(out form);
			var cat = Word(game, "cat");
			var dog = Word(game, "dog");
			dog.LocalLocation = new Vector3(100, 100, 0);
			int dogStarts = 0, catStarts = 0;
			dog.ScaffoldStarted += (s, e) => dogStarts++;
			cat.ScaffoldStarted += (s, e) => catStarts++;
			Point onCat = new Point(105, 55), onDog = new Point(105, 105), away = new Point(5, 5);

			game.Scene.MouseMove(onCat, MouseButtons.None);
			// Hovering tints only a word that has a sound, and the tint clears when the pointer
			// moves on.
			Assert.Equal(Color.Goldenrod, cat.EntityColor);
			game.Scene.MouseMove(onDog, MouseButtons.None);
			Assert.Equal(Color.Black, cat.EntityColor);
			Assert.Equal(Color.Black, dog.EntityColor);
			// A word without a sound ignores clicks.
			game.Scene.MouseDown(onDog, MouseButtons.Left);
			Tick(game, 1);
			Assert.Equal(0, dogStarts);
			Assert.Null(dog.SoundPlaying);

			cat.PlayPhonemeOnMouseover = true;
			// With PlayPhonemeOnMouseover set, hovering schedules the sound instead of tinting the
			// word.
			game.Scene.MouseMove(onCat, MouseButtons.None);
			Assert.Equal(Color.Black, cat.EntityColor);
			Tick(game, 0.2);
			// Leaving within the delay cancels it.
			game.Scene.MouseMove(away, MouseButtons.None);
			Tick(game, 1);
			Assert.Equal(0, catStarts);
			game.Scene.MouseMove(onCat, MouseButtons.None);
			Tick(game, 0.4);
			Assert.Equal(1, catStarts);
			Assert.True(cat.SoundPlaying.Playing);
			// A word armed by a click that then becomes one without a sound waits, silent.
			var word = Word(game, "cat");
			word.LocalLocation = new Vector3(100, 150, 0);
			game.Scene.MouseDown(new Point(105, 155), MouseButtons.Left);
			// The click armed the word while it still had a sound; after the text change, no sound
			// is created.
			word.Text = "dog";
			Tick(game, 1);
			Assert.Null(word.SoundPlaying);
			R.End(game, form);
		}
	}
}
