/*
 * Tests that drive a GameForm and its Game by hand. Window messages go straight to a control's
 * WndProc through reflection instead of through a running message loop, and each frame is advanced
 * by calling DoFrame, so a test decides exactly when input arrives and how much time passes. A
 * Probe entity in the scene records ticks, draws and mouse callbacks, and Record subscribes to the
 * game's key events, so the assertions can check the order in which things arrive. One test
 * instead starts the Example program's Main and closes its form from a timer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Eldenex.Drawing;
using Eldenex.Drawing.SceneManagement;
using Eldenex.Input;
using Eldenex.Media;
using Microsoft.DirectX.DirectInput;
using Xunit;

namespace Eldenex.Tests
{
	public class GameTests
	{
		/// <summary>An entity covering the whole screen that records what reaches it.</summary>
		class Probe : Entity
		{
			/// <summary>
			/// Holds the deltaT of each OnTick call in order, so index 1 is the time passed before
			/// the second frame.
			/// </summary>
			public List<TimeSpan> Ticks = new List<TimeSpan>();
			public List<string> Log = new List<string>();
			public int Draws;

			public Probe()
			{
				// Together with a HitTest that answers true everywhere, this makes the probe
				// receive every mouse event wherever it lands on the control.
				Touchable = true;
			}

			protected override bool HitTest(Point screenPoint) { return true; }
			protected override void OnTick(Game game, TimeSpan deltaT) { Ticks.Add(deltaT); }
			protected override void OnMouseDown(Point loc, MouseButtons buttons) { Log.Add("down " + loc + buttons); }
			protected override void OnMouseUp(Point loc, MouseButtons buttons) { Log.Add("up " + loc + buttons); }
			protected override void OnMouseClick(Point loc, MouseButtons buttons) { Log.Add("click " + loc); }
			protected override void OnMouseMove(Point loc, MouseButtons buttons) { Log.Add("move " + loc); }

			protected override void OnDraw(Renderer renderer)
			{
				Draws++;
				// Draws something so that the renderer's device has at least one recorded draw
				// call for the frame test to inspect.
				renderer.FillRectangle(new Rectangle(0, 0, 4, 4), Color.Red, 0);
			}
		}

		/// <summary>Hands a window message to the control as the message loop would.</summary>
		static void Send(Control control, int msg, int wParam, int lParam)
		{
			// Reading control.Handle creates the window handle if the control has none yet.
			Message m = Message.Create(control.Handle, msg, (IntPtr)wParam, (IntPtr)lParam);
			// WndProc is protected, so reflection is how it gets called from outside. The message
			// is handled on this thread before Send returns, so its effects can be asserted
			// straight away.
			typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(control, new object[] { m });
		}

		/// <summary>
		/// Subscribe before sending any input. The returned list then fills in the order the game
		/// raises KeyPressed and KeyReleased.
		/// </summary>
		static List<string> Record(Game game)
		{
			var keys = new List<string>();
			game.KeyPressed += k => keys.Add("down " + k);
			game.KeyReleased += k => keys.Add("up " + k);
			return keys;
		}

		[Fact]
		public void GameFormFramesTakeKeysTickAndDraw()
		{
			using (GameForm form = new GameForm("Test", 0))
			{
				form.Show();
				Game game = form.Game;
				Assert.NotNull(game.ResourceManager);
				Assert.IsType<DXSoundSystem>(game.SoundSystem);
				Probe probe = new Probe();
				game.Scene.Children.Add(probe);
				List<string> keys = Record(game);

				// A key on the focused game control reaches the game at the next frame.
				Send(form.Controls[0], 0x100, (int)Keys.A, 0);
				// The key message is held back and does not reach the game until the next frame
				// runs.
				Assert.Empty(keys);
				form.DoFrame();
				Assert.Equal(new[] { "down A" }, keys);
				// Sleeping between the first and second frames makes the second tick's delta at
				// least 300 ms. The third frame follows at once, so its delta stays below that.
				Thread.Sleep(300);
				form.DoFrame();
				form.DoFrame();

				// Each tick gets the time since the previous frame.
				Assert.Equal(3, probe.Ticks.Count);
				Assert.True(probe.Ticks[1] >= TimeSpan.FromMilliseconds(300));
				Assert.True(probe.Ticks[2] < TimeSpan.FromMilliseconds(300));
				Assert.Equal(3, probe.Draws);
				Assert.NotEmpty(TestSupport.DeviceOf(game.Renderer).DrawCalls);
				form.Close();
			}
		}

		[Fact]
		public void ControlMouseEventsReachTheScene()
		{
			using (GameForm form = new GameForm("Test", 0))
			{
				form.Show();
				Probe probe = new Probe();
				form.Game.Scene.Children.Add(probe);
				Control control = form.Controls[0];
				// The packed value puts y in the high 16 bits and x in the low 16, so (20 << 16) |
				// 10 is the point (10,20), as the logged strings show.
				int at = (20 << 16) | 10;
				Send(control, 0x201, 1, at);
				Send(control, 0x202, 0, at);
				Send(control, 0x200, 0, (40 << 16) | 30);
				// The expected order shows that the click is raised on release, between the down
				// and the up callbacks.
				Assert.Equal(new[] { "down {X=10,Y=20}Left", "click {X=10,Y=20}", "up {X=10,Y=20}Left",
					"move {X=30,Y=40}" }, probe.Log);
				form.Close();
			}
		}

		[Fact]
		public void ExampleRunsAGameFormUntilItClosesAndClosingStopsCapture()
		{
			SoundCapture capture = null;
			long lengthOpen = 0;
			// A Forms timer fires through the message loop, which the Example's Main pumps while
			// its form is open.
			var timer = new System.Windows.Forms.Timer { Interval = 400 };
			timer.Tick += delegate
			{
				// On the first tick the timer creates a capture. On the next tick, about 400 ms
				// later, it reads the stream length and closes the form, which lets Main return.
				GameForm form = System.Linq.Enumerable.Last(System.Linq.Enumerable.OfType<GameForm>(Application.OpenForms));
				if (capture == null)
				{
					capture = form.Game.SoundSystem.CreateCapture();
					return;
				}
				timer.Stop();
				lengthOpen = capture.Stream.Length;
				form.Close();
			};
			timer.Start();
			// Main is private and static, so it is found by reflection. The call blocks until the
			// form closes.
			Assembly.Load("Example").GetType("Eldenex.Example.Program")
				.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
			timer.Dispose();
			Assert.True(lengthOpen > 0);
			// Once the form is closed the stream length does not change over the next 400 ms,
			// which shows that closing stopped the capture.
			long length = capture.Stream.Length;
			Thread.Sleep(400);
			Assert.Equal(length, capture.Stream.Length);
		}

		[Fact]
		public void GameFormKeepsItsAspectRatio()
		{
			using (GameForm form = new GameForm("Test", 0))
			{
				form.Show();
				Size first = form.ClientSize;
				form.ClientSize = new Size(800, 100);
				// The expected height is 800 divided by the first width-to-height ratio,
				// truncated. For example, a 4:3 client area would give 800 / 1.333 = 600.
				Assert.Equal(new Size(800, (int)(800 / ((float)first.Width / first.Height))), form.ClientSize);
				form.Close();
			}
		}

		[Fact]
		public void InputManagerHandsPressesAndReleasesToTheGame()
		{
			using (Form form = new Form())
			{
				form.Show();
				// The InputManager is attached to a plain form. Key messages sent to that form
				// change IsPressed at once, while the game hears nothing until ProcessInput.
				InputManager input = new InputManager(form);
				Game game = new Game();
				List<string> keys = Record(game);
				Send(form, 0x100, (int)Keys.Space, 0);
				Assert.True(input.IsPressed(Key.Space));
				Assert.False(input.IsPressed(Key.A));
				Send(form, 0x101, (int)Keys.Space, 0);
				Assert.False(input.IsPressed(Key.Space));
				// Both the press and the release reach the game in order, even though the key was
				// already up when ProcessInput ran.
				input.ProcessInput(game);
				Assert.Equal(new[] { "down Space", "up Space" }, keys);
				form.Close();
			}
		}
	}
}
