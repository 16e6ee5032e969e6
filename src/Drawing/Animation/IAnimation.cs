/*
 * Something that can set the state of a T for a time in seconds, over TotalTime seconds.
 */
namespace Eldenex.Drawing.Animation
{
	public interface IAnimation<T>
	{
		float TotalTime { get; }

		void SetValue(T value, float t);
	}
}
