/*
 * Loads and plays a model animation made of per-bone transform channels, sound channels, texture
 * channels and event channels, all keyed in seconds. The reading constructor consumes the binary
 * data in a fixed order: transforms, then sounds, then textures, then events. Sound, texture and
 * event tracks are stored as strings with one character per frame at 30 frames per second, and the
 * readers turn these into keys. SetLocalValue applies everything for a given time to a
 * ModelEntity. Clone shares the loaded channels, except the event channels, of which each copy
 * gets its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Eldenex.Collections;
using Eldenex.Drawing.Drawing3D;
using Eldenex.Drawing.SceneManagement;
using Eldenex.IO;
using Eldenex.Media;

namespace Eldenex.Drawing.Animation
{
	/// <summary>
	/// Animation for a model.  A model has bones, so this animation has a set of transform channels,
	/// one per bone.  When the animation advances in time, the transforms of each bone are smothly
	/// updated, which translates to animation of the mesh the bones are controlling.
	/// 
	/// The animation is loaded from a binary file format.
	/// </summary>
	public class ModelAnimation : Animation<ModelEntity>, ICloneable
	{
		#region Private Variable
		/// <summary>
		/// mapping of bone names to channels
		/// </summary>
		private Dictionary<string, TransformChannel> _channelMap = new Dictionary<string, TransformChannel>();

		/// <summary>
		/// A sound channel for each frame count animation
		/// </summary>
		private SoundChannel[] _soundChannels = new SoundChannel[0];

		/// <summary>
		/// Events that fire during this animation
		/// </summary>
		private EventChannel[] _eventChannels = new EventChannel[0];

		/// <summary>
		/// Animation channel for a model that is an image
		/// </summary>
		private Dictionary<string, KeyValueChannel<TextureElement>> _textureChannelMap = new Dictionary<string, KeyValueChannel<TextureElement>>();

		/// <summary>
		/// Kept only so Clone can build its copy against the same game.
		/// </summary>
		private Game _game;
		#endregion

		public void RegisterEvent(EventHandler handler)
		{
			// The handler is attached to every event channel, so it runs for events from any of
			// them, and DeRegisterEvent needs the same delegate to detach it. With the game-only
			// constructor there are no event channels, so nothing is attached.
			foreach (EventChannel ec in _eventChannels)
				ec.Event += handler;
		}

		public void DeRegisterEvent(EventHandler handler)
		{
			foreach (EventChannel ec in _eventChannels)
				ec.Event -= handler;
		}

		/// <summary>
		/// Gets the total time of the animation
		/// </summary>
		protected override float ActualAnimTime
		{
			get
			{
				// Only transform channels set the length. A sound, texture or event key later than
				// the last transform key does not extend it.
				float totalTime = 0;
				foreach (KeyValuePair<string, TransformChannel> pair in _channelMap)
				{
					totalTime = Math.Max(pair.Value.TotalTime, totalTime);
				}
				return totalTime;
			}
		}

		/// <summary>
		/// sets the local value of the specified transform node at a particular time.
		/// </summary>
		/// <param name="value">The transform node to update</param>
		/// <param name="t">the time we're at in the animation</param>
		public override void SetLocalValue(ModelEntity value, float t)
		{
			// Sounds and events for time t are handled before any bone is moved.
			foreach (SoundChannel sc in _soundChannels)
			{
				sc.DoSounds(t);
			}

			foreach (EventChannel ec in _eventChannels)
			{
				ec.DoEvents(t);
			}

			foreach (KeyValuePair<string, TransformChannel> pair in _channelMap)
			{
				// Each animated bone name is looked up on the model, and that bone's local
				// transform is replaced by the channel's value at t.
				value.GetBone(pair.Key).LocalToParent = pair.Value.ComputeValue(t);
			}
			//Advance image bones in the animation
			//Reset all if you need to
			foreach (KeyValuePair<string, Entity> j in value.BoneMap)
			{
				// Bones that this animation does not texture get ResetTexture on every call. Every
				// entity in BoneMap must be a JointEntity, or the cast throws
				// InvalidCastException.
				if (!_textureChannelMap.ContainsKey(j.Key))
				{
					ModelEntity.JointEntity j2 = (ModelEntity.JointEntity)j.Value;
					j2.ResetTexture();
				}
			}
			foreach (KeyValuePair<string, KeyValueChannel<TextureElement>> pair in _textureChannelMap)
			{
				// Bones that have a texture channel switch to the texture keyed for time t; these
				// bones must also be JointEntity.
				ModelEntity.JointEntity j = (ModelEntity.JointEntity)value.GetBone(pair.Key);
				j.SwitchTexture(pair.Value.ComputeValue(t));
			}
		}

		/// <summary>
		/// Create a new model animation, given a game and a binary reader to read in the data.
		/// Reads in the animation data, the sound data, and the image data(if any).
		/// </summary>
		/// <param name="game">The game to use</param>
		/// <param name="reader">The reader to read in the data</param>
		public ModelAnimation(Game game, BinaryReader reader)
		{
			// The read calls must stay in this order because each one consumes the next section of
			// the stream.
			_game = game;
			//read in the transform data
			this.ReadTransformData(reader);
			//soundchannels
			this.ReadSoundData(game, reader);
			//texture channels
			this.ReadImageData(game, reader);
			//Event Channels
			this.ReadEventData(game, reader);
		}

		/// <summary>
		/// Create a new Model Animation
		/// </summary>
		/// <param name="game">The game to use</param>
		public ModelAnimation(Game game)
		{
			_game = game;
		}

		/// <summary>
		/// Read in the transform data mapping bones to transform channels
		/// </summary>
		/// <param name="reader">The reader to read in the data</param>
		private void ReadTransformData(BinaryReader reader)
		{
			// Layout: a bone count, then for each bone a name followed by its position, scale and
			// rotation channels. A repeated bone name replaces the earlier channel.
			int boneCount = reader.ReadInt32();
			for (int i = 0; i < boneCount; ++i)
			{
				string boneName = reader.ReadString();
				_channelMap[boneName] = LoadTransformChannel(reader);
			}
		}

		/// <summary>
		/// Read in the sound data and mapping of sound to frame
		/// </summary>
		/// <param name="game">The game to use</param>
		/// <param name="reader">The reader to read in the data</param>
		private void ReadSoundData(Game game, BinaryReader reader)
		{
			int soundCount = reader.ReadInt32();
			List<SoundChannel> soundChannels = new List<SoundChannel>();
			// This map lives outside the per-channel loop, so a character mapped for an earlier
			// sound channel still resolves in later channels unless it is remapped.
			Dictionary<char, RandomValuePicker<Sound>> randomPickerMap = new Dictionary<char, RandomValuePicker<Sound>>();
			for (int i = 0; i < soundCount; ++i)
			{
				// Each channel first lists its mappings: a character, then a count of file names
				// whose sounds all go into one RandomValuePicker for that character.
				int mappingCount = reader.ReadInt32();
				for (int map = 0; map < mappingCount; ++map)
				{
					char mapKey = reader.ReadChar();
					RandomValuePicker<Sound> randomPicker = new RandomValuePicker<Sound>();
					int valueCount = reader.ReadInt32();
					for (int val = 0; val < valueCount; ++val)
					{
						string filename = reader.ReadString();
						randomPicker.Values.Add(game.ResourceManager.LoadSound(filename));
					}
					randomPickerMap[mapKey] = randomPicker;
				}
				SoundChannel sc = new SoundChannel();
				string soundString = reader.ReadString();
				// Each character of the string is one frame of 1/30 s. A mapped character sets a
				// key at that frame's time, and any other character only advances the time.
				// Example: with 'a' mapped, "--a" keys the picker at 2/30 s, about 0.067 s.
				TimeSpan currentTime = TimeSpan.Zero;
				//Foreach of the char in the large string created
				for (int cs = 0; cs < soundString.Length; ++cs)
				{
					char c = soundString[cs];
					RandomValuePicker<Sound> rvp;
					//If you can find file type with this char map, add it in
					if (randomPickerMap.TryGetValue(c, out rvp))
					{
						sc.SetKey((float)currentTime.TotalSeconds, rvp);
					}
					currentTime += TimeSpan.FromSeconds(1d / 30d);
				}
				soundChannels.Add(sc);
			}
			_soundChannels = soundChannels.ToArray();
		}

		/// <summary>
		/// Read in the event mapping data for this model
		/// </summary>
		/// <param name="game">The game to use</param>
		/// <param name="reader">The reader to read in the data</param>
		private void ReadEventData(Game game, BinaryReader reader)
		{
			int eventCount = reader.ReadInt32();
			// Layout: an event count, then one frame string per channel.
			_eventChannels = new EventChannel[eventCount];
			for (int i = 0; i < eventCount; ++i)
			{
				string eventString = reader.ReadString();
				EventChannel ec = new EventChannel();
				_eventChannels[i] = ec;
				TimeSpan currentTime = TimeSpan.Zero;
				//Foreach of the char in the large string created
				for (int cs = 0; cs < eventString.Length; ++cs)
				{
					char c = eventString[cs];
					// Any character other than '0' marks an event at that frame: "0010" adds one
					// key at 2/30 s, about 0.067 s.
					if (c != '0')
						ec.Keys.Add((float)currentTime.TotalSeconds);
					currentTime += TimeSpan.FromSeconds(1d / 30d);
				}
			}
		}
		/// <summary>
		/// Read in the image mapping and image data for this model
		/// </summary>
		/// <param name="game">The game to use</param>
		/// <param name="reader">The reader to read in the data</param>
		private void ReadImageData(Game game, BinaryReader reader)
		{
			int imageCount = reader.ReadInt32();
			// As with sounds, this character map is shared across bones, so earlier mappings stay
			// valid for later bones. The cast requires each loaded sprite to be a TextureElement.
			Dictionary<char, TextureElement> textureMap = new Dictionary<char, TextureElement>();
			for (int i = 0; i < imageCount; ++i)
			{
				string bone = reader.ReadString();
				int mappingCount = reader.ReadInt32();
				for (int map = 0; map < mappingCount; ++map)
				{
					char mapKey = reader.ReadChar();
					string filename = reader.ReadString();
					textureMap[mapKey] = (TextureElement)game.ResourceManager.LoadSprite(filename);
				}
				KeyValueChannel<TextureElement> tvc = new KeyValueChannel<TextureElement>();
				// Each bone's frame string comes after its mappings and is keyed at 30 frames per
				// second, just like the sound strings.
				string imageString = reader.ReadString();
				TimeSpan currentTime = TimeSpan.Zero;
				//Foreach of the char in the large string created
				for (int cs = 0; cs < imageString.Length; ++cs)
				{
					char c = imageString[cs];
					TextureElement te;
					//If you can find file type with this char map, add it in
					if (textureMap.TryGetValue(c, out te))
					{
						tvc.SetKey((float)currentTime.TotalSeconds, te);
					}
					currentTime += TimeSpan.FromSeconds(1d / 30d);
				}
				// A repeated bone name replaces the earlier texture channel.
				_textureChannelMap[bone] = tvc;
			}
		}

		/// <summary>
		/// Creates a transform channel from a file stream
		/// </summary>
		/// <param name="reader">The stream to read from</param>
		/// <returns>the transform channel</returns>
		private static TransformChannel LoadTransformChannel(BinaryReader reader)
		{
			TransformChannel tc = new TransformChannel();
			// The channel order within a bone is fixed: position, then scale, then rotation.
			tc.PositionChannel = LoadVector3Channel(reader);
			tc.ScaleChannel = LoadVector3Channel(reader);
			tc.RotationChannel = LoadQuaternionChannel(reader);
			return tc;
		}

		/// <summary>
		/// Loads a vector3 channel given a binary reader stream
		/// </summary>
		/// <param name="reader">The source of the data to read from</param>
		/// <returns>the vector3 channel</returns>
		private static Vector3Channel LoadVector3Channel(BinaryReader reader)
		{
			Vector3Channel vc = new Vector3Channel();
			// Layout: a keyframe count, then for each key a float time followed by the value.
			int keyframeCount = reader.ReadInt32();
			for (int i = 0; i < keyframeCount; ++i)
			{
				float time = reader.ReadSingle();
				Vector3 v = reader.ReadVector3();
				vc.SetKey(time, v);
			}
			return vc;
		}

		/// <summary>
		/// Loads the given quaternion channel based on a binary reader stream
		/// </summary>
		/// <param name="reader">The source of the data to load from</param>
		/// <returns>the quaternion channel</returns>
		private static QuaternionChannel LoadQuaternionChannel(BinaryReader reader)
		{
			QuaternionChannel qc = new QuaternionChannel();
			int keyframeCount = reader.ReadInt32();
			for (int i = 0; i < keyframeCount; ++i)
			{
				float time = reader.ReadSingle();
				Quaternion q = reader.ReadQuaternion();
				qc.SetKey(time, q);
			}
			return qc;
		}

		/// <summary>
		/// Clones this animation
		/// </summary>
		/// <returns>a clone of this animation</returns>
		public object Clone()
		{
			ModelAnimation ret = new ModelAnimation(_game);
			// The transform map, sound channels and texture map are the same objects as in this
			// animation, so a change to them shows in both. Event channels are cloned one by one,
			// so RegisterEvent on the copy attaches to the copy's own channel objects.
			ret._channelMap = _channelMap;
			ret._soundChannels = _soundChannels;
			ret._textureChannelMap = _textureChannelMap;
			ret._eventChannels = new EventChannel[_eventChannels.Length];
			for (int i = 0; i < _eventChannels.Length; i++)
				ret._eventChannels[i] = (EventChannel)_eventChannels[i].Clone();
			return ret;
		}
	}
}
