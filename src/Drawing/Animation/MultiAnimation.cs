/*
 * Plays several animations on the same value at once. It lasts as long as the longest of them.
 */
using System;
using System.Collections.Generic;

namespace Eldenex.Drawing.Animation
{
	public class MultiAnimation<T> : Animation<T>
	{
		private List<IAnimation<T>> _animations = new List<IAnimation<T>>();

		public List<IAnimation<T>> Animations
		{
			get { return _animations; }
		}

		protected override float ActualAnimTime
		{
			get
			{
				float totalTime = 0;
				foreach (IAnimation<T> animation in _animations)
					totalTime = Math.Max(totalTime, animation.TotalTime);
				return totalTime;
			}
		}

		public override void SetLocalValue(T value, float t)
		{
			foreach (IAnimation<T> animation in _animations)
				animation.SetValue(value, t);
		}
	}
}
