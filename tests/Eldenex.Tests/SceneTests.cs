/*
 * Checks how a Scene routes mouse presses, releases and moves to the touchable entities under the
 * pointer. Probe entities from the SceneGraphTest base record each event they receive in Log. Take
 * drains that log, so each assert sees only the events since the previous one.
 */
using System.Drawing;
using System.Windows.Forms;
using Eldenex.Drawing.SceneManagement;
using Xunit;

namespace Eldenex.Tests
{
	public class SceneTests : SceneGraphTest
	{
		Scene _scene = new Scene();
		const MouseButtons L = MouseButtons.Left;

		string[] Take()
		{
			string[] said = Log.ToArray();
			Log.Clear();
			return said;
		}

		[Fact]
		public void PressReleaseAndMovesReachTheEntitiesUnderTheMouse()
		{
			Probe a = new Probe("a", Log, 0, 0, 10, 10) { Touchable = true }, b = new Probe("b", Log, 20, 0, 10, 10) { Touchable = true };
			_scene.Children.Add(a);
			_scene.Children.Add(b);
			_scene.MouseDown(new Point(5, 5), L);
			_scene.MouseUp(new Point(6, 5), L);
			// Pressing and releasing over the same entity gives down, click and then up.
			Assert.Equal(new[] { "a down", "a click", "a up" }, Take());
			_scene.MouseDown(new Point(5, 5), L);
			_scene.MouseUp(new Point(25, 5), L);
			// Releasing over another entity gives no click. b gets the up, and a, which took the
			// press, gets it too.
			Assert.Equal(new[] { "a down", "b up", "a up" }, Take());
			_scene.MouseDown(new Point(50, 50), L);
			_scene.MouseUp(new Point(5, 5), L);
			// A press over empty space reaches nobody, so only the entity under the release logs
			// anything.
			Assert.Equal(new[] { "a up" }, Take());

			_scene.MouseMove(new Point(5, 5), L);
			_scene.MouseMove(new Point(6, 5), L);
			_scene.MouseMove(new Point(25, 5), L);
			_scene.MouseMove(new Point(50, 50), L);
			Assert.Equal(new[] { "a enter", "a move", "a move", "a leave", "b enter", "b move", "b leave" }, Take());

			// A dragging entity keeps the moves wherever the mouse goes.
			_scene.MouseMove(new Point(5, 5), L);
			a.Drag(true);
			_scene.MouseMove(new Point(25, 5), L);
			_scene.MouseMove(new Point(50, 50), L);
			Assert.Equal(new[] { "a enter", "a move", "a move", "a move" }, Take());
		}

		[Fact]
		public void TheHighestTouchableParentReceivesTheEvents()
		{
			// g and p have no area, and c, the only entity that can be hit at (5,5), is not
			// touchable. Its events therefore go to its highest touchable ancestor.
			Probe g = new Probe("g", Log) { Touchable = true }, p = new Probe("p", Log) { Touchable = true },
				c = new Probe("c", Log, 0, 0, 10, 10);
			_scene.Children.Add(g);
			g.Children.Add(p);
			p.Children.Add(c);
			_scene.MouseDown(new Point(5, 5), L);
			_scene.MouseUp(new Point(5, 5), L);
			Assert.Equal(new[] { "g down", "g click", "g up" }, Take());
			g.Touchable = false;
			_scene.MouseMove(new Point(5, 5), L);
			Assert.Equal(new[] { "p enter", "p move" }, Take());
			p.Touchable = false;
			_scene.MouseDown(new Point(5, 5), L);
			_scene.MouseUp(new Point(5, 5), L);
			Assert.Empty(Take());
		}
	}
}
