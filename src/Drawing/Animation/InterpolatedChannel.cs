/*
 * A key channel that blends the two keys around a time with Lerp, by how far the time lies between
 * them. Before the first key it gives the first key's value, after the last the last key's.
 */
namespace Eldenex.Drawing.Animation
{
	public abstract class InterpolatedChannel<T> : KeyValueChannel<T>
	{
		public InterpolatedChannel() : base()
		{
		}

		public InterpolatedChannel(Key[] keys) : base(keys)
		{
		}

		protected abstract T Lerp(T v1, T v2, float t);

		public override T ComputeValue(float t)
		{
			int i = FindKeyBefore(t);
			Key before = Keys[i];
			if (t <= before.Time || i == Keys.Count - 1)
				return before.Value;
			Key after = Keys[i + 1];
			return Lerp(before.Value, after.Value, (t - before.Time) / (after.Time - before.Time));
		}
	}
}
