/*
 * Checks the ResourceManager's loaders against packs assembled in memory: sprites through a
 * texture manifest, flip books, sounds and sound banks, the word-help database with its amplitude
 * channels, models and animations, and text banks. The tests also check which loads hand back a
 * cached object and which a copy, and how PushState, PopState and FlushCache bound the cache.
 * NewGame wires up each Game, End shuts it down, and Bin, Png, Manifest and Pairs write the pack
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Eldenex.Drawing;
using Eldenex.Drawing.Animation;
using Eldenex.IO;
using Eldenex.Media;
using Xunit;

namespace Eldenex.Tests
{
	public class ResourceTests
	{
		/// <summary>A Game as GameControl.Initialize builds it, over a pack of the given entries.</summary>
		internal static Game NewGame(out Form form, Dictionary<string, byte[]> entries)
		{
			Game game = new Game();
			game.Renderer = TestSupport.NewRenderer(out form);
			game.ResourceManager = new ResourceManager(game);
			// The sound system is bound to the form's first child control.
			game.SoundSystem = new DXSoundSystem(form.Controls[0], TimeSpan.FromSeconds(0.1), new WaveFormat(1, 16000, 2));
			game.ResourceManager.OpenResourceFile(TestSupport.Pack(entries));
			return game;
		}

		internal static void End(Game game, Form form)
		{
			game.ShutDown();
			form.Close();
		}

		internal static byte[] Bin(Action<BinaryWriter> write)
		{
			MemoryStream m = new MemoryStream();
			write(new BinaryWriter(m));
			return m.ToArray();
		}

		internal static byte[] Png()
		{
			using (Bitmap b = new Bitmap(32, 32))
			{
				MemoryStream m = new MemoryStream();
				b.Save(m, ImageFormat.Png);
				return m.ToArray();
			}
		}

		/// <summary>A manifest of the pages, then images given as path, page, width: each at (0,0), 8 high.</summary>
		internal static byte[] Manifest(string[] pages, params object[] images)
		{
			return Bin(w =>
			{
				w.Write(pages.Length);
				foreach (string p in pages)
					w.Write(p);
				// The image count is images.Length / 3; each image is its path and nine ints, the
				// page index first.
				w.Write(images.Length / 3);
				for (int i = 0; i < images.Length; i += 3)
				{
					w.Write((string)images[i]);
					int width = (int)images[i + 2];
					foreach (int v in new[] { (int)images[i + 1], 0, 0, width, 8, width, 8, 0, 0 })
						w.Write(v);
				}
			});
		}

		/// <summary>A pack of string pairs as the banks and the word database read them.</summary>
		internal static byte[] Pairs(params string[] s)
		{
			return Bin(w =>
			{
				// The pair count comes first, then every string in order, each key before its
				// value.
				w.Write(s.Length / 2);
				foreach (string v in s)
					w.Write(v);
			});
		}

		[Fact]
		public void SpritesResolveThroughTheManifestAndShareTheirPage()
		{
			Form form;
			Game game = NewGame(out form, new Dictionary<string, byte[]>
			{
				{ "Pages/Page0.png", Png() }, { "pages/page1.png", Png() },
				{ "Data/Manifest.bin", Manifest(new[] { "pages\\page0.png", "Pages/PAGE1.png" },
					"img/a", 0, 8, "img/B", 0, 6, "img/c", 1, 4) },
			});
			ResourceManager rm = game.ResourceManager;
			// The pack matches names whatever their case and slash direction.
			rm.LoadTextureManifest("data\\manifest.BIN");
			// Lookups ignore case too, so IMG/b finds img/B.
			Sprite a = rm.LoadSprite("img/a"), b = rm.LoadSprite("IMG/b"), c = rm.LoadSprite("img/c");
			// Sprites are cached, so the same name gives the same object, and images on one page
			// share one TexturePage.
			Assert.Same(a, rm.LoadSprite("img/a"));
			Assert.Same(a.TexturePage, b.TexturePage);
			Assert.NotSame(a.TexturePage, c.TexturePage);
			Assert.Equal(new Size(6, 8), b.ImageSize);
			// Image c is on page 1, whose PNG is 32 wide.
			Assert.Equal(32, c.TexturePage.Size.Width);
			var missing = Assert.Throws<FileNotFoundException>(() => rm.LoadSprite("img/d"));
			Assert.Equal("img/d", missing.FileName);
			Assert.Throws<FileNotFoundException>(() => rm.LoadTextureManifest("nothing.bin"));
			End(game, form);
		}

		[Fact]
		public void FlipBookTakesTheMatchingImagesInSortedOrder()
		{
			Form form;
			Game game = NewGame(out form, new Dictionary<string, byte[]>
			{
				{ "page.png", Png() },
				{ "m", Manifest(new[] { "page.png" }, "Walk03", 0, 3, "walk01", 0, 1, "sidewalk", 0, 9, "walk02", 0, 2, "run01", 0, 5) },
			});
			ResourceManager rm = game.ResourceManager;
			rm.LoadTextureManifest("m");
			// Matching is by substring with case ignored, so sidewalk is listed, and names come
			// back in lower case, walk03 for Walk03.
			string[] files = rm.GetImageFileList("WALK");
			Array.Sort(files);
			Assert.Equal(new[] { "sidewalk", "walk01", "walk02", "walk03" }, files);
			// walk0 leaves out sidewalk; the three frames, in sorted name order, share the 3
			// seconds, so each lasts one second and is told apart by its width.
			FlipBook book = rm.LoadFlipBook("walk0", TimeSpan.FromSeconds(3));
			Assert.Equal(1, book.GetSprite(TimeSpan.FromSeconds(0.5)).ImageSize.Width);
			Assert.Equal(2, book.GetSprite(TimeSpan.FromSeconds(1.5)).ImageSize.Width);
			Assert.Equal(3, book.GetSprite(TimeSpan.FromSeconds(2.5)).ImageSize.Width);
			// No image matches jump, so no flip book can be built.
			Assert.Throws<ApplicationException>(() => rm.LoadFlipBook("jump", TimeSpan.FromSeconds(1)));
			End(game, form);
		}

		[Fact]
		public void SoundsAreClonedAfterTheFirstLoadAndBadDataGivesANullSound()
		{
			byte[] adpcm = TestSupport.Wav(1, 8000, 1, 800);
			// Byte 20 of the WAV header is the format tag; 2 marks the data as ADPCM, which the
			// sound system refuses here.
			adpcm[20] = 2;
			Form form;
			Game game = NewGame(out form, new Dictionary<string, byte[]>
			{
				{ "snd/a.wav", TestSupport.Wav(1, 8000, 1, 4000) }, { "snd/bad.wav", adpcm },
				{ "bank", Pairs("hit", "snd/a.wav", "oops", "snd/bad.wav") },
			});
			ResourceManager rm = game.ResourceManager;
			Sound first = rm.LoadSound("snd/a.wav");
			Assert.IsType<DXSoundSystem.DXSound>(first);
			Assert.Equal(0.5, first.TotalTime.TotalSeconds, 3);
			// Later loads are copies of the cached first one: they carry its settings.
			first.Loop = true;
			Sound second = rm.LoadSound("snd/a.wav");
			Assert.NotSame(first, second);
			Assert.True(second.Loop);
			Assert.NotSame(second, rm.LoadSound("snd/a.wav"));
			// Data the sound system refuses is read again from the start for its length.
			Sound bad = rm.LoadSound("snd/bad.wav");
			Assert.IsType<NullSound>(bad);
			Assert.Equal(0.1, bad.TotalTime.TotalSeconds, 3);

			Sound fallback = new NullSound();
			// The bank is cached: a second load returns it even with a null fallback, and the
			// first fallback stays in use.
			SoundBank bank = rm.LoadSoundBank("bank", fallback);
			Assert.Same(bank, rm.LoadSoundBank("bank", null));
			Assert.True(bank.GetSound("hit").Loop);
			Assert.NotSame(first, bank.GetSound("hit"));
			// An entry whose sound was refused holds a NullSound, and a name not in the bank gets
			// the fallback.
			Assert.IsType<NullSound>(bank.GetSound("oops"));
			Assert.Same(fallback, bank.GetSound("none"));
			End(game, form);
		}

		[Fact]
		public void WordHelpLoadsAndCachesEachWordsSoundAndAmplitudes()
		{
			Form form;
			Game game = NewGame(out form, new Dictionary<string, byte[]>
			{
				{ "words/db", Pairs("cat", "words/cat.wav", "dog", "words/dog.wav") },
				{ "words/cat.wav", TestSupport.Wav(1, 8000, 1, 800) },
				{ "words/cat.amp", Bin(w => { w.Write(3); w.Write(0.1f); w.Write(0.5f); w.Write(0.9f); }) },
			});
			ResourceManager rm = game.ResourceManager;
			var db = rm.LoadWordHelpDB("words/db");
			Assert.Same(db, rm.LoadWordHelpDB("words/db"));
			// Word lookups ignore case, and each word's sound is loaded once and then reused.
			Sound cat = db.GetWord("Cat");
			Assert.Equal(0.1, cat.TotalTime.TotalSeconds, 3);
			Assert.Same(cat, db.GetWord("cat"));
			FloatChannel amp = db.GetFloatChannel("CAT");
			Assert.Same(amp, db.GetFloatChannel("cat"));
			// The channel comes from the word's sound path with .amp in place of .wav, through the
			// same cache that LoadAmpChannel uses.
			Assert.Same(amp, rm.LoadAmpChannel("words/cat.amp"));
			Assert.Equal(3, amp.Keys.Count);
			// Keys sit one frame apart at 30 a second, so key 2 is at 2 / 30 s.
			Assert.Equal(2 / 30f, amp.Keys[2].Time, 5);
			Assert.Equal(0.9f, amp.Keys[2].Value);
			// A word missing from the database gives null, not an exception.
			Assert.Null(db.GetWord("bird"));
			Assert.Null(db.GetFloatChannel("bird"));
			End(game, form);
		}

		[Fact]
		public void ModelsLoadAfterTheirHeaderAndAnimationsAreClonedAfterTheFirst()
		{
			Form form;
			Game game = NewGame(out form, new Dictionary<string, byte[]>
			{
				{ "model", Bin(w =>
				{
					// A header, then one root joint with no parent, no sprite, no vertices and no
					// triangles, followed by position x 5, scale 1 and the rotation.
					w.Write("m"); w.Write(1); w.Write(1); w.Write("root"); w.Write(""); w.Write("");
					w.Write(0); w.Write(0);
					foreach (float f in new[] { 5f, 0, 0, 1, 1, 1, 0, 0, 0, 1 })
						w.Write(f);
				}) },
				{ "anim", Bin(w => { w.Write("a"); w.Write(1); w.Write(0); w.Write(0); w.Write(0); w.Write(1); w.Write("0010"); }) },
			});
			ResourceManager rm = game.ResourceManager;
			var model = rm.LoadModel("model");
			// The position's x appears as M41, the translation row of LocalToParent.
			Assert.Equal(5, model.GetBone("root").LocalToParent.M41);
			// Each of these model loads gives a new object.
			Assert.NotSame(model, rm.LoadModel("model"));
			ModelAnimation first = rm.LoadAnimation("anim");
			ModelAnimation second = rm.LoadAnimation("anim");
			Assert.NotSame(first, second);
			Assert.NotSame(second, rm.LoadAnimation("anim"));
			End(game, form);
		}

		[Fact]
		public void StatesScopeTheCacheAndFlushEmptiesIt()
		{
			Form form;
			Game game = NewGame(out form, new Dictionary<string, byte[]>
			{
				{ "text/en", Pairs("hello", "Hello", "bye", "Goodbye", "hello", "Hi") },
				{ "text/fr", Pairs("hello", "Bonjour") },
			});
			ResourceManager rm = game.ResourceManager;
			var en = rm.LoadTextBank("text/en");
			// hello appears twice in the bank, and the later value, Hi, wins.
			Assert.Equal("Hi", en.GetText("hello"));
			Assert.Equal("Goodbye", en.GetText("bye"));
			Assert.Throws<KeyNotFoundException>(() => en.GetText("none"));

			// Objects loaded after PushState stay cached until the matching PopState, and an inner
			// push and pop leave them alone.
			rm.PushState();
			var fr = rm.LoadTextBank("text/fr");
			Assert.Equal("Bonjour", fr.GetText("hello"));
			Assert.Same(fr, rm.LoadTextBank("text/fr"));
			rm.PushState();
			rm.PopState();
			Assert.Same(fr, rm.LoadTextBank("text/fr"));
			rm.PopState();
			// Popping the outer state dropped fr, but en, loaded before the push, is still cached.
			Assert.NotSame(fr, rm.LoadTextBank("text/fr"));
			Assert.Same(en, rm.LoadTextBank("text/en"));

			// FlushCache drops everything, en included.
			rm.FlushCache();
			Assert.NotSame(en, rm.LoadTextBank("text/en"));
			End(game, form);
		}
	}
}
