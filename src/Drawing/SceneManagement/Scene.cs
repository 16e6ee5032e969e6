/*
 * Routes form mouse events to the entity under the cursor, replacing each hit with its highest
 * touchable parent before notifying it. MouseDown remembers the pressed entity, so MouseUp raises
 * a click only when press and release land on the same entity, and the pressed entity hears the
 * release wherever it lands. MouseMove remembers the entity under the cursor so it can raise enter
 * and leave when that entity changes. It also keeps sending moves to an entity that is dragging.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace Eldenex.Drawing.SceneManagement
{
	/// <summary>
	/// A scene is a 3D world of Entities that can be drawn to the screen
	/// </summary>
	public class Scene : Entity
	{
		/// <summary>
		/// The entity of the mousedown on the last mouse click
		/// </summary>
		private Entity _clickDownEntity;

		/// <summary>
		/// The entity of the mousemove on the last mouse move
		/// </summary>
		private Entity _lastEntity;

		/// <summary>
		/// The mouse was clicked on the scene
		/// Translate the pixel coordinate to the scene coordinates, 
		/// then traverse the scene to see which things were clicked.
		/// Call appropriate virtual methods on the scene based on the nodes mousedown'd on
		/// </summary>
		/// <remarks>This method is called by Form.MouseDown event handlers.</remarks>
		/// <param name="loc">the location in screen space</param>
		/// <param name="buttons">The mouse buttons</param>
		public void MouseDown(Point loc, MouseButtons buttons)
		{
			Entity hit = EntityAtPoint(loc);
			if (hit != null)
				hit = hit.HighestTouchableParent();

			// The scene's own handler runs first and then the hit entity's handler, whether or not
			// anything was hit.
			OnMouseDown(loc, buttons);
			if (hit != null)
				hit.MouseDown(loc, buttons);

			// Stored even when null, so after a press on empty space the release can raise no
			// click.
			_clickDownEntity = hit;
		}

		/// <summary>
		/// The mouse was released on the scene
		/// Translate the pixel coordinate to the scene coordinates, 
		/// then traverse the scene to see which things were clicked.
		/// Call appropriate virtual methods on the scene based on the nodes moused up'd on
		/// Can also call MouseClick if the click down and click up apply to the same node
		/// </summary>
		/// <remarks>This method is called by Form.MouseUp event handlers.</remarks>
		/// <param name="loc">the location in screen space</param>
		/// <param name="buttons">The mouse buttons</param>
		public void MouseUp(Point loc, MouseButtons buttons)
		{
			Entity hit = EntityAtPoint(loc);
			if (hit != null)
				hit = hit.HighestTouchableParent();

			OnMouseUp(loc, buttons);
			if (hit != null)
			{
				// Example: press on a button, move to a label and release there; the label gets
				// MouseUp but no MouseClick because it was not the pressed entity.
				if (_clickDownEntity == hit)
					hit.MouseClick(loc, buttons);
				//even if they did not mouse up on a valid area,
				//send the mouse up event to any listeners need to know when the user clicks
				hit.MouseUp(loc, buttons);
			}
			// A release elsewhere still reaches the pressed entity, so a drag it began ends.
			if (_clickDownEntity != null && _clickDownEntity != hit)
				_clickDownEntity.MouseUp(loc, buttons);
		}

		/// <summary>
		/// The mouse was moved on the scene
		/// Translate the pixel coordinate to the scene coordinates, 
		/// then traverse the scene to see which things were clicked.
		/// Call appropriate virtual methods on the scene based on the nodes moused up'd on
		/// Call mouseEnter and MouseLeave base on the entitys the mouse is on on this frame versus last frame
		/// </summary>
		/// <remarks>This method is called by Form.MouseMove event handlers.</remarks>
		/// <param name="loc">the location in screen space</param>
		/// <param name="buttons">The mouse buttons</param>
		public void MouseMove(Point loc, MouseButtons buttons)
		{
			// A dragging entity gets every move directly, with no hit test, so the drag continues
			// when the cursor leaves its area.
			if (_lastEntity != null && _lastEntity.Dragging)
			{
				_lastEntity.MouseMove(loc, buttons);
				return;
			}
			Entity hit = EntityAtPoint(loc);
			if (hit != null)
				hit = hit.HighestTouchableParent();

			if (hit != _lastEntity)
			{
				// Leave is raised on the old entity before Enter on the new one. Moving onto empty
				// space raises leave on the old entity and stores null.
				if (_lastEntity != null) _lastEntity.MouseLeave();
				if (hit != null)
					hit.MouseEnter();
				_lastEntity = hit;
			}
			else if (_lastEntity != null && _lastEntity.Dragging)
			{ 
				//Stops it from sending Mouse Move when mouse leaves the control!!! ending the drag
				return;
			}

			if (hit != null)
				hit.MouseMove(loc, buttons);
		}

		/// <summary>
		/// control is ticking, does nothing
		/// </summary>
		protected override void OnTick(Game game, TimeSpan deltaT)
		{
			base.OnTick(game, deltaT);
		}
	}
}
