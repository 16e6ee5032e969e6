/*
 * Plays PCM sound through DirectSound secondary buffers and keeps recording microphone input into
 * a looping capture buffer. StreamingCapture splits its capture buffer into five equal segments,
 * each with a position notification. A background thread waits on these notifications, copies each
 * filled segment and raises an event, which DXSoundSystem passes to the base class's
 * ProcessAudioChunk. DXSound wraps one secondary buffer made on the owner's device, filled from a
 * RIFF/WAVE stream or from raw PCM, and maps the base volume, mute, loop and time properties onto
 * it. DXSoundCapture copies a time range of captured data into a new DXSound.
 */
using System;
using System.IO;
using System.Threading;

using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;

using C=Common;
using System.Collections.Generic;

namespace Eldenex.Media
{
    /// <summary>
    /// Owns the single DirectSound device that every DXSound is created on. It also owns a
    /// StreamingCapture that starts recording as soon as the system is built and runs until
    /// Shutdown.
    /// </summary>
    public class DXSoundSystem : SoundSystem
    {
        /// <summary>
        /// Ring-buffer recorder: the capture buffer holds Buffers segments of one frame length
        /// each. The notification at the last byte of segment i signals event i, so the index
        /// returned by the wait is the segment that has just filled.
        /// </summary>
        private class StreamingCapture
        {
            public class BufferCapturedEventArgs : EventArgs
            {
                public Byte[] CapturedData;
                public BufferCapturedEventArgs( Byte[] data )
                {
                    CapturedData = data;
                }
            }

            /// <summary>
            /// Raised on the monitor thread, not on the thread that built the capture, so handlers
            /// must not touch UI controls directly.
            /// </summary>
            public event EventHandler<BufferCapturedEventArgs> BufferedCaptured;

            /// <summary>
            /// Number of ring segments; it sizes the capture buffer, the notification array and the
            /// event array together.
            /// </summary>
            const int Buffers = 5;
            CaptureBuffer _buffer = null;
            Notify _notify = null;
            AutoResetEvent[] _notifyEvents = null;
            Thread _monitorThread = null;
            /// <summary>
            /// Cleared only by Stop; the monitor loop rechecks it after every wait, and each wait
            /// lasts at most 250 ms.
            /// </summary>
            bool _running = true;
            /// <summary>
            /// Bytes in one segment; also the stride that turns an event index into a read offset.
            /// </summary>
            int _bufferSizeBytes = 0;

            private Capture _capture;

