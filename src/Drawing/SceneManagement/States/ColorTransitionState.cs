/*
 * Fades an entity's colour, and optionally its direct children's, from the colours they have when
 * the state starts to one end colour over a set time. OnStart records the starting colours. Each
 * OnTick advances elapsed time, computes the fraction done clamped to 1, and writes the blended
 * colours. Complete reports true once elapsed time passes the length, so the tick that completes
 * the state always blends with a fraction of exactly 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Eldenex.Drawing.SceneManagement.States
{
    /// <summary>
    /// A state that will change the color components of an entity
    /// </summary>
    public class ColorTransitionState : State
    {
        /// <summary>
        /// Color to transition to
        /// </summary>
        private System.Drawing.Color _endColor;

        /// <summary>
        /// Color to transition from
        /// </summary>
        private System.Drawing.Color _startColor;

        /// <summary>
        /// Length of transition
        /// </summary>
        private TimeSpan _endTime;

        /// <summary>
        /// Amount of time that has transpired
        /// </summary>
        private TimeSpan _elapsedTime;

        /// <summary>
        /// Whether or not to apply color transition to child entites
        /// </summary>
        private bool _applyToChildren;

        /// <summary>
        /// Color of children entities
        /// </summary>
        private List<System.Drawing.Color> _childrenStartColor = new List<Color>();

        /// <summary>
        /// Constructor of a ColorTransitionState
        /// </summary>
        /// <param name="cEnd">End color</param>
        /// <param name="time">Length of transition in TimeSpan</param>
        public ColorTransitionState(System.Drawing.Color cEnd, TimeSpan time)
        {
            this._endColor = cEnd;
            this._endTime = time;
            this._applyToChildren = false;
        }

        /// <summary>
        /// Constructor of a ColorTransitionState
        /// </summary>
        /// <param name="cEnd">End color</param>
        /// <param name="time">Length of transition in TimeSpan</param>
        /// <param name="applyToChildren">Apply transition to children of actor</param>
        public ColorTransitionState(Color cEnd, TimeSpan time, bool applyToChildren)
        {
            this._endColor = cEnd;
            this._endTime = time;
            this._applyToChildren = applyToChildren;
        }

        /// <summary>
        /// Returns whether or not the transition has been completed
        /// </summary>
        public override bool Complete
        {
            // Strictly greater, so the state needs at least one tick past the length before it
            // completes.
            get { return (_elapsedTime.TotalMilliseconds > _endTime.TotalMilliseconds); }
        }

        /// <summary>
        /// Updates the color transition
        /// </summary>
        /// <param name="game">Main game object</param>
        /// <param name="actor">Actor being modified</param>
        /// <param name="deltaT">Amount of time that has elapsed in a frame</param>
        /// <remarks>Color is linearly interpolated (RGBA values)</remarks>
        protected override void OnTick(Eldenex.Game game, Entity actor, TimeSpan deltaT)
        {
            // increase the amount of time elapsed
            _elapsedTime += deltaT;

            // percentage of distance
            float t = 1f;

            // A zero or negative length skips the division and applies the end colour on the first
            // tick.
            if (_endTime > TimeSpan.Zero)
            {
                // Example: 250 ms elapsed of a 1000 ms transition gives 0.25.
                t = (float)(_elapsedTime.TotalMilliseconds / _endTime.TotalMilliseconds);
            }
            //if we've gone past the end, clamp it
            if (t > 1f)
            {
                t = 1f;
            }

            // Always blends from the colour captured at start, so any other change to the entity's
            // colour during the fade is overwritten each tick.
            actor.EntityColor = DrawingTools.BlendColors(_startColor, _endColor, t);

            // if we're supposed to transition the children colors as well, do it
            if (_applyToChildren)
            {
                int i = 0;
                foreach (Entity child in actor.Children)
                {
                    // Start colours are matched to children by position, so the children must be
                    // the same ones, in the same order, as at OnStart; an extra child runs the
                    // index past the list and throws.
                    child.EntityColor = DrawingTools.BlendColors(_childrenStartColor[i], _endColor, t);
                    ++i;
                }

            }

            base.OnTick(game, actor, deltaT);
        }

        /// <summary>
        /// Called when the transition has been started
        /// </summary>
        /// <param name="actor">Actor being modified</param>
        protected override void OnStart(Entity actor)
        {
            // Reset here so a state object that is started again fades from the beginning.
            _elapsedTime = TimeSpan.Zero;
            // EntityColor is nullable, so an entity without a colour makes Value throw
            // InvalidOperationException; the actor must have a colour before the state starts.
            _startColor = actor.EntityColor.Value;

            // if we've gotta modify the children, store their current colors
            if (_applyToChildren)
            {
                // Cleared first so a restart does not append to the previous run's colours.
                _childrenStartColor.Clear();
                foreach (Entity child in actor.Children)
                {
                    _childrenStartColor.Add(child.EntityColor.Value);
                }
            }
        }
    }
}
