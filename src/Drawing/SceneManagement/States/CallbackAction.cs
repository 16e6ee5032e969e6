/*
 * A state that, when started, runs one stored callback: either a parameterless one, or one handed
 * the entity fixed at construction rather than the actor passed to OnStart; each constructor nulls
 * the other delegate.
 */
namespace Eldenex.Drawing.SceneManagement.States
{
	public class CallbackAction : State
	{
		public delegate void Callback();
		private Callback DoCallback;

		public delegate void Callback2(Entity e);
		private Callback2 DoCallback2;

		private Entity _e;

		public CallbackAction(Callback function)
		{
			DoCallback = function;
			DoCallback2 = null;
		}

		public CallbackAction(Callback2 function, Entity e)
		{
			DoCallback = null;
			DoCallback2 = function;
			_e = e;
		}

		protected override void OnStart(Entity actor)
		{
			if (DoCallback != null)
			{
				DoCallback();
			}

			if (DoCallback2 != null)
			{
				DoCallback2(_e);
			}
		}
	}
}