            public StreamingCapture( TimeSpan frameLength, WaveFormat captureFormat )
            {
                CaptureDevicesCollection devices = new CaptureDevicesCollection();
                _capture = new Capture(devices[0].DriverGuid);

                Microsoft.DirectX.DirectSound.WaveFormat format = new Microsoft.DirectX.DirectSound.WaveFormat();

                // Frames per segment: for example, 16000 samples per second with a 0.1 second
                // frame gives 1600. The checked arithmetic turns an oversized format into an
                // OverflowException instead of a wrapped size.
                int segmentFrames = checked((int)( captureFormat.SamplesPerSecond * frameLength.TotalSeconds ));
                // Counts frames for the whole ring: 1600 frames times 5 segments gives 8000.
                int ringFrames = checked(segmentFrames * Buffers);

                format.FormatTag = WaveFormatTag.Pcm;
                format.SamplesPerSecond = captureFormat.SamplesPerSecond;
                format.BitsPerSample = checked((Int16)( captureFormat.BytesPerSample * 8 ));
                format.Channels = checked((Int16)captureFormat.Channels);
                // One frame across all channels: 16-bit mono gives 1 channel times 2 bytes, a
                // block align of 2.
                Int16 blockAlign = format.BlockAlign= checked((Int16)( format.Channels * captureFormat.BytesPerSample ));
                format.AverageBytesPerSecond = checked(format.BlockAlign * format.SamplesPerSecond);

                CaptureBufferDescription description = new CaptureBufferDescription();
                description.Format = format;
                // Ring size in bytes: 8000 frames times a block align of 2 gives 16000 bytes.
                description.BufferBytes = checked(ringFrames * blockAlign);

                // Segment size in bytes: 1600 frames times 2 gives 3200, so five segments tile the
                // 16000-byte ring exactly.
                _bufferSizeBytes = checked(segmentFrames * blockAlign);

                //
                // Try to create the buffer, otherwise leave it null
                //

                try
                {
                    _buffer = new CaptureBuffer(description, _capture );
                }
                catch( ApplicationException )
                {
                    // When the buffer cannot be made, the constructor returns before creating
                    // events or the monitor thread, so the Capturing setter and Stop do nothing
                    // afterwards.
                    _buffer = null;
                    return;
                }

                _notifyEvents = new AutoResetEvent[Buffers];

                _notify = new Notify(_buffer);

                BufferPositionNotify[] notes = new BufferPositionNotify[Buffers];

                for (int i=0; i < Buffers; i ++ )
                {
                    _notifyEvents[i] = new AutoResetEvent(false);
                    // Offsets mark the last byte of each segment. With 3200-byte segments they are
                    // 3199, 6399, 9599, 12799 and 15999, so each event fires only once its whole
                    // segment is written.
                    notes[i].Offset = checked(_bufferSizeBytes * (i+1) - 1);
                    // The raw handle is borrowed from the AutoResetEvent kept in _notifyEvents, so
                    // those events must stay alive for as long as DirectSound can signal them.
                    notes[i].EventNotifyHandle = _notifyEvents[i].SafeWaitHandle.DangerousGetHandle();
                }
                _notify.SetNotificationPositions(notes);

                //
                // Hack: Normally polling isn't recommended, but it may be that the 
                // thread wait handle is never signaled without it.  Instead the 
                // thread idles
                //

                _monitorThread = new Thread(new ThreadStart(MonitorProc));
                // A background thread does not keep the process running, so exiting without
                // Shutdown does not hang on this loop.
                _monitorThread.IsBackground = true;
                _monitorThread.Name = "DX Monitor Thread";
                _monitorThread.Start();
            }

            void MonitorProc()
            {
                while(_running)
                {
                    // The 250 ms timeout lets the loop notice _running turning false even when no
                    // segment completes; WaitTimeout means no segment filled in that period.
                    int ret = WaitHandle.WaitAny(_notifyEvents, 250, true);

                    if (ret != WaitHandle.WaitTimeout)
                    {
                        // A fresh stream per segment, so each event gets its own array that later
                        // reads do not overwrite.
                        MemoryStream data = new MemoryStream(_bufferSizeBytes);
                        // Reads the segment that just completed: event 2 with 3200-byte segments
                        // reads bytes 6400 to 9599.
                        _buffer.Read(checked(ret * _bufferSizeBytes), data, _bufferSizeBytes, LockFlag.None);
                        if (BufferedCaptured != null)
                        {
                            // GetBuffer hands over the stream's underlying array rather than a
                            // copy of it.
                            BufferedCaptured(this, new BufferCapturedEventArgs(data.GetBuffer()));
                        }
                    }
                }
            }

            public bool Capturing
            {
                get
                {
                    return _buffer.Capturing;
                }
                set
                {
                    if (_buffer != null)
                    {
                        if (value == true)
                        {
                            // Starting with looping set makes capture wrap from the end of the
                            // ring back to its start, so the five notifications keep repeating in
                            // order.
                            _buffer.Start(true);
                        }
                        else
                        {
                            _buffer.Stop();
                        }
                    }
                }
            }

            /// <summary>
            /// Stops the hardware capture first and then ends the monitor loop; when there is no
            /// buffer, there is no thread to stop.
            /// </summary>
            public void Stop()
            {
                if (_buffer != null)
                {
                    _buffer.Stop();
                    _running = false;
                    // The sleep spans two 250 ms wait periods, giving the monitor thread time to
                    // see _running as false and leave its loop before Stop returns.
                    Thread.Sleep(500);
                }
            }
        }

        private Device _device;
        private StreamingCapture _streamCapture;
        private Dictionary<string, DXSound> _soundCache = new Dictionary<string, DXSound>();

