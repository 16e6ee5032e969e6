/*
 * Base of a sound output and microphone input. It loads sounds, keeps a reference to every sound
 * it started, and hands each chunk of captured PCM (in CaptureFormat) to every capture made on it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Eldenex.Media
{
	public abstract class SoundSystem
	{
		private WaveFormat _captureFormat;
		private float _volume = 1.0f;
		private bool _mute = false;

		/// <summary>
		/// Sounds add themselves when they start playing, so a started instance nobody else holds
		/// stays alive.
		/// </summary>
		protected LinkedList<Sound> _playingSounds = new LinkedList<Sound>();

		/// <summary>
		/// Every capture made on this system; SoundCapture's constructor adds itself.
		/// </summary>
		private List<SoundCapture> _captures = new List<SoundCapture>();

		public SoundSystem(WaveFormat captureFormat)
		{
			_captureFormat = captureFormat;
		}

		public WaveFormat CaptureFormat
		{
			get { return _captureFormat; }
		}

		/// <summary>
		/// Master volume, 0 to 1, applied on top of each sound's own volume.
		/// </summary>
		public float Volume
		{
			get { return _volume; }
			set { _volume = value; }
		}

		public bool Mute
		{
			get { return _mute; }
			set { _mute = value; }
		}

		public abstract Sound LoadSound(Stream stream);
		public abstract SoundCapture CreateCapture();
		public abstract void Shutdown();

		internal void AddCapture(SoundCapture capture)
		{
			lock (_captures)
			{
				_captures.Add(capture);
			}
		}

		/// <summary>
		/// Appends a chunk of captured PCM to the end of every capture's stream, leaving the
		/// stream's position where its readers put it. May be called from a capture thread.
		/// </summary>
		protected void ProcessAudioChunk(byte[] data)
		{
			lock (_captures)
			{
				foreach (SoundCapture capture in _captures)
				{
					lock (capture.Stream)
					{
						long pos = capture.Stream.Position;
						capture.Stream.Position = capture.Stream.Length;
						capture.Stream.Write(data, 0, data.Length);
						capture.Stream.Position = pos;
					}
				}
			}
		}
	}
}
