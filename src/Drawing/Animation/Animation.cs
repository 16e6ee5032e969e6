/*
 * The base animation: subclasses give their length in ActualAnimTime and apply a time in
 * SetLocalValue; TotalTime and SetValue hand straight to them.
 */
namespace Eldenex.Drawing.Animation
{
	public abstract class Animation<T> : IAnimation<T>
	{
		protected abstract float ActualAnimTime { get; }

		public abstract void SetLocalValue(T value, float t);

		public float TotalTime
		{
			get { return ActualAnimTime; }
		}

		public void SetValue(T value, float t)
		{
			SetLocalValue(value, t);
		}
	}
}
