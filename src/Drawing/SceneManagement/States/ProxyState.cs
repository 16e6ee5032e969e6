/*
 * Runs another state against a fixed entity chosen at construction. Start, tick and end calls are
 * forwarded with that entity in place of the one passed in, and completion mirrors the inner
 * state.
 */
using System;

using Microsoft.DirectX;

using Eldenex.Drawing.SceneManagement;
using Eldenex.Drawing.SceneManagement.States;

namespace Eldenex.Drawing.SceneManagement.States
{
    public class ProxyState : State
    {
        private Entity _entity;
        private State _state;

        public ProxyState(Entity entity, State state)
        {
            _entity = entity;
            _state = state;
        }

        public override bool Complete
        {
            get
            {
                return _state.Complete;
            }
        }

        protected override void OnStart(Entity entity)
        {
            // The inner state gets _entity; the passed entity only reaches the base handlers.
            _state.Start(_entity);
            base.OnStart(entity);
        }

        protected override void OnEnd(Entity entity)
        {
            _state.End(_entity);
            base.OnEnd(entity);
        }

        protected override void OnTick(Eldenex.Game game, Entity entity, TimeSpan deltaT)
        {
            _state.Tick(game, _entity, deltaT);
            base.OnTick(game, entity, deltaT);
        }

    }
}
