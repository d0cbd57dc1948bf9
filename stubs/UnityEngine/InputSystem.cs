// Stand-in for Unity's Input System package (UnityEngine.InputSystem): devices with controls the caller sets, edges lasting one frame, device changes.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
	public enum InputDeviceChange
	{
		Added,
		Removed,
		Disconnected,
		Reconnected,
		Enabled,
		Disabled,
		UsageChanged,
		ConfigurationChanged,
		SoftReset,
		HardReset,
	}

	public partial class InputDevice
	{
		public string name { get; set; }

		public InputDevice()
		{
			name = GetType().Name;
		}

		public override string ToString() => name;
	}

	public static partial class InputSystem
	{
		private static readonly List<InputDevice> s_Devices = new List<InputDevice>();

		public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

		public static IReadOnlyList<InputDevice> devices => s_Devices;

		/// <summary>Adds a device, makes it the current one of its kind and raises onDeviceChange (Added).</summary>
		public static T AddDevice<T>() where T : InputDevice, new()
		{
			var device = new T();
			AddDevice(device);
			return device;
		}

		public static void AddDevice(InputDevice device)
		{
			s_Devices.Add(device);
			switch (device)
			{
				case Gamepad g:
					Gamepad.current = g;
					break;
				case Mouse m:
					Mouse.current = m;
					break;
				case Keyboard k:
					Keyboard.current = k;
					break;
			}
			onDeviceChange?.Invoke(device, InputDeviceChange.Added);
		}

		/// <summary>Removes a device (it is no longer current) and raises onDeviceChange (Removed).</summary>
		public static void RemoveDevice(InputDevice device)
		{
			s_Devices.Remove(device);
			if (Gamepad.current == device)
			{
				Gamepad.current = null;
			}
			if (Mouse.current == device)
			{
				Mouse.current = null;
			}
			if (Keyboard.current == device)
			{
				Keyboard.current = null;
			}
			onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
		}

		static InputSystem()
		{
			EngineLoop.OnReset += () =>
			{
				s_Devices.Clear();
				Gamepad.current = null;
				Mouse.current = null;
				Keyboard.current = null;
			};
		}

		/// <summary>Stand-in: makes sure the reset hook is in place before a test sets devices.</summary>
		internal static void EnsureHooked()
		{
		}
	}

	public partial class Gamepad : InputDevice
	{
		private static Gamepad s_Current;

		/// <summary>Settable by the caller; null when no pad is connected.</summary>
		public static Gamepad current
		{
			get => s_Current;
			set
			{
				InputSystem.EnsureHooked();
				s_Current = value;
			}
		}

		public StickControl leftStick { get; } = new StickControl();
		public StickControl rightStick { get; } = new StickControl();
		public DpadControl dpad { get; } = new DpadControl();
		public ButtonControl buttonSouth { get; } = new ButtonControl();
		public ButtonControl buttonEast { get; } = new ButtonControl();
		public ButtonControl buttonWest { get; } = new ButtonControl();
		public ButtonControl buttonNorth { get; } = new ButtonControl();
		public ButtonControl leftShoulder { get; } = new ButtonControl();
		public ButtonControl rightShoulder { get; } = new ButtonControl();
		public ButtonControl leftTrigger { get; } = new ButtonControl();
		public ButtonControl rightTrigger { get; } = new ButtonControl();
		public ButtonControl leftStickButton { get; } = new ButtonControl();
		public ButtonControl rightStickButton { get; } = new ButtonControl();
		public ButtonControl startButton { get; } = new ButtonControl();
		public ButtonControl selectButton { get; } = new ButtonControl();

		/// <summary>Stand-in: the motor speeds last set.</summary>
		public float lowFrequencyMotorSpeed { get; private set; }

		public float highFrequencyMotorSpeed { get; private set; }

		public void SetMotorSpeeds(float lowFrequency, float highFrequency)
		{
			lowFrequencyMotorSpeed = lowFrequency;
			highFrequencyMotorSpeed = highFrequency;
		}

		public void ResetHaptics() => SetMotorSpeeds(0f, 0f);

		public void MakeCurrent() => current = this;
	}

	public partial class Mouse : InputDevice
	{
		private static Mouse s_Current;

		public static Mouse current
		{
			get => s_Current;
			set
			{
				InputSystem.EnsureHooked();
				s_Current = value;
			}
		}

		public Vector2Control position { get; } = new Vector2Control();
		public Vector2Control delta { get; } = new Vector2Control();
		public Vector2Control scroll { get; } = new Vector2Control();
		public ButtonControl leftButton { get; } = new ButtonControl();
		public ButtonControl rightButton { get; } = new ButtonControl();
		public ButtonControl middleButton { get; } = new ButtonControl();

		/// <summary>Moves the pointer: the position reads the new value at once.</summary>
		public void WarpCursorPosition(Vector2 position) => this.position.SetValue(position);

		public void MakeCurrent() => current = this;
	}

	/// <summary>Keys by the input system's names (not KeyCode).</summary>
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

	public partial class Keyboard : InputDevice
	{
		private static Keyboard s_Current = new Keyboard();
		private readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

		public static Keyboard current
		{
			get => s_Current;
			set
			{
				InputSystem.EnsureHooked();
				s_Current = value;
			}
		}

		public KeyControl this[Key key]
		{
			get
			{
				if (!m_Keys.TryGetValue(key, out KeyControl control))
				{
					control = new KeyControl(key);
					m_Keys[key] = control;
				}
				return control;
			}
		}

		public KeyControl leftCtrlKey => this[Key.LeftCtrl];
		public KeyControl leftShiftKey => this[Key.LeftShift];
		public KeyControl fKey => this[Key.F];

		public void MakeCurrent() => current = this;
	}
}

