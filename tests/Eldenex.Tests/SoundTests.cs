/*
 * Exercises the DirectSound playback and capture system: WAV loading, timing, looping, seeking,
 * levels, cloning, NullSound fallbacks, microphone capture and sound banks. The tests share one
 * static DXSoundSystem, so a test that changes its levels restores them. Buffer and Field use
 * reflection to reach the buffer behind a Sound and its raw bytes. TestSupport.Wav takes channels,
 * sample rate, bytes per sample and frame count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Eldenex.IO;
using Eldenex.Media;
using Microsoft.DirectX.DirectSound;
using Xunit;
using WaveFormat = Eldenex.Media.WaveFormat;

namespace Eldenex.Tests
{
	public class SoundTests
	{
		// One playback system for the tests that need no microphone (mono 16-bit 8000 Hz capture).
		static readonly DXSoundSystem Sys = new DXSoundSystem(new Panel(), TimeSpan.FromSeconds(0.05), new WaveFormat(1, 8000, 2));

		static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static SecondaryBuffer Buffer(Sound s)
		{
			return (SecondaryBuffer)typeof(DXSoundSystem.DXSound).GetField("_buffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s);
		}

		/// <summary>0.2 s of mono 16-bit sound at 8000 Hz.</summary>
		static Sound Load()
		{
			return Sys.LoadSound(new MemoryStream(TestSupport.Wav(1, 8000, 2, 1600)));
		}

		/// <summary>
		/// Builds a Game that plays through the shared system and reads resources from a pack of
		/// the given entries.
		/// </summary>
		static Game NewGame(Dictionary<string, byte[]> entries)
		{
			Game game = new Game();
			game.SoundSystem = Sys;
			game.ResourceManager = new ResourceManager(game);
			game.ResourceManager.OpenResourceFile(TestSupport.Pack(entries));
			return game;
		}

		[Fact]
		public void LoadSoundReadsPcmAndRefusesOtherStreams()
		{
			// Stereo 16-bit: 800 frames at 8000 Hz last 0.1 s.
			Sound stereo = Sys.LoadSound(new MemoryStream(TestSupport.Wav(2, 8000, 2, 800)));
			Assert.IsType<DXSoundSystem.DXSound>(stereo);
			Assert.Equal(0.1, stereo.TotalTime.TotalSeconds, 6);
			// 800 frames × 2 channels × 2 bytes = 3200 bytes of buffer.
			Assert.Equal(3200, Buffer(stereo).Caps.BufferBytes);

			// Changing one header byte, or the first byte, makes LoadSound refuse the stream with
			// FileLoadException.
			byte[] adpcm = TestSupport.Wav(1, 8000, 2, 1600);
			adpcm[20] = 2;
			Assert.Throws<FileLoadException>(() => Sys.LoadSound(new MemoryStream(adpcm)));
			byte[] notRiff = TestSupport.Wav(1, 8000, 2, 10);
			notRiff[0] = (byte)'X';
			Assert.Throws<FileLoadException>(() => Sys.LoadSound(new MemoryStream(notRiff)));
			// An eight-byte stream that ends inside the header fails with some exception, not
			// necessarily FileLoadException.
			Assert.ThrowsAny<Exception>(() => Sys.LoadSound(new MemoryStream(new byte[] { 0x52, 0x49, 0x46, 0x46, 100, 0, 0, 0 })));

			// The ResourceManager falls back to a NullSound whose length comes from the header.
			byte[] cut = new byte[30];
			Array.Copy(adpcm, cut, cut.Length);
			ResourceManager rm = NewGame(new Dictionary<string, byte[]> { { "Sounds/Bad.wav", adpcm }, { "cut.wav", cut } }).ResourceManager;
			// The lookup finds "Sounds/Bad.wav" despite the different case and the backslash.
			Sound fallback = rm.LoadSound("sounds\\bad.wav");
			Assert.IsType<NullSound>(fallback);
			// The refused stream still yields 0.2 s (1600 frames at 8000 Hz) from its header.
			Assert.Equal(0.2, fallback.TotalTime.TotalSeconds, 6);
			// A header cut short gives the length found so far.
			Assert.Equal(TimeSpan.Zero, Assert.IsType<NullSound>(rm.LoadSound("cut.wav")).TotalTime);
		}

		[Fact]
		public void DXSoundPlaysStopsLoopsAndSeeks()
		{
			Sound s = Load();
			Assert.False(s.Playing);
			s.CurrentTime = TimeSpan.FromSeconds(0.05);
			Assert.Equal(0.05, s.CurrentTime.TotalSeconds, 3);

			s.Playing = true;
			Assert.True(s.Playing);
			Thread.Sleep(40);
			s.Playing = false;
			double stopped = s.CurrentTime.TotalSeconds;
			// The sound started at 0.05 s and stopped after about 40 ms, so its position has moved
			// on but not past the end. The bounds are loose because sleeps are imprecise.
			Assert.InRange(stopped, 0.08, 0.2);
			Thread.Sleep(30);
			Assert.Equal(stopped, s.CurrentTime.TotalSeconds, 6);

			// Played on from 0.15 s it ends within 0.05 s and goes back to the start.
			s.CurrentTime = TimeSpan.FromSeconds(0.15);
			s.Playing = true;
			Thread.Sleep(100);
			Assert.False(s.Playing);
			Assert.Equal(0, s.CurrentTime.TotalSeconds);

			s.Loop = true;
			s.CurrentTime = TimeSpan.FromSeconds(0.15);
			s.Playing = true;
			Thread.Sleep(100);
			Assert.True(s.Playing);
			s.Playing = false;
			Assert.False(s.Playing);
		}

		[Fact]
		public void VolumeAndMuteCombineSystemAndSoundLevels()
		{
			Sound s = Load();
			SecondaryBuffer b = Buffer(s);
			try
			{
				Sys.Volume = 0.5f;
				s.Volume = 0.5f;
				// Levels multiply, and the asserted values fit a linear map of the product onto
				// DirectSound's -10000 (silent) to 0 range: 0.5 × 0.5 = 0.25 gives -7500.
				Assert.Equal(-7500, b.Volume);
				s.Mute = true;
				Assert.Equal(-10000, b.Volume);
				s.Mute = false;
				Assert.Equal(-7500, b.Volume);

				// The system's levels are taken up when the sound starts.
				Sys.Volume = 1;
				s.Playing = true;
				// With the system level back at 1 the product is 0.5, giving -5000.
				Assert.Equal(-5000, b.Volume);
				s.Playing = false;
				Sys.Mute = true;
				s.Playing = true;
				Assert.Equal(-10000, b.Volume);
				s.Playing = false;
			}
			finally
			{
				// Sys is shared by every test in the class, so its levels are reset even when an
				// assert fails.
				Sys.Volume = 1;
				Sys.Mute = false;
			}
		}

		[Fact]
		public void CloneAndPlayInstancePlayOnTheirOwn()
		{
			Sound s = Load();
			s.Volume = 0.5f;
			s.Loop = true;
			Sound instance = s.PlayInstance();
			// PlayInstance copies loop and volume into a new sound that is already playing, and
			// leaves s stopped.
			Assert.NotSame(s, instance);
			Assert.True(instance.Playing);
			Assert.False(s.Playing);
			Assert.True(instance.Loop);
			Assert.Equal(s.TotalTime, instance.TotalTime);
			Assert.Equal(-5000, Buffer(instance).Volume);

			Sound clone = s.Clone();
			Assert.False(clone.Playing);
			s.Playing = true;
			instance.Playing = false;
			Assert.True(s.Playing);
			Assert.False(instance.Playing);
			s.Playing = false;
			// A sound without a buffer clones to a silent one.
			Assert.IsType<NullSound>(new DXSoundSystem.DXSound().Clone());
		}

		[Fact]
		public void NullSoundKeepsTimeWithoutSound()
		{
			Sound given = new NullSound(TimeSpan.FromSeconds(0.05));
			// 400 frames of stereo 8-bit at 8000 Hz give 0.05 s, and a 16-byte stream without a
			// usable header gives zero.
			Sound header = new NullSound(new MemoryStream(TestSupport.Wav(2, 8000, 1, 400)));
			Assert.Equal(0.05, header.TotalTime.TotalSeconds, 6);
			Assert.Equal(TimeSpan.Zero, new NullSound(new MemoryStream(new byte[16])).TotalTime);

			given.Playing = true;
			header.Loop = true;
			header.Playing = true;
			Assert.True(given.Playing);
			Thread.Sleep(80);
			// After 80 ms the 0.05 s sound has ended on its own. The looping one keeps playing
			// with its position wrapped inside its length.
			Assert.False(given.Playing);
			Assert.True(header.Playing);
			Assert.InRange(header.CurrentTime.TotalSeconds, 0, 0.05);
			Sound instance = given.PlayInstance();
			Assert.True(instance.Playing);
			Assert.False(given.Playing);
		}

		[Fact]
		public void CaptureStreamsTheMicrophoneUntilShutdown()
		{
			// Mono 16-bit 8000 Hz: segments of 0.05 s are 800 bytes, 16000 bytes a second.
			string mic = Path.GetTempFileName();
			File.WriteAllBytes(mic, TestSupport.Wav(1, 8000, 2, 8000));
			Environment.SetEnvironmentVariable("ELDENEX_MICROPHONE", mic);
			DXSoundSystem system;
			try
			{
				// The variable is cleared and the file deleted right after construction. The
				// capture checks below therefore depend on what the constructor picked up.
				system = new DXSoundSystem(new Panel(), TimeSpan.FromSeconds(0.05), new WaveFormat(1, 8000, 2));
			}
			finally
			{
				Environment.SetEnvironmentVariable("ELDENEX_MICROPHONE", null);
				File.Delete(mic);
			}
			SoundCapture first = system.CreateCapture();
			Thread.Sleep(120);
			SoundCapture second = system.CreateCapture();
			Thread.Sleep(250);
			system.Shutdown();
			long length = first.Stream.Length;
			Thread.Sleep(100);
			Assert.Equal(length, first.Stream.Length);

			byte[] a = first.Stream.ToArray(), b = second.Stream.ToArray();
			// About 370 ms of capture covers at least two 800-byte segments. The later capture
			// holds at least one segment but fewer bytes than the first.
			Assert.True(a.Length >= 1600);
			Assert.True(b.Length >= 800 && b.Length < a.Length);
			// Each capture holds the microphone's bytes in order (byte i of the file's data is i).
			for (int i = 0; i < a.Length; i++)
				Assert.Equal((byte)(a[0] + i), a[i]);
			// The second capture's first byte matches the first capture at the same distance from
			// its end, so both stopped at the same point.
			Assert.Equal(a[a.Length - b.Length], b[0]);

			// At 16000 bytes a second, 0.025 s starts at byte 400 and 0.05 s is 800 bytes. The
			// part therefore spans bytes 400 to 1199 of the capture.
			Sound part = first.GetSound(TimeSpan.FromSeconds(0.025), TimeSpan.FromSeconds(0.05));
			Assert.Equal(0.05, part.TotalTime.TotalSeconds, 6);
			byte[] data = (byte[])Field(Buffer(part), "_data");
			Assert.Equal(a[400], data[0]);
			Assert.Equal(a[1199], data[799]);
			Assert.Equal(0, first.Stream.Position);

			MemoryStream saved = new MemoryStream();
			first.Save(saved);
			saved.Position = 0;
			Sound back = system.LoadSound(saved);
			Assert.Equal(TimeSpan.FromSeconds(a.Length / 16000.0), back.TotalTime);
			Assert.Equal(a, (byte[])Field(Buffer(back), "_data"));
		}

		[Fact]
		public void SoundBankLoadsNamedSoundsWithADefault()
		{
			MemoryStream bank = new MemoryStream();
			BinaryWriter w = new BinaryWriter(bank);
			// Bank layout: an int count, then a name and a resource path per entry, as
			// BinaryWriter writes them.
			w.Write(2);
			w.Write("door"); w.Write("sounds/door.wav");
			w.Write("bell"); w.Write("sounds/bell.wav");
			Game game = NewGame(new Dictionary<string, byte[]>
			{
				{ "banks/effects", bank.ToArray() },
				{ "sounds/door.wav", TestSupport.Wav(1, 8000, 2, 800) },
				{ "sounds/bell.wav", TestSupport.Wav(1, 8000, 2, 2400) },
			});
			Sound missing = new NullSound();
			SoundBank sounds = game.ResourceManager.LoadSoundBank("banks/effects", missing);
			Assert.Equal(0.1, sounds.GetSound("door").TotalTime.TotalSeconds, 6);
			// 800 and 2400 frames at 8000 Hz last 0.1 s and 0.3 s.
			Assert.Equal(0.3, sounds.GetSound("bell").TotalTime.TotalSeconds, 6);
			Assert.IsType<DXSoundSystem.DXSound>(sounds.GetSound("bell"));
			// An unknown name returns the very default instance passed to LoadSoundBank.
			Assert.Same(missing, sounds.GetSound("gong"));
		}
	}
}
