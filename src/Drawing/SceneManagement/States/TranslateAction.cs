/*
 * Moves an entity by Translation spread across TotalTime. Each tick appends to LocalToParent a
 * share of the translation proportional to that tick's length, up to TotalTime. Completion comes
 * once the accumulated time reaches TotalTime, and starting resets the clock.
 */
using System;

using Microsoft.DirectX;

using Eldenex.Drawing.SceneManagement;

namespace Eldenex.Drawing.SceneManagement.States
{
    /// <summary>
    /// Translate the given actor by a given vector over a given amount of time
    /// </summary>
    public class TranslateAction : State
    {
        public Vector3 Translation { get; set; }
        public TimeSpan CurrentTime { get; set; }
        public TimeSpan TotalTime
        {
            get; private set;
        }

        public override bool Complete
        {
            get
            {
                return CurrentTime >= TotalTime;
            }
        }

        public TranslateAction(
            Vector3 trans,
            TimeSpan time)
        {
            Translation = trans;
            TotalTime = time;
        }

        protected override void OnTick(Eldenex.Game game, Entity actor, TimeSpan deltaT)
        {
            CurrentTime += deltaT;

            // The share is the tick length over TotalTime, e.g. Translation (10,0,0) over 2 s with
            // a 0.5 s tick moves 2.5 units; a tick that passes TotalTime counts only the time that
            // was left, so the pieces add up to the full Translation.
            TimeSpan step = CurrentTime > TotalTime ? deltaT - (CurrentTime - TotalTime) : deltaT;
            float fraction = (float)(step.TotalSeconds / TotalTime.TotalSeconds);

            actor.LocalToParent *=
                Matrix.Translation(
                    Translation.X * fraction,
                    Translation.Y * fraction,
                    Translation.Z * fraction);


            base.OnTick(game, actor, deltaT);
        }

        protected override void OnStart(Entity actor)
        {
            CurrentTime = TimeSpan.Zero;
        }
    }
}
