/*
 * Ticks entities through queued states using the SceneGraphTest helpers. It covers colour and
 * alpha transitions, instant actions, timed states that hold the queue, waits and proxies across
 * entities, and animation and scale actions. Queue adds states in order, and the tests check that
 * later states wait for earlier ones to finish.
 */
using System;
using System.Drawing;
using Eldenex.Drawing;
using Eldenex.Drawing.Animation;
using Eldenex.Drawing.SceneManagement;
using Eldenex.Drawing.SceneManagement.States;
using Microsoft.DirectX;
using Xunit;

namespace Eldenex.Tests
{
	public class StateTests : SceneGraphTest
	{
		class Wait : TimedState
		{
			/// <summary>
			/// A one-second TimedState with no effect of its own, used to hold the queue.
			/// </summary>
			protected override TimeSpan TotalTime => S(1);
		}

		Entity Queue(Entity e, params State[] states)
		{
			foreach (State s in states)
				e.AddState(s);
			return e;
		}

		[Fact]
		public void TransitionsFadeTheEntityAndItsChildren()
		{
			var e = new Entity { EntityColor = Color.FromArgb(255, 10, 20, 30) };
			var c = new Entity { EntityColor = Color.FromArgb(100, 200, 0, 0) };
			e.Children.Add(c);
			var fade = new AlphaTransitionState(55, S(1), true);
			Queue(e, fade);
			Run(e, 0.5);
			// Halfway through a fade from 255 to 55 the alpha is 155. The child goes from 100
			// toward 55, reaching 77.5, stored as 77.
			Assert.Equal(Color.FromArgb(155, 10, 20, 30), e.EntityColor);
			Assert.Equal(Color.FromArgb(77, 200, 0, 0), c.EntityColor);
			Run(e, 0.6);
			// Only alpha changes; the child's RGB stays.
			Assert.Equal(Color.FromArgb(55, 200, 0, 0), c.EntityColor);

			Color end = Color.FromArgb(255, 110, 120, 0);
			Queue(e, new ColorTransitionState(end, S(2), true));
			Run(e, 1);
			// Halfway through 2 s from (55,10,20,30) to (255,110,120,0) gives (155,60,70,15). The
			// child, starting at (55,200,0,0), gets (155,155,60,0).
			Assert.Equal(Color.FromArgb(155, 60, 70, 15), e.EntityColor);
			Assert.Equal(Color.FromArgb(155, 155, 60, 0), c.EntityColor);
			Run(e, 1, 0.1);
			Assert.Equal(end, e.EntityColor);
			Assert.Equal(end, c.EntityColor);

			// Without the flag the children keep their colours.
			Color black = Color.FromArgb(255, 0, 0, 0);
			Queue(e, new AlphaTransitionState(0, S(1)), new ColorTransitionState(black, S(1)));
			Run(e, 2, 2);
			Assert.Equal(black, e.EntityColor);
			Assert.Equal(end, c.EntityColor);
			// Started again, the same fade takes the children's colours anew.
			Queue(e, fade);
			Run(e, 0.5);
			// The reused fade starts from the child's current alpha of 255, so halfway to 55 gives
			// 155.
			Assert.Equal(Color.FromArgb(155, 110, 120, 0), c.EntityColor);
		}

		[Fact]
		public void InstantActionsApplyWhenStarted()
		{
			var target = new Probe("t", Log, 10, 20, 40, 60);
			Entity at(State s)
			{
				var x = new Entity();
				x.LocalLocation = V(1, 2, 3);
				Run(Queue(x, s), 0);
				return x;
			}
			// x starts at (1,2,3). Each AppearAtAction sets X and Y and keeps Z at 3.
			Near(V(7, 8, 3), at(new AppearAtAction(7, 8)).LocalLocation);
			// The target box spans x 10 to 50 and y 20 to 80. The default spot is its horizontal
			// middle on the bottom edge; CENTER is its middle.
			Near(V(30, 80, 3), at(new AppearAtAction(target)).LocalLocation);
			Near(V(30, 50, 3), at(new AppearAtAction(target, AppearAtAction.AppearSpot.CENTER)).LocalLocation);

			var e = new SpriteEntity();
			var sprite = new Sprite(null, new Rectangle(0, 0, 4, 4), new Size(4, 4), Point.Empty, "x");
			Matrix m = Matrix.Scaling(2, 2, 1);
			Entity seen = null;
			Queue(e, new CallbackAction(() => Log.Add("called")), new CallbackAction(x => seen = x, target),
				new ColorAction(Color.Red), new ImageState(sprite), new TransformAction(m), new VisibilityAction(false));
			// All six instant actions apply within one zero-length run.
			Run(e, 0);
			Assert.Equal(new[] { "called" }, Log);
			Assert.Same(target, seen);
			Assert.Equal(Color.Red, e.EntityColor);
			Assert.Same(sprite, e.Sprite);
			Assert.Equal(m, e.LocalToParent);
			Assert.False(e.Visible);
		}

