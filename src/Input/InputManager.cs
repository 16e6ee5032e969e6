/*
 * Feeds DirectInput keyboard events to a Game and answers direct key-state queries. The keyboard
 * is opened non-exclusively in foreground mode. Whenever acquiring or reading throws
 * InputException, _klost is set, and the next ProcessInput or IsPressed call tries to reacquire
 * before reading. ProcessInput is meant to run every frame, draining buffered presses and releases
 * into Game.KeyDown and Game.KeyUp.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.DirectX.DirectInput;

namespace Eldenex.Input
{
	public class InputManager
	{
		public InputManager(Form owner)
		{
			_keyboard = new Device(SystemGuid.Keyboard);
			_keyboard.SetDataFormat(DeviceDataFormat.Keyboard);
			_keyboard.SetCooperativeLevel(owner, CooperativeLevelFlags.NonExclusive|CooperativeLevelFlags.NoWindowsKey|CooperativeLevelFlags.Foreground);
			
			// Enables buffered input, holding up to 50 events between drains. It is set before
			// Acquire because buffer properties can't change once the device is acquired.
			_keyboard.Properties.BufferSize = 50;
			try
			{
				_keyboard.Acquire();
			}
			catch (InputException)
			{
				_klost = true; //Couldn't acquire the keyboard 

			}
		}

		private Device _keyboard;
		bool _klost;

		private Device _mouse;
		bool _mlost;
		private void ProcessKeyboard(Game game)
		{
			try
			{
				if (_klost)
				{
					// If reacquiring fails again, the exception lands in the catch below and this
					// call delivers no events.
					_keyboard.Acquire();
				}
				BufferedDataCollection keys = _keyboard.GetBufferedData();
				if (keys == null) 
				{
					return;
				}
				foreach (BufferedData key in keys)
				{
					var offset = (Key) key.Offset;
					// A value of 1 counts as a press; any other value is delivered as a release.
					if (key.ButtonPressedData == 1)
					{
						game.KeyDown(offset);
					}else
					{
						game.KeyUp(offset);
					}
				}
			}
			catch (InputException)
			{
				_klost=true;
			}
		}
		System.Drawing.Point _point;

		private void ProcessMouse(Game game)
		{
			try
			{
				if (_mlost)
				{
					_mouse.Acquire();
				}
				BufferedDataCollection mice = _mouse.GetBufferedData();
				if (mice == null) 
				{
					return;
				}
				foreach (BufferedData mouse in mice)
				{
					int button = -1;
					int deltaX = 0;
					int deltaY = 0;

					switch (mouse.Offset)
					{
						case (int)MouseOffset.Button0:
							button = 0;
							break;
						case (int)MouseOffset.Button1:
							button = 1;
							break;
						case (int)MouseOffset.Button2:
							button = 2;
							break;
						case (int)MouseOffset.Button3:
							button = 3;
							break;
						case (int)MouseOffset.Button4:
							button = 4;
							break;
						case (int)MouseOffset.Button5:
							button = 5;
							break;
						case (int)MouseOffset.Button6:
							button = 6;
							break;
						case (int)MouseOffset.Button7:
							button = 7;
							break;
						case (int)MouseOffset.X:
							deltaX = mouse.Data;
							var state = _mouse.CurrentMouseState;
							break;
						case (int)MouseOffset.Y:
							deltaY = mouse.Data;
							var state2 = _mouse.CurrentMouseState;
							break;

					}
					_point = new Point(_point.X + deltaX, _point.Y + deltaY);
					if (button >  -1)
					{
						Console.WriteLine("Button " + button + (mouse.ButtonPressedData != 0 ? "Pressed": "Released"));
					}
					game.MouseMove(_point, MouseButtons.None);					 
				}
			}
			catch (InputException)
			{
				_mlost=true;
			}
		}


		public void ProcessInput(Game game)
		{
			ProcessKeyboard(game);
		}

		/// <summary>
		/// Called for continuous checking. Probably poor design.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>

		public bool IsPressed(Key key)
		{
			try
			{
				if (_klost)
				{
					_keyboard.Acquire();
				}
				// Reads the immediate key state rather than the buffer, so it doesn't take events
				// away from ProcessKeyboard.
				var pressed = _keyboard.GetPressedKeys();
				foreach (var p in pressed)
				{
					if (p == key)
					{
						return true;
					}
				}
			}
			catch (InputException)
			{
				_klost=true;
			}
			// Also returns false when the device couldn't be acquired or read.
			return false;
		}
	}
}
