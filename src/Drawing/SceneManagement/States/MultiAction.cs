/*
 * Runs a list of states in parallel on one actor: starting starts them all, each tick advances
 * only those not yet complete, and ending ends every one. It reports completion only after it has
 * started and all its states are complete.
 */
using System;
using System.Collections.Generic;

using Eldenex.Drawing.SceneManagement;
using Eldenex.Drawing.SceneManagement.States;


namespace Eldenex.Drawing.SceneManagement.States
{
    public class MultiAction : State
    {
        public List<State> Actions { get; set; }

        public MultiAction()
        {
            Actions = new List<State>();
        }

        /// <summary>
        /// An actor is done when all of its actions are done
        /// </summary>
        public override bool Complete
        {
            get
            {
                // Until started it stays incomplete, even with an empty list; once started, an
                // empty list is complete at once.
                if (!Started)
                    return false;

                foreach (State a in Actions)
                {
                    if (!a.Complete)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        protected override void OnStart(Entity actor)
        {
            foreach (State a in Actions)
                a.Start(actor);
        }

        protected override void OnTick(Eldenex.Game game, Entity actor, TimeSpan deltaT)
        {
            foreach (State a in Actions)
            {
                if (!a.Complete)
                {
                    // tick only the actions that are not done yet
                    a.Tick(game, actor, deltaT);
                }
            }
        }

        protected override void OnEnd(Entity actor)
        {
            // Every action is ended, including ones that completed earlier.
            foreach (State a in Actions)
                a.End(actor);
        }
    }
}