namespace UnityEngine.InputSystem.Controls
{
	/// <summary>
	/// A button or an analogue button such as a trigger. The caller sets its value; it counts as pressed from 0.5
	/// (the press point), and a press or release is seen this frame until the end of the next frame step.
	/// </summary>
	public partial class ButtonControl
	{
		private static readonly List<ButtonControl> s_Edged = new List<ButtonControl>();
		private float m_Value;
		private bool m_Tap;

		static ButtonControl()
		{
			EngineLoop.EndOfFrame += EndFrame;
		}

		public float pressPoint { get; set; } = 0.5f;

		public virtual bool isPressed => m_Value >= pressPoint;

		public virtual bool wasPressedThisFrame => m_PressedThisFrame;

		public virtual bool wasReleasedThisFrame => m_ReleasedThisFrame;

		private bool m_PressedThisFrame;

		private bool m_ReleasedThisFrame;


		public float ReadValue() => m_Value;

		/// <summary>Stand-in: sets the value (1 or 0 for a plain button) and records a press or release edge.</summary>
		public void SetValue(float value)
		{
			bool was = isPressed;
			m_Value = value;
			if (isPressed != was)
			{
				if (isPressed)
				{
					m_PressedThisFrame = true;
				}
				else
				{
					m_ReleasedThisFrame = true;
				}
				s_Edged.Add(this);
			}
		}

		/// <summary>Stand-in: holds or releases the button.</summary>
		public void SetPressed(bool pressed) => SetValue(pressed ? 1f : 0f);

		/// <summary>Stand-in: the button goes down for the next frame and is released after it.</summary>
		public void Press()
		{
			SetPressed(true);
			m_Tap = true;
			s_Edged.Add(this);
		}

		private static void EndFrame()
		{
			ButtonControl[] edged = s_Edged.ToArray();
			s_Edged.Clear();
			foreach (ButtonControl b in edged)
			{
				b.m_PressedThisFrame = false;
				b.m_ReleasedThisFrame = false;
			}
			foreach (ButtonControl b in edged)
			{
				if (b.m_Tap)
				{
					b.m_Tap = false;
					b.SetPressed(false);
				}
			}
		}
	}

	/// <summary>A keyboard key: set directly, or held through the legacy Input state of the same physical key.</summary>
	public partial class KeyControl : ButtonControl
	{
		private readonly KeyCode m_LegacyKey;

		internal KeyControl(Key key)
		{
			keyCode = key;
			m_LegacyKey = ToKeyCode(key);
		}

		public Key keyCode { get; }

		public override bool isPressed => base.isPressed || Input.GetKey(m_LegacyKey);

		public override bool wasPressedThisFrame => base.wasPressedThisFrame || Input.GetKeyDown(m_LegacyKey);

		public override bool wasReleasedThisFrame => base.wasReleasedThisFrame || Input.GetKeyUp(m_LegacyKey);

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

	public partial class Vector2Control
	{
		private Vector2 m_Value;

		public Vector2 ReadValue() => m_Value;

		/// <summary>Stand-in: sets the value read from now on.</summary>
		public void SetValue(Vector2 value) => m_Value = value;
	}

	public partial class StickControl : Vector2Control
	{
	}

	public partial class DpadControl : Vector2Control
	{
	}
}
