/*
 * A list of key times at which Event is raised. DoEvents(t) raises it once for each key passed
 * since the time of the previous call: keys after that time and at or before t. When t goes back
 * (an animation looping to its start), every key up to t counts again.
 */
using System;
using System.Collections.Generic;

namespace Eldenex.Drawing.Animation
{
	public class EventChannel : ICloneable
	{
		private List<float> _keys = new List<float>();

		/// <summary>
		/// The key times in seconds.
		/// </summary>
		public List<float> Keys
		{
			get { return _keys; }
		}

		public event EventHandler Event;

		/// <summary>
		/// Time of the previous DoEvents; none yet, so keys at 0 fire on the first call.
		/// </summary>
		private float _lastTime = float.NegativeInfinity;

		public void DoEvents(float t)
		{
			if (t < _lastTime)
				_lastTime = float.NegativeInfinity;
			foreach (float key in _keys)
			{
				if (key > _lastTime && key <= t && Event != null)
					Event(this, EventArgs.Empty);
			}
			_lastTime = t;
		}

		/// <summary>
		/// A copy of the keys with no handlers attached, so handlers added to it stay its own.
		/// </summary>
		public object Clone()
		{
			EventChannel ret = new EventChannel();
			ret._keys.AddRange(_keys);
			return ret;
		}
	}
}
