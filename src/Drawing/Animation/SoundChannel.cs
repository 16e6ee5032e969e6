/*
 * Fires each sound key at most once as animation time moves forward. ComputeValue returns a key's
 * sound picker only the first time t reaches or passes that key, and DoSounds plays one pick from
 * it.
 */
using Eldenex.Collections;
using Eldenex.Drawing;
using Eldenex.Media;
using Eldenex.Drawing.Animation;
namespace Eldenex.Drawing.Animation
{
	public class SoundChannel: KeyValueChannel<ValuePicker<Sound>>
	{
		public SoundChannel():base()
		{

		}



		/// <summary>
		/// Plays the current sounds, if any. Should be called before ComputeValue()
		/// since it depends on last computed time.
		/// </summary>
		/// <param name="t"></param>
		public void DoSounds(float t)
		{
			ValuePicker<Sound> picker = ComputeValue(t);
			if (picker != null)
			{
				var sound = picker.GetNextValue();
				sound.PlayInstance();
			}
		}

		private float _lastKeyTime = 0;

		private int _lastSoundTriggered = -1;
		public override ValuePicker<Sound> ComputeValue(float t)
		{
			// If time goes backwards, for example when an animation loops back to its start, the
			// record is cleared so keys can fire again.
			if (t < _lastKeyTime)
			{
				_lastSoundTriggered = -1;
			}
			_lastKeyTime = t;
			int prev = FindKeyBefore(t);
			var prevKey = Keys[prev];
			// This happens when t is earlier than the first key.
			if (prevKey.Time > t)
				return null;
			if (_lastSoundTriggered == prev)
				return null;
			_lastSoundTriggered = prev;
			return Keys[prev].Value;
		}
	}
}