        /// <summary>
        /// The host control ties DirectSound's cooperative level to that window. Capture is built
        /// and started here, so microphone chunks flow from construction on.
        /// </summary>
        public DXSoundSystem( System.Windows.Forms.Control host, TimeSpan captureFrameLength, WaveFormat captureFormat ) : base( captureFormat )
        {
            _device = new Device();
            _device.SetCooperativeLevel(host, CooperativeLevel.Normal);

            _streamCapture = new StreamingCapture( captureFrameLength, captureFormat );
            _streamCapture.BufferedCaptured += new EventHandler<StreamingCapture.BufferCapturedEventArgs>(_streamCapture_BufferedCaptured);

            // Capturing is set only after the handler is attached, so no segment is raised without
            // a subscriber.
            _streamCapture.Capturing = true;
        }

        /// <summary>
        /// Runs on the monitor thread, so ProcessAudioChunk is called off the thread that created
        /// the system.
        /// </summary>
        void _streamCapture_BufferedCaptured(object sender, StreamingCapture.BufferCapturedEventArgs e)
        {
            ProcessAudioChunk(e.CapturedData);
        }


        /// <summary>
        /// Only the capture side is stopped; the device and any playing buffers are left as they
        /// are.
        /// </summary>
        public override void Shutdown()
        {
            _streamCapture.Stop();
        }

        /// <summary>
        /// Each call parses the stream into a new buffer. A non-PCM or malformed WAVE stream throws
        /// FileLoadException, which ResourceManager.LoadSound catches and answers with a NullSound.
        /// </summary>
        public override Sound LoadSound(Stream stream)
        {
            return new DXSound(this, stream);
        }

        /// <summary>
        /// One DirectSound secondary buffer plus the NullSound state it inherits. Every buffer is
        /// made on the owner's device, so _owner must be set before any buffer call.
        /// </summary>
        public class DXSound : NullSound, IDisposable
        {
            private enum WavCompression
            {
                Unknown = 0,
                PCM = 1,
                MicrosoftADPCM = 0x0002,
                ITUG711alaw = 0x0006,
                ITUG711Alaw = 0x0007,
                IMAADPCM = 0x0011,
                ITUG723ADPCM = 0x0014,
                GSM610 = 0x0031,
                ITUG721ADPCM = 0x0040,
                MPEG = 0x0050
            }

            [NonSerialized]
            SecondaryBuffer _buffer = null;

            [NonSerialized]
            DXSoundSystem _owner = null;

            private bool _disposed = false;

            /// <summary>
            /// Leaves _owner and _buffer null; members that use the buffer then throw or fall back
            /// through their catch blocks.
            /// </summary>
            public DXSound()
            {
            }

            /// <summary>
            /// Used by Clone: makes a new buffer from the source buffer on the same device and
            /// copies its loop flag, volume, mute and raw volume, so the copy plays on its own.
            /// </summary>
            private DXSound( DXSound sound )
            {
                _owner = sound._owner;
                Loop = sound.Loop;
                Volume = sound.Volume;
                Mute = sound.Mute;

                _buffer = sound._buffer.Clone( _owner._device );
                _buffer.Volume = sound._buffer.Volume;

                // Passes the new buffer's duration to the base so its time bookkeeping matches the
                // copy.
                SetTimeSpan( TotalTime );
            }

            public DXSound( DXSoundSystem engine, Stream stream )
            {
                _owner = engine;
                LoadWav( stream );
            }

            public DXSound( DXSoundSystem engine, String path )
            {
                _owner = engine;
                LoadWav( path );
            }

            /// <summary>
            /// Releases the DirectSound buffer; the finalizer calls this as well when Dispose was
            /// never called.
            /// </summary>
            public void Dispose()
            {
                if (_buffer != null)
                {
                    _buffer.Dispose();
                }
                _disposed = true;
            }

            ~DXSound()
            {
                if (!_disposed)
                {
                    Dispose();
                }
            }

            /// <summary>
            /// Sizes the buffer to the data exactly and writes all of it from offset zero, so the
            /// sound lasts exactly as long as the data.
            /// </summary>
            private void Create(byte[] data, WaveFormat format)
            {
                CreateBuffer(format, data.Length);
                _buffer.Write(0, data, LockFlag.EntireBuffer);
            }

