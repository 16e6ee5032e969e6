/*
 * Stand-in for Managed DirectX's Microsoft.DirectX.DirectInput, holding only the members Eldenex's
 * InputManager calls. The keyboard Device listens to its owner form's KeyDown and KeyUp (turning on
 * the form's KeyPreview), keeps the keys held down and buffers each press (ButtonPressedData 1) and
 * release (0) with the Key as Offset. Key values are the Windows Forms Keys codes, so a Keys value
 * maps to a Key by a cast; keys without a Key are ignored. No mouse device is stood in for.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
	public enum Key
	{
		Return = 13, Escape = 27, Space = 32,
		LeftArrow = 37, UpArrow, RightArrow, DownArrow,
		D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
		A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
	}

	[Flags]
	public enum CooperativeLevelFlags
	{
		NonExclusive = 1,
		Foreground = 2,
		NoWindowsKey = 4
	}

	public enum DeviceDataFormat
	{
		Keyboard
	}

	public enum MouseOffset
	{
		X, Y, Button0, Button1, Button2, Button3, Button4, Button5, Button6, Button7
	}

	public struct MouseState
	{
	}

	public static class SystemGuid
	{
		public static readonly Guid Keyboard = new Guid("27ba0581-283f-428b-8e00-6c8519f1bb0f");
	}

	public class InputException : DirectXException
	{
		public InputException(string message) : base(message)
		{
		}
	}

	public class DeviceProperties
	{
		/// <summary>
		/// How many events the device holds between reads; later ones are lost.
		/// </summary>
		public int BufferSize { get; set; }
	}

	public class BufferedData
	{
		public BufferedData(int offset, int data)
		{
			Offset = offset;
			Data = data;
		}

		public int Offset { get; private set; }
		public int Data { get; private set; }

		/// <summary>
		/// For a key, the same as Data: 1 for a press, 0 for a release.
		/// </summary>
		public int ButtonPressedData
		{
			get { return Data; }
		}
	}

	public class BufferedDataCollection : ReadOnlyCollection<BufferedData>
	{
		public BufferedDataCollection(IList<BufferedData> list) : base(list)
		{
		}
	}

	/// <summary>
	/// The keyboard (the only device made). Reads throw InputException until Acquire.
	/// </summary>
	public class Device
	{
		readonly Queue<BufferedData> _buffer = new Queue<BufferedData>();
		readonly List<Key> _pressed = new List<Key>();
		bool _acquired;

		public Device(Guid deviceGuid)
		{
			Properties = new DeviceProperties();
		}

		public DeviceProperties Properties { get; private set; }

		public MouseState CurrentMouseState
		{
			get { throw new InputException("The device is not a mouse."); }
		}

		public void SetDataFormat(DeviceDataFormat format)
		{
		}

		public void SetCooperativeLevel(Form owner, CooperativeLevelFlags flags)
		{
			owner.KeyPreview = true;
			owner.KeyDown += (sender, e) => KeyChanged(e.KeyCode, true);
			owner.KeyUp += (sender, e) => KeyChanged(e.KeyCode, false);
			TakeKeys(owner);
		}

		/// <summary>
		/// A keyboard sees every key: the keys with a Key become input keys of the form's controls,
		/// so that arrows and Return reach KeyDown instead of moving the focus or pressing buttons.
		/// </summary>
		void TakeKeys(Control control)
		{
			control.PreviewKeyDown += (sender, e) => e.IsInputKey |= Enum.IsDefined(typeof(Key), (Key)(int)e.KeyCode);
			foreach (Control child in control.Controls)
			{
				TakeKeys(child);
			}
		}

		public void Acquire()
		{
			_acquired = true;
		}

		/// <summary>
		/// Windows repeats KeyDown while a key is held: only the change from up to down counts.
		/// </summary>
		void KeyChanged(Keys code, bool down)
		{
			Key key = (Key)(int)code;
			lock (_buffer)
			{
				if (!_acquired || !Enum.IsDefined(typeof(Key), key) || _pressed.Contains(key) == down)
				{
					return;
				}
				if (down)
				{
					_pressed.Add(key);
				}
				else
				{
					_pressed.Remove(key);
				}
				if (_buffer.Count < Properties.BufferSize)
				{
					_buffer.Enqueue(new BufferedData((int)key, down ? 1 : 0));
				}
			}
		}

		/// <summary>
		/// Takes the buffered events, oldest first; null when there are none.
		/// </summary>
		public BufferedDataCollection GetBufferedData()
		{
			lock (_buffer)
			{
				CheckAcquired();
				if (_buffer.Count == 0)
				{
					return null;
				}
				BufferedDataCollection data = new BufferedDataCollection(_buffer.ToArray());
				_buffer.Clear();
				return data;
			}
		}

		public Key[] GetPressedKeys()
		{
			lock (_buffer)
			{
				CheckAcquired();
				return _pressed.ToArray();
			}
		}

		void CheckAcquired()
		{
			if (!_acquired)
			{
				throw new InputException("The device is not acquired.");
			}
		}
	}
}
