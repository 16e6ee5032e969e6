/*
 * A state whose Complete is true once the wrapped state has started; it does not start that state
 * itself, so something else must.
 */
namespace Eldenex.Drawing.SceneManagement.States
{
    /// <summary>
    /// Completes as soon as the given state has started.
    /// </summary>
    public class WaitForStartState : State
    {
        private State _state;

        public override bool Complete
        {
            get
            {
                return _state.Started;
            }
        }

        public WaitForStartState(State state)
        {
            _state = state;
        }

    }
}
