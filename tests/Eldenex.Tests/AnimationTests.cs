/*
 * Checks the animation channels and ScaleToAction against worked numbers. Keyed vectors, floats,
 * colors, quaternions and discrete values are sampled before, between and after their keys. A
 * transform channel is built from position, scale and rotation keys. Sound and event channels are
 * driven through a sequence of times and their effects counted. Each test builds its own objects,
 * so no test depends on another's state.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Eldenex.Collections;
using Eldenex.Drawing.Animation;
using Eldenex.Drawing.SceneManagement;
using Eldenex.Drawing.SceneManagement.States;
using Eldenex.Media;
using Xunit;

namespace Eldenex.Tests
{
	public class AnimationTests
	{
		static void Near(float expected, float actual)
		{
			// Compares to three decimal places, so float rounding from interpolation and
			// trigonometry does not fail the checks.
			Assert.Equal(expected, actual, 3);
		}

		static void Near(Vector3 expected, Vector3 actual)
		{
			Near(expected.X, actual.X);
			Near(expected.Y, actual.Y);
			Near(expected.Z, actual.Z);
		}

		[Fact]
		public void KeyChannelsInterpolateStepAndHoldAtTheEnds()
		{
			// Keys set out of order are kept sorted; a key at the same time replaces the value.
			var v = new Vector3Channel();
			v.SetKey(3, new Vector3(4, 8, 0));
			v.SetKey(1, new Vector3(9, 9, 9));
			v.SetKey(1, new Vector3(0, 0, 0));
			Assert.Equal(2, v.Keys.Count);
			// Time 0 is before the first key and holds (0,0,0). Time 2 is halfway from key 1 to
			// key 3, giving (0,0,0) + 0.5 * (4,8,0) = (2,4,0). Time 5 is past the last key and
			// holds (4,8,0). TotalTime is the last key's time, 3.
			Near(new Vector3(0, 0, 0), v.ComputeValue(0));
			Near(new Vector3(2, 4, 0), v.ComputeValue(2));
			Near(new Vector3(4, 8, 0), v.ComputeValue(5));
			Assert.Equal(3, v.TotalTime);

			var f = new FloatChannel();
			f.SetKey(0, 10);
			f.SetKey(2, 20);
			f.SetKey(4, 0);
			// Time 1 is halfway from 10 to 20, giving 15. Time 3.5 is three quarters of the way
			// from 20 down to 0, giving 5. Time 9 holds the last value.
			Near(15, f.ComputeValue(1));
			Near(5, f.ComputeValue(3.5f));
			Near(0, f.ComputeValue(9));

			var c = new ColorChannel();
			c.SetKey(0, Color.FromArgb(255, 0, 0, 0));
			c.SetKey(1, Color.FromArgb(255, 255, 100, 0));
			// Halfway from 0 to 255 is 127.5, and the expected red is 127, so the component is
			// truncated rather than rounded.
			Assert.Equal(Color.FromArgb(255, 127, 50, 0), c.ComputeValue(0.5f));
			Assert.Equal(Color.FromArgb(255, 255, 100, 0), c.ComputeValue(2));

			// A quarter turn about Z halfway is an eighth turn.
			var q = new QuaternionChannel();
			q.SetKey(0, new Quaternion(0, 0, 0, 1));
			q.SetKey(2, Quaternion.RotationAxis(new Vector3(0, 0, 1), (float)Math.PI / 2));
			Quaternion half = q.ComputeValue(1);
			// Halfway along a quarter turn is a rotation of pi/4, so Z = sin(pi/8) and W =
			// cos(pi/8). Time -1 holds the first, identity key, whose W is 1.
			Near((float)Math.Sin(Math.PI / 8), half.Z);
			Near((float)Math.Cos(Math.PI / 8), half.W);
			Near(1, q.ComputeValue(-1).W);

			// The keys are passed out of order. A key's value holds from its time until the next
			// key, and the first value also holds before its key.
			var s = new KeyValueChannel<string>(new[] { new KeyValueChannel<string>.Key(1, "b"), new KeyValueChannel<string>.Key(0, "a") });
			Assert.Equal("a", s.ComputeValue(-1));
			Assert.Equal("a", s.ComputeValue(0.99f));
			Assert.Equal("b", s.ComputeValue(1));
			Assert.Equal("b", s.ComputeValue(7));
		}

		[Fact]
		public void TransformChannelScalesRotatesThenTranslatesAndSkipsEmptyChannels()
		{
			var t = new TransformChannel();
			t.PositionChannel.SetKey(0, new Vector3(10, 0, 0));
			// With only a position key, the transform is a pure translation: (1,1,0) moves to
			// (11,1,0).
			Near(new Vector3(11, 1, 0), Vector3.TransformCoordinate(new Vector3(1, 1, 0), t.ComputeValue(0)));

			t.ScaleChannel.SetKey(5, new Vector3(2, 2, 2));
			t.RotationChannel.SetKey(3, Quaternion.RotationAxis(new Vector3(0, 0, 1), (float)Math.PI / 2));
			Assert.Equal(5, t.TotalTime);
			// At time 0 each channel holds its only key. Scaling (1,0,0) by 2 gives (2,0,0), the
			// quarter turn about Z gives (0,2,0), and the translation gives (10,2,0).
			Near(new Vector3(10, 2, 0), Vector3.TransformCoordinate(new Vector3(1, 0, 0), t.ComputeValue(0)));
		}

		/// <summary>
		/// Counts Clone calls; the test uses that count as the number of times a key's sound is
		/// played.
		/// </summary>
		class CountedSound : NullSound
		{
			public int Plays;

			public override Sound Clone()
			{
				Plays++;
				return base.Clone();
			}
		}

		[Fact]
		public void SoundChannelPlaysEachKeyOnceGoingForwardAndAgainAfterGoingBack()
		{
			var sound = new CountedSound();
			var picker = new RandomValuePicker<Sound>();
			picker.Values.Add(sound);
			var channel = new SoundChannel();
			channel.SetKey(0.5f, picker);
			channel.SetKey(1, picker);

			// 0.6 passes the 0.5 key (1) and 1.5 passes the 1 key (2). Going back to 0.6 plays the
			// 0.5 key again (3). Going back to 0.1 and then reaching exactly 0.5 plays it a fourth
			// time.
			float[] times = { 0.2f, 0.6f, 0.7f, 0.9f, 1.5f, 3, 0.6f, 0.1f, 0.5f };
			int[] plays = { 0, 1, 1, 1, 2, 2, 3, 3, 4 };
			for (int i = 0; i < times.Length; i++)
			{
				channel.DoSounds(times[i]);
				Assert.Equal(plays[i], sound.Plays);
			}
		}

		[Fact]
		public void EventChannelRaisesOncePerKeyPassedAndCloneKeepsItsOwnHandlers()
		{
			var channel = new EventChannel();
			channel.Keys.AddRange(new float[] { 0, 0.5f, 1 });
			int raised = 0, cloneRaised = 0;
			channel.Event += delegate { raised++; };
			var clone = (EventChannel)channel.Clone();
			clone.Event += delegate { cloneRaised++; };

			// 0.6 passes keys 0 and 0.5 (2); repeating 0.6 passes none; 2 passes key 1 (3); going
			// back to 0.2 raises key 0 again (4). The clone has its own handlers and its own
			// progress, so its call at 1 raises all three keys.
			channel.DoEvents(0.6f);
			Assert.Equal(2, raised);
			channel.DoEvents(0.6f);
			Assert.Equal(2, raised);
			channel.DoEvents(2);
			Assert.Equal(3, raised);
			channel.DoEvents(0.2f);
			Assert.Equal(4, raised);
			Assert.Equal(0, cloneRaised);

			clone.DoEvents(1);
			Assert.Equal(3, cloneRaised);
			Assert.Equal(4, raised);
		}

		[Fact]
		public void ScaleToActionAnimatesTheEntityTransformOverTime()
		{
			var entity = new Entity();
			entity.LocalLocation = new Vector3(5, 6, 0);
			var action = new ScaleToAction(new Vector3(3, 3, 1), 2);
			entity.AddState(action);

			// The scale goes from (1,1,1) to (3,3,1) over 2 seconds, so after 1 second it is
			// halfway, (2,2,1), and the location is untouched. The action is not yet complete at
			// exactly 2 seconds; it completes on the next tick.
			entity.Tick(null, TimeSpan.FromSeconds(1));
			Near(new Vector3(2, 2, 1), entity.LocalScale);
			Near(new Vector3(5, 6, 0), entity.LocalLocation);
			entity.Tick(null, TimeSpan.FromSeconds(1));
			Near(new Vector3(3, 3, 1), entity.LocalScale);
			Assert.False(action.Complete);
			entity.Tick(null, TimeSpan.FromSeconds(1));
			Assert.True(action.Complete);
			var late = new Entity();
			// StartTime counts as time already elapsed: 0.5 + 0.25 s is 0.75 of the 1-second
			// scale, giving 1 + 0.75 * 2 = 2.5.
			late.AddState(new ScaleToAction(new Vector3(3, 3, 1), 1) { StartTime = TimeSpan.FromSeconds(0.5) });
			late.Tick(null, TimeSpan.FromMilliseconds(250));
			Near(new Vector3(2.5f, 2.5f, 1), late.LocalScale);

			// A multi-animation lasts as long as its longest part and applies each in turn.
			var longer = new TransformAnimation<Entity>();
			longer.Channel.PositionChannel.SetKey(4, new Vector3(1, 2, 3));
			action.Animations.Animations.Add(longer);
			Assert.Equal(4, action.Animations.TotalTime);
			action.Animations.SetValue(entity, 1);
			Near(new Vector3(1, 1, 1), entity.LocalScale);
			// The added position animation has a single key, so it holds (1,2,3) at any time.
			Near(new Vector3(1, 2, 3), entity.LocalLocation);
		}
	}
}
