/*
 * Stand-in for Managed DirectX's Microsoft.DirectX.DirectSound (playback and capture), holding only
 * the members Eldenex's DXSoundSystem calls. Nothing reaches a sound card: a SecondaryBuffer keeps
 * its bytes and its play position follows the wall clock from Play at the format's byte rate. The
 * capture device's "microphone" is the data chunk of the WAV file named by the environment
 * variable ELDENEX_MICROPHONE (silence when unset); a CaptureBuffer copies it into its ring at the
 * format's byte rate and signals the Notify positions' event handles as it passes them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

namespace Microsoft.DirectX.DirectSound
{
	public enum WaveFormatTag
	{
		Pcm = 1
	}

	public enum CooperativeLevel
	{
		Normal = 1
	}

	public enum LockFlag
	{
		None = 0,
		EntireBuffer = 2
	}

	[Flags]
	public enum BufferPlayFlags
	{
		Default = 0,
		Looping = 1
	}

	public struct WaveFormat
	{
		public WaveFormatTag FormatTag;
		public short Channels;
		public int SamplesPerSecond;
		public int AverageBytesPerSecond;
		public short BlockAlign;
		public short BitsPerSample;
	}

	public struct BufferStatus
	{
		public bool Playing;
	}

	public struct BufferCaps
	{
		public int BufferBytes;
	}

	public struct BufferPositionNotify
	{
		public int Offset;
		public IntPtr EventNotifyHandle;
	}

	/// <summary>
	/// The playback device: nothing reads back its window or level, so it keeps none.
	/// </summary>
	public class Device
	{
		public void SetCooperativeLevel(Control owner, CooperativeLevel level)
		{
		}
	}

	public class BufferDescription
	{
		public WaveFormat Format;
		public int BufferBytes;
		public bool ControlEffects;
		public bool ControlVolume;

		public BufferDescription(WaveFormat format)
		{
			Format = format;
		}
	}

	public class SecondaryBuffer : IDisposable
	{
		byte[] _data;
		WaveFormat _format;
		/// <summary>
		/// Byte position at the last Play, Stop or SetCurrentPosition; the clock runs from then
		/// while playing and is null while stopped.
		/// </summary>
		int _position;
		Stopwatch _clock;
		bool _looping;

		public SecondaryBuffer(BufferDescription description, Device device) : this(new byte[description.BufferBytes], description.Format)
		{
		}

		SecondaryBuffer(byte[] data, WaveFormat format)
		{
			_data = data;
			_format = format;
		}

		/// <summary>
		/// In hundredths of a decibel, 0 (full) down to -10000; kept, not applied to anything.
		/// </summary>
		public int Volume { get; set; }

		public WaveFormat Format
		{
			get { return _format; }
		}

		public BufferCaps Caps
		{
			get { return new BufferCaps { BufferBytes = _data.Length }; }
		}

		public BufferStatus Status
		{
			get
			{
				// CurrentPosition stops a buffer that has reached its end.
				CurrentPosition();
				return new BufferStatus { Playing = _clock != null };
			}
		}

		public int PlayPosition
		{
			get { return CurrentPosition(); }
		}

		/// <summary>
		/// Where the clock has got to; a buffer played without looping stops at its end and goes
		/// back to the start, so the next Play plays it again.
		/// </summary>
		int CurrentPosition()
		{
			if (_clock == null)
			{
				return _position;
			}
			long pos = _position + (long)(_clock.Elapsed.TotalSeconds * _format.AverageBytesPerSecond);
			if (_looping)
			{
				return (int)(pos % _data.Length);
			}
			if (pos < _data.Length)
			{
				return (int)pos;
			}
			_clock = null;
			_position = 0;
			return 0;
		}

		public void Write(int offset, byte[] data, LockFlag flags)
		{
			Array.Copy(data, 0, _data, offset, data.Length);
		}

		public void Write(int offset, Stream stream, int count, LockFlag flags)
		{
			int done = 0, read;
			while (done < count && (read = stream.Read(_data, offset + done, count - done)) > 0)
			{
				done += read;
			}
		}

		/// <summary>
		/// Plays on from the current position; on a playing buffer it only changes the looping.
		/// </summary>
		public void Play(int priority, BufferPlayFlags flags)
		{
			_position = CurrentPosition();
			_clock = Stopwatch.StartNew();
			_looping = (flags & BufferPlayFlags.Looping) != 0;
		}

		public void Stop()
		{
			_position = CurrentPosition();
			_clock = null;
		}

		public void SetCurrentPosition(int position)
		{
			_position = position;
			if (_clock != null)
			{
				_clock = Stopwatch.StartNew();
			}
		}

		/// <summary>
		/// A stopped buffer at position 0 sharing these bytes, with the same format and volume.
		/// </summary>
		public SecondaryBuffer Clone(Device device)
		{
			return new SecondaryBuffer(_data, _format) { Volume = Volume };
		}

		public void Dispose()
		{
			Stop();
		}
	}

	public struct DeviceInformation
	{
		public Guid DriverGuid;
	}

	/// <summary>
	/// The capture devices present: the one stand-in microphone.
	/// </summary>
	public class CaptureDevicesCollection
	{
		readonly DeviceInformation[] _devices = { new DeviceInformation() };

		public DeviceInformation this[int index]
		{
			get { return _devices[index]; }
		}
	}

	public class Capture
	{
		public Capture(Guid driverGuid)
		{
		}

		/// <summary>
		/// The PCM bytes the microphone delivers: the data chunk of the WAV file named by
		/// ELDENEX_MICROPHONE, or null (silence) when it is unset. The bytes are taken as they are,
		/// so the file should be in the capture format.
		/// </summary>
		internal byte[] ReadMicrophone()
		{
			string path = Environment.GetEnvironmentVariable("ELDENEX_MICROPHONE");
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
			{
				// Skips "RIFF", its size and "WAVE", then walks the chunks to "data".
				reader.BaseStream.Position = 12;
				while (true)
				{
					string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
					int size = reader.ReadInt32();
					if (id == "data")
					{
						return reader.ReadBytes(size);
					}
					reader.BaseStream.Position += size + (size & 1);
				}
			}
		}
	}

	public class CaptureBufferDescription
	{
		public WaveFormat Format;
		public int BufferBytes;
	}

	public class CaptureBuffer
	{
		readonly byte[] _ring;
		readonly WaveFormat _format;
		readonly byte[] _source;
		int _sourcePosition;
		internal BufferPositionNotify[] _notes = new BufferPositionNotify[0];
		Thread _thread;
		volatile bool _capturing;

		public CaptureBuffer(CaptureBufferDescription description, Capture capture)
		{
			_ring = new byte[description.BufferBytes];
			_format = description.Format;
			_source = capture.ReadMicrophone();
		}

		public bool Capturing
		{
			get { return _capturing; }
		}

		public void Start(bool looping)
		{
			if (_capturing)
			{
				return;
			}
			_capturing = true;
			_thread = new Thread(() => Run(looping));
			_thread.IsBackground = true;
			_thread.Name = "Capture stand-in";
			_thread.Start();
		}

		public void Stop()
		{
			_capturing = false;
			if (_thread != null)
			{
				_thread.Join();
			}
		}

		/// <summary>
		/// Copies count bytes from offset (wrapping at the ring's end) onto the stream.
		/// </summary>
		public void Read(int offset, Stream stream, int count, LockFlag flags)
		{
			lock (_ring)
			{
				for (int i = 0; i < count; i++)
				{
					stream.WriteByte(_ring[(offset + i) % _ring.Length]);
				}
			}
		}

		/// <summary>
		/// Writes the bytes due since Start into the ring, each from the microphone (silence once
		/// it has run out), and signals a notification once its byte is written. Without looping,
		/// capture ends when the ring is full.
		/// </summary>
		void Run(bool looping)
		{
			Stopwatch clock = Stopwatch.StartNew();
			long written = 0;
			while (_capturing)
			{
				Thread.Sleep(10);
				long due = (long)(clock.Elapsed.TotalSeconds * _format.AverageBytesPerSecond);
				if (!looping && due >= _ring.Length)
				{
					due = _ring.Length;
					_capturing = false;
				}
				lock (_ring)
				{
					for (; written < due; written++)
					{
						int pos = (int)(written % _ring.Length);
						_ring[pos] = _source != null && _sourcePosition < _source.Length ? _source[_sourcePosition++] : (byte)0;
						foreach (BufferPositionNotify note in _notes)
						{
							if (note.Offset == pos)
							{
								Signal(note.EventNotifyHandle);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the event behind a raw handle, borrowing the handle without closing it.
		/// </summary>
		static void Signal(IntPtr handle)
		{
			using (EventWaitHandle e = new EventWaitHandle(false, EventResetMode.AutoReset))
			{
				e.SafeWaitHandle.Dispose();
				e.SafeWaitHandle = new SafeWaitHandle(handle, false);
				e.Set();
			}
		}
	}

	public class Notify
	{
		readonly CaptureBuffer _buffer;

		public Notify(CaptureBuffer buffer)
		{
			_buffer = buffer;
		}

		public void SetNotificationPositions(BufferPositionNotify[] positions)
		{
			_buffer._notes = (BufferPositionNotify[])positions.Clone();
		}
	}
}
