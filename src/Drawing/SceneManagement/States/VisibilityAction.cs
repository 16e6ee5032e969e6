/*
 * A scene state that, when started on an entity, sets that entity's visibility to the stored flag.
 */
namespace Eldenex.Drawing.SceneManagement.States
{
		public class VisibilityAction: State
		{
			public VisibilityAction(bool visible):base()
			{
				Visible = visible;
			}

			public bool Visible {get;set;}


			protected override void OnStart(Entity actor)
			{
				actor.Visible = Visible;
			}

		}
}
