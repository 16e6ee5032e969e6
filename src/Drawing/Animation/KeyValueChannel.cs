/*
 * A channel of keys, each a time and a value, kept sorted by time. Its value at a time is the
 * value of the last key at or before that time (the first key's before it), held until the next
 * key: a step channel. InterpolatedChannel blends between keys instead.
 */
using System.Collections.Generic;

namespace Eldenex.Drawing.Animation
{
	public class KeyValueChannel<T> : AnimationChannel<T>
	{
		public class Key
		{
			public float Time { get; private set; }

			public T Value { get; set; }

			public Key(float time, T value)
			{
				Time = time;
				Value = value;
			}
		}

		private List<Key> _keys = new List<Key>();

		/// <summary>
		/// The keys, sorted by time.
		/// </summary>
		public List<Key> Keys
		{
			get { return _keys; }
		}

		public KeyValueChannel()
		{
		}

		public KeyValueChannel(Key[] keys)
		{
			foreach (Key key in keys)
				SetKey(key.Time, key.Value);
		}

		/// <summary>
		/// Adds a key in time order; a key already at that time gets the new value.
		/// </summary>
		public void SetKey(float time, T value)
		{
			int i = 0;
			while (i < _keys.Count && _keys[i].Time < time)
				i++;
			if (i < _keys.Count && _keys[i].Time == time)
				_keys[i].Value = value;
			else
				_keys.Insert(i, new Key(time, value));
		}

		/// <summary>
		/// The index of the last key at or before t, or 0 when t precedes the first key.
		/// </summary>
		public int FindKeyBefore(float t)
		{
			int i = 0;
			while (i + 1 < _keys.Count && _keys[i + 1].Time <= t)
				i++;
			return i;
		}

		/// <summary>
		/// The time of the last key, or 0 with no keys.
		/// </summary>
		public override float TotalTime
		{
			get { return _keys.Count == 0 ? 0 : _keys[_keys.Count - 1].Time; }
		}

		public override T ComputeValue(float t)
		{
			return _keys[FindKeyBefore(t)].Value;
		}
	}
}
