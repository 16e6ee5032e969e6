/*
 * Animates an actor's scale so that its screen bounding box matches a target entity's height or
 * width. On start it measures the actor with an identity local-to-parent transform, then restores
 * that transform. It then computes a uniform factor and adds an animation from the current scale
 * to that factor over TimeToScale.
 */
using System.Drawing;
using Eldenex.Drawing.Animation;
using Microsoft.DirectX;

namespace Eldenex.Drawing.SceneManagement.States
{
	public class ScaleToEntityAction : AnimationAction
	{
		public Entity TargetEntity {
			get;
			set;
		}
		
		public MultiAnimation<Entity> Animations {
			get {
				return (MultiAnimation<Entity>) this.Animation;
			}
		}
		
        public const int ScaleWidth = 0;
	    public  const int ScaleHeight = 1;
		private ScaleType ScaleType = ScaleType.Height;
        /// <summary>
        /// Stays at 1 when the constructor without a duration is used.
        /// </summary>
        private float TimeToScale = 1.0f;

		public ScaleToEntityAction(Entity target, ScaleType nScaleType, float tTime) : base(new MultiAnimation<Entity>())
		{
			ScaleType = nScaleType;
			this.TargetEntity = target;
			this.TimeToScale = tTime;
		}
		
		public ScaleToEntityAction(Entity target, ScaleType nScaleType) : base (new MultiAnimation<Entity>())
		{
			ScaleType = nScaleType;
			this.TargetEntity = target;
		}
		
		protected override void OnStart(Entity actor)
		{
			Vector3 scaleVector = new Vector3(1.0f, 1.0f, 1.0f);
			
			// Any other scale type leaves the factor at 1, so the animation returns the actor to
			// unit scale.
			if (this.ScaleType == ScaleType.Height)
			{
				Box3F screenBoundingBox = TargetEntity.ScreenBoundingBox;
                Matrix prevLocalToParent = actor.LocalToParent;
                // Measuring with identity gives the actor's unscaled size, so the factor is
                // absolute rather than relative to its current scale.
                actor.LocalToParent = Matrix.Identity;
                /*
				 *Technically, this calculation is not correct.  This is because the bounding box calculation
				 * does not take into account the z-Order.  I changed the local to parent to identity when if for
				 * the rotation, but we will leave it for now.
				 */
				Size3 dimensions = actor.ScreenBoundingBox.Size;
				actor.LocalToParent = prevLocalToParent;
				
				// A target 200 high and an unscaled actor 50 high give a factor of 4 on x and y,
				// with z kept at 1. A zero actor height makes the float division give infinity or
				// NaN.
				float scale = (screenBoundingBox.Height/ dimensions.Height);
				scaleVector = new Vector3(scale, scale, 1);
			}
			else if (this.ScaleType == ScaleType.Width)
			{
				Box3F targetScreenBox = TargetEntity.ScreenBoundingBox;
				Matrix prevLocalToParent = actor.LocalToParent;
				actor.LocalToParent = Matrix.Identity;
				Size3 dimensions = actor.ScreenBoundingBox.Size;
				actor.LocalToParent = prevLocalToParent;
				
				float scale = (targetScreenBox.Width / dimensions.Width);
				scaleVector = new Vector3(scale, scale, 1.0f);
			}
			
            TransformAnimation<Entity> anim = new TransformAnimation<Entity>();
            anim.Channel.ScaleChannel.SetKey(0, actor.LocalScale);
            anim.Channel.ScaleChannel.SetKey(TimeToScale, scaleVector);
            // Only a time-zero position key is set, holding the current location.
            anim.Channel.PositionChannel.SetKey(0, actor.LocalLocation);
			
			// Appended to the multi-animation that was given to the base constructor.
			Animations.Animations.Add(anim);
			base.OnStart(actor);
		}
	}
}
