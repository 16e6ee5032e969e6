/*
 * Fades an entity, and optionally its direct children, from the alpha they have at start to a
 * fixed alpha over a given time, keeping each color's red, green and blue. OnStart captures the
 * start and end colors, and each tick blends them by the fraction of time elapsed. Complete turns
 * true once the elapsed time exceeds the duration.
 */
using System;
using System.Collections.Generic;
using Eldenex.Drawing.SceneManagement;
using System.Drawing;

namespace Eldenex.Drawing.SceneManagement.States
{
	/// <summary>
	/// Changes the alpha of a target entity to a target value over a specfied number of milliseconds
	/// </summary>
	public class AlphaTransitionState : State
	{
		/// <summary>
		/// The starting color of the Entity
		/// </summary>
		private System.Drawing.Color _startColor;

		/// <summary>
		/// The ending color of the entity
		/// </summary>
		private System.Drawing.Color _endColor;

		/// <summary>
		/// The final alpha to end at, from 0, (transparent) to 255 (Opaque)
		/// </summary>
		private int _endAlpha;

		/// <summary>
		/// The time until the animation is complete
		/// </summary>
		private TimeSpan _endTime;

		/// <summary>
		/// The time elapsed since the animation started
		/// </summary>
		private TimeSpan _elapsedTime;

		/// <summary>
		/// Create a new Alpha Transition State
		/// </summary>
		/// <param name="endAlpha">int target alpha value 0-255</param>
		/// <param name="time">The amount of time for the transition to take</param>
		public AlphaTransitionState(int endAlpha, TimeSpan time)
		{
			_endAlpha = endAlpha;
			_endTime = time;
			_applyToChildren = false;
		}
		/// <summary>
		/// Stores whether to pass the color to children when its over.
		/// </summary>
		private bool _applyToChildren;

		private List<Color> _childrenStartColor = new List<Color>();
		private List<Color> _childrenEndColor = new List<Color>();

		/// <summary>
		/// overriden constructor to also allow a color to be passed down to children
		/// </summary>
		/// <param name="endAlpha">int target alpha value 0-255</param>
		/// <param name="time">The amount of time for the transition to take</param>
		/// <param name="applyToChildren">if true, applies the color over the same period to the Entity's children too</param>
		public AlphaTransitionState(int endAlpha, TimeSpan time, bool applyToChildren)
		{
			_endAlpha = endAlpha;
			_endTime = time;
			_applyToChildren = applyToChildren;
		}

		/// <summary>
		/// Gets if the timer is up and duration is over
		/// </summary>
		public override bool Complete
		{
			get { return _elapsedTime.TotalMilliseconds > _endTime.TotalMilliseconds; }
		}

		protected override void OnTick(Game game, Entity actor, TimeSpan deltaT)
		{
			_elapsedTime += deltaT;

			float time = 1.0f;
			// A zero or negative duration skips the division and applies the end color on the
			// first tick. Otherwise 250 ms into a 1000 ms fade gives 0.25, and the value is
			// clamped at 1.
			if (_endTime > TimeSpan.Zero)
			{
				time = (float)(_elapsedTime.TotalMilliseconds / _endTime.TotalMilliseconds);
			}
			if (time > 1.0f) 
				time = 1.0f;

			actor.EntityColor = DrawingTools.BlendColors(_startColor, _endColor, time);

			if (_applyToChildren)
			{
				// Child colors are matched by position, so the children must be the same ones, in
				// the same order, as when OnStart captured them. The i++ reads index i, and i - 1
				// then reads that same index.
				int i = 0;
				foreach (Entity child in actor.Children)
				{
					child.EntityColor = DrawingTools.BlendColors(
						_childrenStartColor[i ++],
						_childrenEndColor[i - 1],
						time);
				}
			}
			base.OnTick(game, actor, deltaT);
		}

		protected override void OnStart(Entity actor)
		{
			_elapsedTime = TimeSpan.Zero;
			// Casting the entity's nullable color throws InvalidOperationException when it has no
			// value. The actor, and each child when applyToChildren is set, must therefore have a
			// color.
			_startColor = (Color)actor.EntityColor;
			// Only alpha changes; red, green and blue are copied from the start color.
			_endColor = Color.FromArgb(_endAlpha,
				_startColor.R,
				_startColor.G,
				_startColor.B);

			if (_applyToChildren)
			{
				_childrenStartColor.Clear();
				_childrenEndColor.Clear();
				foreach (Entity child in actor.Children)
				{
					_childrenStartColor.Add((Color)child.EntityColor);
					_childrenEndColor.Add(Color.FromArgb(_endAlpha,
						child.EntityColor.Value.R,
						child.EntityColor.Value.G,
						child.EntityColor.Value.B));
				}
			}
		}
	}
}
