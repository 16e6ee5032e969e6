/*
 * A silent sound that keeps time: it reports Playing from its start until TotalTime has passed
 * (forever when looping), so code that waits on a sound runs as if it were heard.
 */
using System;
using System.IO;

namespace Eldenex.Media
{
	[Serializable]
	public class NullSound : Sound
	{
		private TimeSpan _totalTime = TimeSpan.Zero;
		private bool _playing = false;
		/// <summary>
		/// Clock time at which position zero was (or would have been) played.
		/// </summary>
		private DateTime _started;
		/// <summary>
		/// Position while stopped.
		/// </summary>
		private TimeSpan _position = TimeSpan.Zero;
		private float _volume = 1.0f;
		private bool _mute = false;
		private bool _loop = false;

		public NullSound()
		{
		}

		public NullSound(TimeSpan totalTime)
		{
			_totalTime = totalTime;
		}

		/// <summary>
		/// Takes its length from a RIFF/WAVE stream: the data chunk's size over the fmt chunk's
		/// bytes per second. Any other stream, or one that ends before the data chunk's header,
		/// gives a length of zero.
		/// </summary>
		public NullSound(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);

			try
			{
				// "RIFF", size, "WAVE"
				if (reader.ReadUInt32() != 0x46464952u)
				{
					return;
				}
				long endWavPos = reader.ReadInt32() + reader.BaseStream.Position;
				if (reader.ReadUInt32() != 0x45564157u)
				{
					return;
				}

				Int32 averageBytesPerSecond = 0;
				while (reader.BaseStream.Position + 8 <= endWavPos)
				{
					UInt32 chunkType = reader.ReadUInt32();
					Int32 chunkSize = reader.ReadInt32();
					long endChunkPos = reader.BaseStream.Position + chunkSize;

					// fmt: format tag, channels, samples per second, then average bytes per second
					if (chunkType == 0x20746D66)
					{
						reader.ReadUInt16();
						reader.ReadUInt16();
						reader.ReadInt32();
						averageBytesPerSecond = reader.ReadInt32();
					}
					// data
					else if (chunkType == 0x61746164)
					{
						if (averageBytesPerSecond > 0)
						{
							_totalTime = TimeSpan.FromSeconds(chunkSize / (double)averageBytesPerSecond);
						}
						return;
					}
					reader.BaseStream.Position = endChunkPos;
				}
			}
			catch (EndOfStreamException)
			{
				// Cut short: the length found so far stands.
			}
		}

		protected void SetTimeSpan(TimeSpan totalTime)
		{
			_totalTime = totalTime;
		}

		/// <summary>
		/// Kept apart from the virtual properties, so a subclass's overrides do not change this
		/// bookkeeping.
		/// </summary>
		private bool IsPlaying()
		{
			if (_playing && !_loop && DateTime.Now - _started >= _totalTime)
			{
				// Played to the end: the next start begins at zero.
				_playing = false;
				_position = TimeSpan.Zero;
			}
			return _playing;
		}

		private TimeSpan GetPosition()
		{
			if (!IsPlaying())
			{
				return _position;
			}
			TimeSpan elapsed = DateTime.Now - _started;
			if (_loop && _totalTime > TimeSpan.Zero)
			{
				return TimeSpan.FromTicks(elapsed.Ticks % _totalTime.Ticks);
			}
			return elapsed;
		}

		public override bool Playing
		{
			get
			{
				return IsPlaying();
			}
			set
			{
				if (value && !IsPlaying())
				{
					_started = DateTime.Now - _position;
				}
				else if (!value && _playing)
				{
					_position = GetPosition();
				}
				_playing = value;
			}
		}

		public override TimeSpan CurrentTime
		{
			get
			{
				return GetPosition();
			}
			set
			{
				_position = value;
				_started = DateTime.Now - value;
			}
		}

		public override TimeSpan TotalTime
		{
			get
			{
				return _totalTime;
			}
		}

		public override float Volume
		{
			get
			{
				return _volume;
			}
			set
			{
				_volume = value;
			}
		}

		public override bool Mute
		{
			get
			{
				return _mute;
			}
			set
			{
				_mute = value;
			}
		}

		public override bool Loop
		{
			get
			{
				return _loop;
			}
			set
			{
				_loop = value;
			}
		}

		/// <summary>
		/// A stopped copy with the same length, volume, mute and loop settings.
		/// </summary>
		public override Sound Clone()
		{
			NullSound copy = new NullSound(_totalTime);
			copy._volume = _volume;
			copy._mute = _mute;
			copy._loop = _loop;
			return copy;
		}
	}
}
