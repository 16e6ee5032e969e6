/*
 * A sound that can be started, stopped, looped and cloned. PlayInstance starts a copy, so one
 * loaded sound can be heard several times at once.
 */
using System;

namespace Eldenex.Media
{
	[Serializable]
	public abstract class Sound
	{
		public abstract bool Playing { get; set; }
		public abstract TimeSpan CurrentTime { get; set; }
		public abstract TimeSpan TotalTime { get; }
		/// <summary>
		/// 0 is silent, 1 is full volume.
		/// </summary>
		public abstract float Volume { get; set; }
		public abstract bool Mute { get; set; }
		public abstract bool Loop { get; set; }

		public abstract Sound Clone();

		/// <summary>
		/// Starts a clone of this sound and returns it; this sound is left as it was.
		/// </summary>
		public Sound PlayInstance()
		{
			Sound instance = Clone();
			instance.Playing = true;
			return instance;
		}
	}
}
