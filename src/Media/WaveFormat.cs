/*
 * Layout of uncompressed PCM: channels, samples per second and bytes per sample of one channel.
 * One frame (a sample for every channel) is Channels * BytesPerSample bytes.
 */
using System;

namespace Eldenex.Media
{
	public class WaveFormat
	{
		private int _channels;
		private int _samplesPerSecond;
		private int _bytesPerSample;

		public WaveFormat()
		{
		}

		public WaveFormat(int channels, int samplesPerSecond, int bytesPerSample)
		{
			_channels = channels;
			_samplesPerSecond = samplesPerSecond;
			_bytesPerSample = bytesPerSample;
		}

		public int Channels
		{
			get { return _channels; }
		}

		public int SamplesPerSecond
		{
			get { return _samplesPerSecond; }
		}

		public int BytesPerSample
		{
			get { return _bytesPerSample; }
		}

		/// <summary>
		/// Bytes of PCM that last the given time, the nearest whole number of frames (TotalSeconds
		/// can fall just short): 0.5 seconds of 16-bit mono at 16000 Hz is 8000 frames, 16000 bytes.
		/// </summary>
		public int TimeToBytes(TimeSpan time)
		{
			int frames = checked((int)Math.Round(time.TotalSeconds * _samplesPerSecond));
			return checked(frames * _channels * _bytesPerSample);
		}
	}
}
