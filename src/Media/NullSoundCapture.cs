/*
 * The capture handed out when no real one can be made: it saves nothing and its sounds are
 * silent NullSounds of the length asked for.
 */
using System;
using System.IO;

namespace Eldenex.Media
{
	public class NullSoundCapture : SoundCapture
	{
		public NullSoundCapture(SoundSystem system) : base(system)
		{
		}

		public override void Save(Stream stream)
		{
		}

		public override Sound GetSound(TimeSpan start, TimeSpan length)
		{
			return new NullSound(length);
		}
	}
}