		[Fact]
		public void TimedStatesHoldTheQueueUntilComplete()
		{
			var e = Queue(new Entity(), new Wait(), new ColorAction(Color.Red));
			Run(e, 0.6, 0.4);
			Assert.Equal(Color.White, e.EntityColor);
			Run(e, 0.01);
			// The red ColorAction stays blocked until the one-second wait completes; the extra
			// 0.01 s releases it.
			Assert.Equal(Color.Red, e.EntityColor);

			// Translate adds its share each tick; together with a wait they end with the longer.
			var multi = new MultiAction();
			multi.Actions.Add(new TranslateAction(V(4, 0), S(1)));
			multi.Actions.Add(new Wait());
			e = Queue(new Entity(), new TranslateAction(V(10, 0), S(2)), multi, new ColorAction(Color.Red));
			Run(e, 0.5);
			Assert.Equal(2.5f, e.LocalX, 4);
			Run(e, 1.6);
			// Running past the 2 s end stops at 10 rather than overshooting.
			Assert.Equal(10f, e.LocalX, 4);
			Run(e, 1);
			Assert.Equal(14f, e.LocalX, 4);
			Assert.Equal(Color.White, e.EntityColor);
			Run(e, 0.5);
			Assert.Equal(14f, e.LocalX, 4);
			Assert.Equal(Color.Red, e.EntityColor);
		}

		[Fact]
		public void WaitsAndProxiesFollowStatesOfOtherEntities()
		{
			var other = new Entity();
			var wait = new Wait();
			var started = new ColorAction(Color.Blue);
			Queue(other, wait, started);
			var e = Queue(new Entity(), new WaitForStartState(started), new ColorAction(Color.Red),
				new WaitForState(new State[] { wait }), new ColorAction(Color.Green),
				new ProxyState(other, new TranslateAction(V(6, 0), S(1))), new ColorAction(Color.Black));
			Run(e, 0);
			Run(other, 1);
			Run(e, 0);
			Assert.Equal(Color.White, e.EntityColor);
			Run(other, 0.1);
			Run(e, 0);
			// Once other's ColorAction starts, e passes red and the already satisfied wait in one
			// run, reaching green and starting the proxy.
			Assert.Equal(Color.Green, e.EntityColor);
			Assert.Equal(Color.Blue, other.EntityColor);
			Run(e, 0.5);
			Assert.Equal(3f, other.LocalX, 4);
			// The proxy moves other on e's ticks and leaves e in place; half of 6 is 3.
			Assert.Equal(0f, e.LocalX);
			Run(e, 0.5);
			Assert.Equal(Color.Black, e.EntityColor);
		}

		[Fact]
		public void AnimationActionsPlayAndScale()
		{
			var move = new TransformAnimation<Entity>();
			move.Channel.PositionChannel.SetKey(0, V(0, 0));
			move.Channel.PositionChannel.SetKey(2, V(20, 0));
			var e = Queue(new Entity(), new AnimationAction(move) { StartTime = S(1) }, new ColorAction(Color.Red));
			Run(e, 0.5);
			// StartTime puts the animation at 1.5 s after half a second, which is 15 on the line
			// from 0 to 20 over 2 s.
			Assert.Equal(15f, e.LocalX, 4);
			Run(e, 0.5);
			Assert.Equal(20f, e.LocalX, 4);
			Assert.Equal(Color.White, e.EntityColor);
			Run(e, 0.01);
			Assert.Equal(Color.Red, e.EntityColor);

			// Measured unscaled against a 40 by 40 target: height 20 gives 2, width 10 gives 4.
			var target = new Probe("t", Log, 0, 0, 40, 40);
			foreach (ScaleType type in new[] { ScaleType.Height, ScaleType.Width })
			{
				var actor = new Probe("a", Log, 0, 0, 10, 20) { LocalToParent = Matrix.Scaling(3, 3, 1) * Matrix.Translation(7, 0, 0) };
				float f = type == ScaleType.Height ? 2 : 4;
				Run(Queue(actor, new ScaleToEntityAction(target, type, 2)), 1);
				// Halfway through the 2 s action the scale is midway from 3 to f, and the
				// translation stays 7.
				Near(V((3 + f) / 2, (3 + f) / 2, 1), actor.LocalScale);
				Assert.Equal(7f, actor.LocalX, 4);
				Run(actor, 1.1);
				Near(V(f, f, 1), actor.LocalScale);
				actor.AddState(new ScaleToEntityAction(target, type) { StartTime = S(0.25) });
				// The new action takes its start scale when it begins, so resetting to identity
				// first makes it scale from 1.
				actor.LocalToParent = Matrix.Identity;
				Run(actor, 0.25);
				Near(V((1 + f) / 2, (1 + f) / 2, 1), actor.LocalScale);
			}
		}
	}
}
