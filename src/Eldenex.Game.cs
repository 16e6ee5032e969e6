/*
 * What a running game shares with its parts: the renderer, the resource manager, the sound system
 * and the scene that is ticked and drawn each frame. Keys from the input manager are handed on to
 * the game's code through KeyPressed and KeyReleased; mouse moves go to the scene.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;
using Eldenex.Drawing;
using Eldenex.Drawing.SceneManagement;
using Eldenex.IO;
using Eldenex.Media;

namespace Eldenex
{
	public class Game
	{
		public Renderer Renderer { get; set; }

		public ResourceManager ResourceManager { get; set; }

		public SoundSystem SoundSystem { get; set; }

		/// <summary>
		/// The scene ticked and drawn each frame; a game replaces it to change screens.
		/// </summary>
		public Scene Scene { get; set; } = new Scene();

		public event Action<Key> KeyPressed;

		public event Action<Key> KeyReleased;

		public void KeyDown(Key key)
		{
			KeyPressed?.Invoke(key);
		}

		public void KeyUp(Key key)
		{
			KeyReleased?.Invoke(key);
		}

		public void MouseMove(Point location, MouseButtons buttons)
		{
			Scene.MouseMove(location, buttons);
		}

		public void ShutDown()
		{
			SoundSystem.Shutdown();
		}
	}
}
