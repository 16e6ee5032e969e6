/*
 * Recording from a SoundSystem's microphone: Stream holds all the PCM (in the system's
 * CaptureFormat) captured since the capture was made, growing as the system appends chunks.
 */
using System;
using System.IO;

namespace Eldenex.Media
{
	public abstract class SoundCapture
	{
		private SoundSystem _soundSystem;
		private MemoryStream _stream = new MemoryStream();

		public SoundCapture(SoundSystem system)
		{
			_soundSystem = system;
			system.AddCapture(this);
		}

		public SoundSystem SoundSystem
		{
			get { return _soundSystem; }
		}

		public MemoryStream Stream
		{
			get { return _stream; }
		}

		/// <summary>
		/// Writes the captured sound to the stream.
		/// </summary>
		public abstract void Save(Stream stream);

		/// <summary>
		/// A sound of the captured PCM from start for length.
		/// </summary>
		public abstract Sound GetSound(TimeSpan start, TimeSpan length);
	}
}
