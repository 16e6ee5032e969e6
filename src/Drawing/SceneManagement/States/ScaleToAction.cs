/*
 * Scales an entity from the scale it has when the action starts to EndScale over Time seconds. It
 * does this by adding a transform animation to the multi-animation that the base AnimationAction
 * plays.
 */
using System;
using Eldenex.Drawing.SceneManagement;
using Microsoft.DirectX;
using Eldenex.Drawing.Animation;

namespace Eldenex.Drawing.SceneManagement.States
{
	/// <summary>
	/// Scales an entity toward a specified scale
	/// </summary>
	public class ScaleToAction : AnimationAction
	{
		#region Public Properties
		/// <summary>
		/// Gets or sets the scale to transition to
		/// </summary>
		public Microsoft.DirectX.Vector3 EndScale { get; set; }

		/// <summary>
		/// Gets or sets the amount of time to get to the end scale
		/// </summary>
		public float Time { get; set; }

		/// <summary>
		/// Gets the multianimation for the actor
		/// </summary>
		public MultiAnimation<Entity> Animations
		{ get { return (MultiAnimation<Entity>)base.Animation; } }

		#endregion

		/// <summary>
		/// Create a new Action with a new multianimation
		/// </summary>
		/// <param name="endScale">The endscale to transition to</param>
		/// <param name="tTime">The amount of time the transition will take</param>
		public ScaleToAction(Microsoft.DirectX.Vector3 endScale, float tTime)
			: base(new MultiAnimation<Entity>())
		{
			Time = tTime;
			EndScale = endScale;
		}

		/// <summary>
		/// Create a new action with a new multianimation
		/// </summary>
		/// <param name="endScale">The endscale to transition to</param>
		public ScaleToAction(Microsoft.DirectX.Vector3 endScale)
			: base(new MultiAnimation<Entity>())
		{
			EndScale = endScale;
			// Without a given duration, the transition takes one second of animation time.
			Time = 1.0f;
		}

		/// <summary>
		/// Add an animation
		/// </summary>
		/// <param name="actor">the entity to add an animation to</param>
		protected override void OnStart(Entity actor)
		{
			//compute a transform animation that scales us to the end scale
			TransformAnimation<Entity> transform = new TransformAnimation<Entity>();
			//Scale from the current scale to the end scale
			transform.Channel.ScaleChannel.SetKey(0.0f, actor.LocalScale);
			// The start key reads actor.LocalScale when the action starts, not when it was built,
			// so the scaling begins from the entity's size at that moment. Time is in seconds
			// because AnimationAction samples with TotalSeconds.
			transform.Channel.ScaleChannel.SetKey(Time, EndScale);
			//Keep the current for position
			transform.Channel.PositionChannel.SetKey(0.0f, actor.LocalLocation);
			Animations.Animations.Add(transform);
			base.OnStart(actor);
		}
	}
}
