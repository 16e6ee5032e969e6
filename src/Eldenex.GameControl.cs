/*
 * The control a game draws into. Initialize builds the Game with a renderer on this control, a
 * resource manager, a DirectSound system and keyboard input from the owning form. Each DoFrame
 * drains the keyboard into the Game, ticks the scene by the time since the previous frame and draws
 * it. Mouse events on the control go to the scene in control coordinates.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Eldenex.Drawing;
using Eldenex.Input;
using Eldenex.IO;
using Eldenex.Media;

namespace Eldenex
{
	public class GameControl : UserControl
	{
		private Game _game;
		private InputManager _inputManager;
		private Stopwatch _frameTimer;
		private bool _showCursor = true;
		private bool _cursorHidden;

		public Game Game => _game;

		/// <summary>
		/// When false, the cursor is hidden while it is over the control.
		/// </summary>
		public bool ShowCursor
		{
			get { return _showCursor; }
			set
			{
				_showCursor = value;
				if (value && _cursorHidden)
				{
					Cursor.Show();
					_cursorHidden = false;
				}
			}
		}

		/// <summary>
		/// The control must already sit on its form: the renderer creates its device on the parent
		/// and the keyboard cooperates with the form.
		/// </summary>
		public void Initialize(string title, int productID)
		{
			_game = new Game();
			_game.Renderer = new Renderer(this);
			_game.Renderer.RestoreTarget();
			_game.ResourceManager = new ResourceManager(_game);
			// Microphone capture in 16 kHz 16-bit mono, handed on in tenths of a second.
			_game.SoundSystem = new DXSoundSystem(this, TimeSpan.FromSeconds(0.1), new WaveFormat(1, 16000, 2));
			_inputManager = new InputManager(FindForm());
			_frameTimer = Stopwatch.StartNew();
		}

		/// <summary>
		/// The first frame's time runs from Initialize. Nothing is drawn while the renderer cannot
		/// render (a lost device), but the scene still ticks.
		/// </summary>
		public void DoFrame()
		{
			TimeSpan deltaT = _frameTimer.Elapsed;
			_frameTimer.Restart();

			_inputManager.ProcessInput(_game);
			_game.Scene.Tick(_game, deltaT);

			if (_game.Renderer.BeginScene())
			{
				_game.Scene.Draw(_game.Renderer);
				_game.Renderer.EndScene(true);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (_game != null)
				_game.Scene.MouseDown(e.Location, e.Button);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (_game != null)
				_game.Scene.MouseUp(e.Location, e.Button);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (_game != null)
				_game.Scene.MouseMove(e.Location, e.Button);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			if (!_showCursor && !_cursorHidden)
			{
				Cursor.Hide();
				_cursorHidden = true;
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			if (_cursorHidden)
			{
				Cursor.Show();
				_cursorHidden = false;
			}
		}
	}
}
