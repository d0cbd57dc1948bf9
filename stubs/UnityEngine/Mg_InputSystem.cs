// Stand-in for the Input System's keyboard (UnityEngine.InputSystem): each key reads the key state the caller set through Input.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
	public enum Key
	{
		None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
		LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
		LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
		CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
		NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
		Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
	}

	public abstract partial class InputDevice
	{
	}

	public partial class ButtonControl
	{
		private readonly KeyCode m_KeyCode;

		internal ButtonControl(KeyCode keyCode)
		{
			m_KeyCode = keyCode;
		}

		public bool isPressed => Input.GetKey(m_KeyCode);
		public bool wasPressedThisFrame => Input.GetKeyDown(m_KeyCode);
		public bool wasReleasedThisFrame => Input.GetKeyUp(m_KeyCode);
	}

	public partial class KeyControl : ButtonControl
	{
		internal KeyControl(Key key) : base(ToKeyCode(key))
		{
			keyCode = key;
		}

		public Key keyCode { get; }

		private static readonly Dictionary<Key, KeyCode> s_Renamed = new Dictionary<Key, KeyCode>
		{
			{ Key.Enter, KeyCode.Return }, { Key.Backquote, KeyCode.BackQuote }, { Key.LeftCtrl, KeyCode.LeftControl },
			{ Key.RightCtrl, KeyCode.RightControl }, { Key.LeftMeta, KeyCode.LeftCommand }, { Key.RightMeta, KeyCode.RightCommand },
			{ Key.ContextMenu, KeyCode.Menu }, { Key.NumLock, KeyCode.Numlock }, { Key.PrintScreen, KeyCode.Print },
			{ Key.NumpadEnter, KeyCode.KeypadEnter }, { Key.NumpadDivide, KeyCode.KeypadDivide },
			{ Key.NumpadMultiply, KeyCode.KeypadMultiply }, { Key.NumpadPlus, KeyCode.KeypadPlus },
			{ Key.NumpadMinus, KeyCode.KeypadMinus }, { Key.NumpadPeriod, KeyCode.KeypadPeriod }, { Key.NumpadEquals, KeyCode.KeypadEquals },
		};

		/// <summary>The legacy key of the same physical key: same name, or Digit1 → Alpha1, Numpad1 → Keypad1 and the renamed ones.</summary>
		private static KeyCode ToKeyCode(Key key)
		{
			if (s_Renamed.TryGetValue(key, out KeyCode code))
			{
				return code;
			}
			string name = key.ToString().Replace("Digit", "Alpha").Replace("Numpad", "Keypad");
			return Enum.TryParse(name, out code) ? code : KeyCode.None;
		}
	}

	public partial class Keyboard : InputDevice
	{
		private readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

		/// <summary>The keyboard in use; null when none is connected.</summary>
		public static Keyboard current { get; set; } = new Keyboard();

		public KeyControl this[Key key]
		{
			get
			{
				if (!m_Keys.TryGetValue(key, out KeyControl control))
				{
					m_Keys[key] = control = new KeyControl(key);
				}
				return control;
			}
		}
	}
}
