/*
 * Animates an entity's LocalToParent with a transform channel.
 */
using Eldenex.Drawing.SceneManagement;

namespace Eldenex.Drawing.Animation
{
	/// <summary>
	/// Sets an entity's LocalToParent to its channel's transform at a time, and lasts as long as
	/// that channel.
	/// </summary>
	public class TransformAnimation<T> : Animation<T> where T : Entity
	{
		private TransformChannel _channel = new TransformChannel();

		public TransformChannel Channel
		{
			get { return _channel; }
		}

		protected override float ActualAnimTime
		{
			get { return _channel.TotalTime; }
		}

		public override void SetLocalValue(T value, float t)
		{
			// Replaces the whole matrix, so the entity and its descendants get OnDirty.
			value.LocalToParent = _channel.ComputeValue(t);
		}
	}
}