            /// <summary>
            /// Walks the RIFF chunks: fmt sets the format, data fills the buffer, silence is
            /// rejected and any other chunk is skipped. Only one data chunk is allowed.
            /// </summary>
            private void LoadWav(BinaryReader reader)
            {
                // Reset so the check for a second data chunk sees only buffers made while parsing
                // this stream.
                _buffer = null;

                // FOURCC "RIFF"
                if (0x46464952u != reader.ReadUInt32())
                {
                    throw new System.IO.FileLoadException("Not a valid Wav File");
                }

                Int32 totalLength = reader.ReadInt32();

                // The RIFF size counts from just after its own field, so the file ends at this
                // position plus totalLength; a size of 36 read at position 8 stops parsing at 44.
                long endWavPos = reader.BaseStream.Position;

                // "WAVE"
                if (reader.ReadUInt32() != 0x45564157u)
                {
                    throw new System.IO.FileLoadException("Not a valid Wav File");
                }

                endWavPos += totalLength;

                Int32 blockAlign = 0;
                Int32 totalSamples = 0;
                WaveFormat format = new WaveFormat();

                // Each pass reads an 8-byte chunk header, handles the body and then moves to the
                // chunk's end.
                while (reader.BaseStream.Position < endWavPos)
                {
                    UInt32 chunkType = reader.ReadUInt32();
                    Int32 chunkSize = reader.ReadInt32();

                    long startPosition = reader.BaseStream.Position;
                    long endChunkPos = startPosition + chunkSize;

                    switch (chunkType)
                    {
                        // fmt Chunk
                        case 0x20746D66:
                            {
                                WavCompression compression = (WavCompression)reader.ReadUInt16();
                                Int32 channels = reader.ReadUInt16();
                                Int32 samplesPerSecond = reader.ReadInt32();
                                Int32 averageBytesPerSecond = reader.ReadInt32();
                                blockAlign = reader.ReadUInt16();
                                Int32 bitsPerSample = reader.ReadUInt16();

                                format = new WaveFormat(channels, samplesPerSecond, bitsPerSample / 8);

                                if (compression != WavCompression.PCM)
                                {
                                    throw new System.IO.FileLoadException("Unsupported Wav Compression " + compression.ToString());
                                }
                            }
                            break;

                        // Silence
                        case 0x746E6C73:
                            throw new System.IO.FileLoadException("Silence Chunks not Supported");

                        // Data
                        case 0x61746164:
                            {
                                if (_buffer != null)
                                {
                                    throw new System.IO.FileLoadException("Multiple Chunks not Supported");
                                }

                                // A data chunk that comes before any fmt chunk leaves
                                // blockAlign at zero, so this division throws
                                // DivideByZeroException.
                                Int32 frames = chunkSize / blockAlign;
                                Byte[] data = reader.ReadBytes(checked(frames*format.BytesPerSample*format.Channels));
                                Create(data, format);
                                totalSamples = checked(totalSamples + frames);
                            }
                            break;
                    }

                    // Bodies that were read only in part, or not at all for unknown chunks, are
                    // skipped up to their end; the position never moves backward.
                    if (reader.BaseStream.Position < endChunkPos)
                    {
                        reader.BaseStream.Position = endChunkPos;
                    }
                }
            }

            /// <summary>
            /// The reader is not disposed, so the stream stays open and whoever owns it must close
            /// it.
            /// </summary>
            private void LoadWav(Stream stream)
            {
                BinaryReader reader = new BinaryReader(stream);
                LoadWav(reader);
            }

            private void LoadWav(String path)
            {
                // using () is better in this case since we close the stream when done
                using (Stream stream = System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    LoadWav(stream);
                }
            }

            /// <summary>
            /// Makes a buffer from raw PCM in the given format, sized to the stream's full Length,
            /// and writes the stream into it.
            /// </summary>
            public DXSound(DXSoundSystem engine, WaveFormat format, Stream stream)
            {
                _owner = engine;
                CreateBuffer(format, checked((int)stream.Length));
                _buffer.Write(0, stream, checked((int)stream.Length), LockFlag.EntireBuffer);
            }

            /// <summary>
            /// Copies only length bytes; DXSoundCapture.GetSound positions the stream before
            /// calling this, so only a slice is copied.
            /// </summary>
            public DXSound(DXSoundSystem engine, WaveFormat format, Stream stream, int length)
            {
                _owner = engine;
                CreateBuffer(format, length);
                _buffer.Write(0, stream, length, LockFlag.EntireBuffer);
            }

