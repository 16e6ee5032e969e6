/*
 * Loads a three-bone model and its animation from a pack built in memory, then ticks the model and
 * checks bone positions, the texture track, sounds and events, including the wrap at the
 * animation's end. Bytes and Joint write the pack's binary entries. Playing reads how many sounds
 * the sound system is playing, so that sound triggers can be counted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Eldenex.Drawing.Animation;
using Eldenex.Drawing.Drawing3D;
using Eldenex.IO;
using Eldenex.Media;
using Xunit;

namespace Eldenex.Tests
{
	public class ModelTests
	{
		/// <summary>Writes each value as BinaryWriter writes its type.</summary>
		static byte[] Bytes(params object[] values)
		{
			var stream = new MemoryStream();
			var w = new BinaryWriter(stream);
			foreach (object v in values)
			{
				// Strings are written length-prefixed, and anything that is not a string, int or
				// char, a double literal included, is written as a float.
				if (v is string) w.Write((string)v);
				else if (v is int) w.Write((int)v);
				else if (v is char) w.Write((char)v);
				else w.Write(Convert.ToSingle(v));
			}
			return stream.ToArray();
		}

		/// <summary>
		/// Each vertex is x, y, z, color -1, Tu, Tv; vertex 1 has Tu 1, which the test watches to
		/// see whether the UVs were mapped into a sprite.
		/// </summary>
		static object[] Joint(string name, string parent, string sprite, float x)
		{
			// One triangle with UVs across the whole sprite, then position, scale and rotation.
			return new object[] { name, parent, sprite, 3,
				0f, 0f, 0f, -1, 0f, 0f, 10f, 0f, 0f, -1, 1f, 0f, 0f, 10f, 0f, -1, 0f, 1f,
				1, 0, 1, 2, x, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, 1f };
		}

		static int Playing(SoundSystem sounds)
		{
			// Reads the private _playingSounds collection by reflection; a sound that the
			// animation starts raises its count.
			return ((ICollection)typeof(SoundSystem).GetField("_playingSounds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sounds)).Count;
		}

		[Fact]
		public void ModelPlaysAnimationLoadedFromThePack()
		{
			var page = new MemoryStream();
			new Bitmap(32, 16).Save(page, ImageFormat.Png);
			var model = new List<object> { "toy", 3, 3 };
			model.AddRange(Joint("body", "", "skin", 0));
			model.AddRange(Joint("arm", "body", "skin", 10));
			model.AddRange(Joint("hat", "arm", "", 5));
			string pack = TestSupport.Pack(new Dictionary<string, byte[]>
			{
				{ "page0.png", page.ToArray() },
				{ "textures.manifest", Bytes(1, "page0.png", 2,
					"skin", 0, 0, 0, 16, 16, 16, 16, 0, 0, "alt", 0, 16, 0, 16, 16, 16, 16, 16, 0) },
				{ "step.wav", TestSupport.Wav(1, 8000, 2, 800) },
				{ "toy.model", Bytes(model.ToArray()) },
				// Bone arm moves from x 10 to 20 over a second; the step sounds at frame 3, the arm
				// shows alt from frame 1, and an event fires at frame 4.
				{ "wave.anim", Bytes("wave", 2, 1, "arm", 2, 0f, 10f, 0f, 0f, 1f, 20f, 0f, 0f, 0, 0,
					1, 1, 'a', 1, "step.wav", "---a",
					1, "arm", 2, 'o', "skin", 'x', "alt", "ox",
					1, "00001") },
			});

			Form form;
			var game = new Game();
			game.Renderer = TestSupport.NewRenderer(out form);
			game.SoundSystem = new DXSoundSystem(form, TimeSpan.FromMilliseconds(100), new WaveFormat(1, 8000, 2));
			game.ResourceManager = new ResourceManager(game);
			game.ResourceManager.OpenResourceFile(pack);
			game.ResourceManager.LoadTextureManifest("textures.manifest");
			try
			{
				ModelEntity toy = game.ResourceManager.LoadModel("toy.model");
				var arm = (ModelEntity.JointEntity)toy.GetBone("arm");
				var body = (ModelEntity.JointEntity)toy.GetBone("body");
				var hat = (ModelEntity.JointEntity)toy.GetBone("hat");
				Assert.Contains(arm, body.Children);
				// Hat's world x adds up the chain: body 0, arm 10, hat 5.
				Assert.Equal(15, hat.LocalToWorld.M41);
				Assert.Null(hat.Texture);
				// Hat has no sprite, so its mesh keeps the raw UVs, while arm's UVs are mapped
				// into skin's UV space.
				Assert.Equal(1, hat.Mesh.Verticies[1].Tu);
				var skin = body.Texture;
				var alt = game.ResourceManager.LoadSprite("alt");
				Assert.Equal(skin.UVSpace.Right, arm.Mesh.Verticies[1].Tu, 4);

				ModelAnimation wave = game.ResourceManager.LoadAnimation("wave.anim");
				int events = 0;
				wave.RegisterEvent(delegate { events++; });
				toy.Animation = wave;
				body.SwitchTexture(alt);
				int sounds = Playing(game.SoundSystem);

				// At 0.05 s arm is at 10.5, so hat is at 15.5; this is past frame 1 of the texture
				// track but before the sound at frame 3, and body's earlier switch to alt does not
				// survive the tick.
				toy.Tick(game, TimeSpan.FromSeconds(0.05));
				Assert.Equal(15.5f, hat.LocalToWorld.M41, 3);
				Assert.Same(alt, arm.Texture);
				Assert.Equal(alt.UVSpace.Right, arm.Mesh.Verticies[1].Tu, 4);
				Assert.Same(skin, body.Texture);
				Assert.Equal(sounds, Playing(game.SoundSystem));
				Assert.Equal(0, events);

				// At 0.15 s the animation is past frames 3 and 4, so the sound starts and the
				// event fires once.
				toy.Tick(game, TimeSpan.FromSeconds(0.1));
				Assert.Equal(sounds + 1, Playing(game.SoundSystem));
				Assert.Equal(1, events);

				// The animation loops at its end: the sound and event fire again next time round.
				toy.Tick(game, TimeSpan.FromSeconds(0.87));
				// 1.02 s in all wraps to 0.02 s, so arm is at 10 + 10 × 0.02 = 10.2 and back on
				// frame 0's skin.
				Assert.Equal(10.2f, arm.LocalX, 3);
				Assert.Same(skin, arm.Texture);
				toy.Tick(game, TimeSpan.FromSeconds(0.13));
				Assert.Equal(sounds + 2, Playing(game.SoundSystem));
				Assert.Equal(2, events);

				// A second load is a clone: same bone channels, its own event handlers.
				ModelAnimation copy = game.ResourceManager.LoadAnimation("wave.anim");
				Assert.NotSame(wave, copy);
				int copyEvents = 0;
				copy.RegisterEvent(delegate { copyEvents++; });
				// Halfway through, arm moves to 15 and frame 4 is passed, which fires only the
				// copy's handler.
				copy.SetValue(toy, 0.5f);
				Assert.Equal(15, arm.LocalX, 3);
				Assert.Equal(1, copyEvents);
				Assert.Equal(2, events);
			}
			finally
			{
				// Placed in finally, so the sound system stops and the form closes even when an
				// assertion throws.
				game.SoundSystem.Shutdown();
				form.Close();
			}
		}
	}
}
