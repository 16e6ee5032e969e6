/*
 * A scene state that, when it starts, gives the acting entity a fixed color. The color is set at
 * construction and can be changed through Color before the state runs.
 */
using System;
using System.Drawing;

namespace Eldenex.Drawing.SceneManagement.States {
	public class ColorAction : State {
		/// <summary>
		/// Get Or Set
		/// </summary>
		public Color Color { get; set; }

		#region Constructors & Desctructors

		/// <summary>
		/// Make A Color State
		/// </summary>
		/// <param name="color"></param>
		public ColorAction(Color color) {
			Color = color;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Perform The Action
		/// </summary>
		/// <param name="actor"></param>
		protected override void OnStart(Entity actor) {
			actor.EntityColor = Color;
		}

		#endregion
	}
}
