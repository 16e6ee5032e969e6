/*
 * The base of all channels: a value that changes over time, sampled at a time in seconds.
 */
namespace Eldenex.Drawing.Animation
{
	public abstract class AnimationChannel<T>
	{
		/// <summary>
		/// The time in seconds at which the channel stops changing.
		/// </summary>
		public abstract float TotalTime { get; }

		public abstract T ComputeValue(float t);
	}
}
