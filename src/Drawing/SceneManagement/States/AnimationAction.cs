/*
 * Runs an entity animation as a state. OnStart rewinds the clock to StartTime, and each tick
 * advances the clock by deltaT and applies the animation at that time in seconds. Complete turns
 * true once the clock has passed the animation's total time.
 */
using System;
using Eldenex.Drawing.SceneManagement;

namespace Eldenex.Drawing.SceneManagement.States
{
	/// <summary>
	/// plays back an animation.  the action can be given a start time in the animation.
	/// Used to run transitions on entities.
	/// </summary>
	public class AnimationAction : State
	{
		/// <summary>
		/// Think of this animation as a closure in javascript.
		/// It is an object we can create when our action is being setup,
		/// and the OnStart method can make some action-specific decisions like what values we're going to set to.
		/// </summary>
		public Animation.IAnimation<Entity> Animation
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the current time of the animation.
		/// Advances with each tick until it passes the end of the animationn
		/// </summary>
		private TimeSpan CurrentTime
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the StartTime of the animation.
		/// Sets the CurrentTime of this action to StartTime after its setup
		/// </summary>
		public TimeSpan StartTime
		{
			get;
			set;
		}

		/// <summary>
		/// Returns if the animation has time passed the animation totaltime.
		/// </summary>
		public override bool Complete
		{
			get
			{
				// The test is strictly greater than. With a total time of 2 s, the tick that lands
				// exactly on 2.0 s still applies the final value, and only the next tick
				// completes.
				return (CurrentTime.TotalSeconds >
					Animation.TotalTime);
			}
		}

		/// <summary>
		/// Sets the current time to start time (so the animation can start in the middle)
		/// </summary>
		/// <param name="actor">The actor we're animating</param>
		protected override void OnStart(Entity actor)
		{
			CurrentTime = StartTime;
			base.OnStart(actor);
		}

		/// <summary>
		/// Advances the current time of animation
		/// </summary>
		/// <param name="actor">The actor we're animating</param>
		protected override void OnTick(Game game, Entity actor, TimeSpan deltaT)
		{
			// The clock advances before sampling, so the first applied time is StartTime plus the
			// first deltaT, not StartTime itself.
			CurrentTime += deltaT;
			Animation.SetValue(actor, (float)CurrentTime.TotalSeconds);
			base.OnTick(game, actor, deltaT);
		}

		/// <summary>
		/// Create a new AnimationAction
		/// </summary>
		/// <param name="animation">The animation to animate</param>
		public AnimationAction(Animation.IAnimation<Entity> animation)
		{
			// StartTime defaults to zero, so the animation plays from its beginning unless
			// StartTime is changed before OnStart.
			StartTime = TimeSpan.Zero;
			Animation = animation;
		}
	}
}
