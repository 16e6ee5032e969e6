/*
 * Base of the states an entity runs from its queue. Start marks the state started and calls
 * OnStart, Tick calls OnTick and End calls OnEnd. Complete is true once started, so a state that
 * does not override it is an instant action.
 */
using System;

namespace Eldenex.Drawing.SceneManagement.States
{
	public class State
	{
		public bool Started { get; private set; }

		public virtual bool Complete
		{
			get { return Started; }
		}

		public void Start(Entity actor)
		{
			Started = true;
			OnStart(actor);
		}

		public void Tick(Game game, Entity actor, TimeSpan deltaT)
		{
			OnTick(game, actor, deltaT);
		}

		public void End(Entity actor)
		{
			OnEnd(actor);
		}

		protected virtual void OnStart(Entity actor)
		{
		}

		protected virtual void OnTick(Game game, Entity actor, TimeSpan deltaT)
		{
		}

		protected virtual void OnEnd(Entity actor)
		{
		}
	}
}
