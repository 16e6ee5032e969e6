/*
 * Named sounds loaded together. The stream holds a count followed by that many name and
 * resource-path string pairs; each path is loaded through the ResourceManager. Asking for a name
 * the bank does not hold gives the default sound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eldenex.IO;

namespace Eldenex.Media
{
	public class SoundBank
	{
		Dictionary<string, Sound> _sounds = new Dictionary<string, Sound>();
		Sound _defaultSound;

		public SoundBank(ResourceManager resourceManager, Stream stream, Sound defaultSound)
		{
			_defaultSound = defaultSound;
			BinaryReader reader = new BinaryReader(stream);

			Int32 count = reader.ReadInt32();
			for (Int32 i = 0; i < count; i++)
			{
				string name = reader.ReadString();
				string path = reader.ReadString();
				_sounds[name] = resourceManager.LoadSound(path);
			}
		}

		public Sound GetSound(string name)
		{
			Sound sound;
			if (_sounds.TryGetValue(name, out sound))
			{
				return sound;
			}
			return _defaultSound;
		}
	}
}
