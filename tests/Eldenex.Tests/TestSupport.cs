using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows.Forms;
using Eldenex.Drawing;
using Xunit;

// Windows Forms under Mono wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Eldenex.Tests
{
	/// <summary>
	/// A shown form holding a panel, and a Renderer made on that panel as the program makes it.
	/// </summary>
	static class TestSupport
	{
		public static Renderer NewRenderer(out Form form)
		{
			form = new Form();
			form.ClientSize = new Size(640, 480);
			Panel panel = new Panel();
			panel.Size = form.ClientSize;
			form.Controls.Add(panel);
			form.Show();
			Renderer renderer = new Renderer(panel);
			renderer.RestoreTarget();
			return renderer;
		}

		/// <summary>A zip resource pack in a new temporary file, holding the given entries.</summary>
		public static string Pack(Dictionary<string, byte[]> entries)
		{
			string path = Path.GetTempFileName();
			using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
				foreach (var entry in entries)
					using (Stream s = zip.CreateEntry(entry.Key).Open())
						s.Write(entry.Value, 0, entry.Value.Length);
			return path;
		}

		/// <summary>A PCM WAV file of the given frames, each sample byte set to its index.</summary>
		public static byte[] Wav(int channels, int samplesPerSecond, int bytesPerSample, int frames)
		{
			int blockAlign = channels * bytesPerSample, dataLength = frames * blockAlign;
			var stream = new MemoryStream();
			var w = new BinaryWriter(stream);
			w.Write(0x46464952u); w.Write(36 + dataLength); w.Write(0x45564157u);
			w.Write(0x20746D66u); w.Write(16); w.Write((ushort)1); w.Write((ushort)channels);
			w.Write(samplesPerSecond); w.Write(samplesPerSecond * blockAlign);
			w.Write((ushort)blockAlign); w.Write((ushort)(bytesPerSample * 8));
			w.Write(0x61746164u); w.Write(dataLength);
			for (int i = 0; i < dataLength; i++)
				w.Write((byte)i);
			return stream.ToArray();
		}

		/// <summary>The stand-in device behind a renderer, to read back what it was given.</summary>
		public static Microsoft.DirectX.Direct3D.Device DeviceOf(Renderer renderer)
		{
			return (Microsoft.DirectX.Direct3D.Device)typeof(Renderer)
				.GetField("_device", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);
		}
	}
}
