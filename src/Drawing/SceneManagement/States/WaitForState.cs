/*
 * A state that completes only once it has started and every state it waits on reports complete;
 * with an empty list it completes as soon as it starts.
 */
using System;
using System.Collections.Generic;

namespace Eldenex.Drawing.SceneManagement.States
{
	public class WaitForState : State
	{
		private List<State> _states = new List<State>();

		public bool ContainsState(State st) {
			return _states.Contains(st);
		}
		
		public WaitForState(State state)
		{
			_states.Add(state);
		}

		public WaitForState(IEnumerable<State> states)
		{
			_states.AddRange(states);
		}

		public override bool Complete
		{
			get {
				if (!this.Started) return false;
				
				foreach (State state in _states) {
					if (!state.Complete) return false;
				}

				return true;
			}
		}
	}
}
