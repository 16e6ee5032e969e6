/*
 * Base for states that run for a length set by the subclass: OnStart resets elapsed time, each
 * OnTick adds the frame's delta, and Complete turns true once elapsed time is strictly past
 * TotalTime.
 */
using System;
using Eldenex.Drawing.SceneManagement;

namespace Eldenex.Drawing.SceneManagement.States
{
    public abstract class TimedState : State
    {
        private TimeSpan _currentTime;

        protected abstract TimeSpan TotalTime
        {
            get;
        }

        protected TimeSpan CurrentTime
        {
            get { return _currentTime; }
        }

        public override bool Complete
        {
            get { return CurrentTime > TotalTime; }
        }

        protected override void OnStart(Entity entity)
        {
            _currentTime = TimeSpan.Zero;
            base.OnStart(entity);
        }

        protected override void OnTick(Eldenex.Game game, Entity entity, TimeSpan deltaT)
        {
            _currentTime += deltaT;
            base.OnTick(game, entity, deltaT);
        }
    }
}