            /// <summary>
            /// Builds a plain PCM buffer with volume control and no effects. The DirectSound format
            /// is rebuilt from channels, rate and bytes per sample only.
            /// </summary>
            void CreateBuffer(WaveFormat format, int sizeBytes)
            {
                Microsoft.DirectX.DirectSound.WaveFormat dxFormat = new Microsoft.DirectX.DirectSound.WaveFormat();

                dxFormat.FormatTag = WaveFormatTag.Pcm;
                dxFormat.SamplesPerSecond = format.SamplesPerSecond;
                dxFormat.BitsPerSample = checked((Int16)( format.BytesPerSample * 8 ));
                dxFormat.Channels = checked((Int16)format.Channels);

                // For 2 channels of 16 bits, block align is 2 * 16 / 8 = 4, and the average rate
                // at 44100 Hz is 176400 bytes per second.
                dxFormat.BlockAlign = checked((Int16)( dxFormat.Channels * dxFormat.BitsPerSample / 8 ));
                dxFormat.AverageBytesPerSecond = checked(dxFormat.BlockAlign * dxFormat.SamplesPerSecond);


                BufferDescription description = new BufferDescription(dxFormat);

                description.BufferBytes = sizeBytes;

                description.ControlEffects = false;// (entity <-> entity array) calculations every frame is too expensive
                description.ControlVolume = true;// always need to volume down sounds as it moves away from the player

                _buffer = new SecondaryBuffer(description, _owner._device);

                // Reports the buffer's duration to the base once the buffer exists, since
                // TotalTime is computed from it.
                SetTimeSpan(TotalTime);
            }

            /// <summary>
            /// Reads the hardware status when possible; any exception, including one from a missing
            /// buffer, falls back to the base flag.
            /// </summary>
            public override bool Playing
            {
                get
                {
                    bool playing;
                    try
                    {
                        playing = _buffer.Status.Playing;
                    }
                    catch
                    {
                        playing = base.Playing;
                    }
                    return playing;
                }
                set
                {
                    try
                    {
                        if (value)
                        {
                            BufferStatus status = _buffer.Status;
                            if (!status.Playing)
                            {
                                // Volume is applied just before playing, so the owner's current
                                // volume and mute take effect.
                                SetVolume();
                                // Loop is read only at this moment, so changing Loop on a playing
                                // sound takes effect the next time it starts.
                                _buffer.Play(0, Loop ? BufferPlayFlags.Looping : BufferPlayFlags.Default);
                                // Added only on the change from stopped to playing, so repeated
                                // starts of a running sound do not add duplicates.
                                _owner._playingSounds.AddLast(this);
                            }
                        }
                        if (!value)
                        {
                            if (_buffer.Status.Playing)
                            {
                                _buffer.Stop();
                            }
                        }
                    }
                    catch { }

                    // The base flag is always updated, even when a buffer call failed, so it
                    // records what the caller asked for.
                    base.Playing = value;
                }
            }

            /// <summary>
            /// Maps the combined volume linearly from 0..1 onto -10000..0. An owner volume of 1.0
            /// times a sound volume of 0.5 gives -5000, and mute on either side gives -10000.
            /// Errors leave the previous volume in place.
            /// </summary>
            private void SetVolume()
            {
                try
                {
                    float fVol = _owner.Volume * Volume;
                    if (_owner.Mute || Mute)
                    {
                        fVol = 0;
                    }
                    const int normalValue = 0;
                    const int lowValue = -10000;// *.0001 dB value... -10000 essentially 0
                    _buffer.Volume = checked((int) ( (normalValue - lowValue) * fVol + lowValue));
                }
                catch { }
            }

            public override bool Mute
            {
                get
                {
                    return base.Mute;
                }

                set
                {
                    base.Mute = value;
                    // Applied at once, so a playing sound changes volume without restarting.
                    SetVolume();
                }
            }

            public override float Volume
            {
                get
                {
                    return base.Volume;
                }

                set
                {
                    base.Volume = value;
                    SetVolume();
                }
            }

            public override bool Loop
            {
                get
                {
                    return base.Loop;
                }

                set
                {
                    base.Loop = value;
                }
            }

            int SamplesPerSecond
            {
                get
                {
                    return _buffer.Format.SamplesPerSecond;
                }
            }

