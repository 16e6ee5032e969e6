/*
 * A control that is pressed by a mouse press on it and released by the mouse release, tracks
 * whether the mouse hovers over it, and raises Click on a mouse click while enabled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Eldenex.Drawing.Controls
{
	public class Button : Control
	{
		public event EventHandler Click;

		public bool Pressed { get; private set; }

		public bool Hovering { get; private set; }

		public Button(Game game)
		{
		}

		protected override void OnMouseDown(Point loc, MouseButtons buttons)
		{
			Pressed = true;
			base.OnMouseDown(loc, buttons);
		}

		protected override void OnMouseUp(Point loc, MouseButtons buttons)
		{
			Pressed = false;
			base.OnMouseUp(loc, buttons);
		}

		protected override void OnMouseEnter()
		{
			Hovering = true;
			base.OnMouseEnter();
		}

		protected override void OnMouseLeave()
		{
			Hovering = false;
			base.OnMouseLeave();
		}

		protected override void OnMouseClick(Point loc, MouseButtons buttons)
		{
			if (Enabled && Click != null)
				Click(this, EventArgs.Empty);
			base.OnMouseClick(loc, buttons);
		}
	}
}