            /// <summary>
            /// Counts frames, not single-channel samples, since SampleSize is the block align.
            /// </summary>
            int TotalSamples
            {
                get
                {
                    return _buffer.Caps.BufferBytes / SampleSize;
                }
            }

            int SampleSize
            {
                get
                {
                    return _buffer.Format.BlockAlign;
                }
            }

            int BufferSizeBytes
            {
                get
                {
                    return _buffer.Caps.BufferBytes;
                }
            }

            public override TimeSpan CurrentTime
            {
                get
                {
                    // PlayPosition is in bytes: at 44100 Hz with a 4-byte block, position 88200
                    // gives 88200 / 176400 = 0.5 seconds.
                    return TimeSpan.FromSeconds(_buffer.PlayPosition / (double)checked(SampleSize * SamplesPerSecond));
                }

                set
                {
                    try
                    {
                        // The inverse: 0.5 seconds times 44100 times 4 gives byte 88200. A time
                        // too large for Int32 throws and is swallowed, so only the base time
                        // changes.
                        Int32 pos = checked(( Int32 )( value.TotalSeconds * SamplesPerSecond * SampleSize ));
                        _buffer.SetCurrentPosition(pos);
                    }
                    catch { }

                    base.CurrentTime = value;
                }
            }

            public override TimeSpan TotalTime
            {
                get
                {
                    // A 176400-byte buffer at 44100 Hz with 4-byte frames lasts 1 second.
                    return TimeSpan.FromSeconds(BufferSizeBytes / (double)checked(SamplesPerSecond * SampleSize));
                }
            }


            /// <summary>
            /// Never returns null: if copying the buffer fails, a NullSound of the same length is
            /// returned instead, so ResourceManager.LoadSound always hands back a Sound.
            /// </summary>
            public override Sound Clone()
            {
                try
                {
                    return new DXSound(this);
                }
                catch
                {
                }

                return new NullSound(base.TotalTime);
            }
        }

        public class DXSoundCapture : SoundCapture
        {
            public DXSoundCapture(DXSoundSystem system) : base(system)
            {
            }

            /// <summary>
            /// Writes everything captured so far as a PCM RIFF/WAVE file in the capture format:
            /// a 44-byte header (fmt chunk of 16 bytes, then the data chunk) and the data.
            /// </summary>
            public override void Save(Stream stream)
            {
                WaveFormat format = SoundSystem.CaptureFormat;
                byte[] data;
                lock (Stream)
                {
                    data = Stream.ToArray();
                }
                Int16 blockAlign = checked((Int16)( format.Channels * format.BytesPerSample ));

                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(0x46464952u); // "RIFF"
                writer.Write(checked(36 + data.Length));
                writer.Write(0x45564157u); // "WAVE"
                writer.Write(0x20746D66u); // "fmt "
                writer.Write(16);
                writer.Write((UInt16)1); // PCM
                writer.Write(checked((UInt16)format.Channels));
                writer.Write(format.SamplesPerSecond);
                writer.Write(checked(format.SamplesPerSecond * blockAlign));
                writer.Write(blockAlign);
                writer.Write(checked((Int16)( format.BytesPerSample * 8 )));
                writer.Write(0x61746164u); // "data"
                writer.Write(data.Length);
                writer.Write(data);
                // Not closed, so the caller's stream stays open.
                writer.Flush();
            }

            /// <summary>
            /// Copies a time range of the captured stream into a new buffer, converting start and
            /// length to bytes through the capture format. It then puts the stream position back so
            /// other readers keep their place.
            /// </summary>
            public override Sound GetSound(TimeSpan start, TimeSpan length)
            {
                lock (Stream)
                {
                    long pos = Stream.Position;

                    Stream.Position = SoundSystem.CaptureFormat.TimeToBytes(start);
                    DXSound sound = new DXSound((DXSoundSystem) SoundSystem, SoundSystem.CaptureFormat, Stream, SoundSystem.CaptureFormat.TimeToBytes(length));

                    Stream.Position = pos;

                    return sound;
                }
            }
        }



        /// <summary>
        /// If the capture object cannot be built, a NullSoundCapture is returned, so callers always
        /// get a capture.
        /// </summary>
        public override SoundCapture CreateCapture()
        {
            try
            {
                return new DXSoundCapture(this);
            }
            catch
            {
            }

            return new NullSoundCapture(this);
        }

    }
}
