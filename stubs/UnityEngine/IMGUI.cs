// Stand-in for the engine's immediate-mode GUI (GUI, GUILayout, GUIUtility, Event, GUISkin, GUIStyle, Matrix4x4): windows run at once; controls return what the caller set for them this frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		KeyDown = 4,
		KeyUp = 5,
		Repaint = 7,
		Layout = 8,
		Used = 12,
	}

	/// <summary>The GUI event of this frame: KeyDown for a key that went down in it (the lowest key code), else Repaint.</summary>
	public sealed partial class Event
	{
		public static Event current { get; private set; } = new Event();

		public EventType type { get; set; } = EventType.Repaint;

		public KeyCode keyCode { get; set; }

		public void Use() => type = EventType.Used;

		internal static void BeginFrame()
		{
			KeyCode down = Enum.GetValues<KeyCode>().FirstOrDefault(k => k != KeyCode.None && Input.GetKeyDown(k));
			current = down == KeyCode.None ? new Event() : new Event { type = EventType.KeyDown, keyCode = down };
		}
	}

	public partial class GUIUtility
	{
		public static string systemCopyBuffer { get; set; } = "";
	}

	public partial class GUIStyle
	{
		public int fontSize { get; set; }
	}

	public partial class GUISkin : ScriptableObject
	{
		public GUIStyle window { get; set; } = new GUIStyle();
		public GUIStyle button { get; set; } = new GUIStyle();
		public GUIStyle label { get; set; } = new GUIStyle();
		public GUIStyle toggle { get; set; } = new GUIStyle();
		public GUIStyle box { get; set; } = new GUIStyle();
		public GUIStyle textField { get; set; } = new GUIStyle();
	}

	public sealed partial class GUILayoutOption
	{
		internal readonly string kind;
		internal readonly float value;

		internal GUILayoutOption(string kind, float value)
		{
			this.kind = kind;
			this.value = value;
		}
	}

	public partial struct Matrix4x4
	{
		public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

		public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

		/// <summary>Translation, rotation and scale in one matrix.</summary>
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			float x = q.x, y = q.y, z = q.z, w = q.w;
			return new Matrix4x4
			{
				m00 = (1f - 2f * (y * y + z * z)) * s.x, m01 = 2f * (x * y - z * w) * s.y, m02 = 2f * (x * z + y * w) * s.z, m03 = pos.x,
				m10 = 2f * (x * y + z * w) * s.x, m11 = (1f - 2f * (x * x + z * z)) * s.y, m12 = 2f * (y * z - x * w) * s.z, m13 = pos.y,
				m20 = 2f * (x * z - y * w) * s.x, m21 = 2f * (y * z + x * w) * s.y, m22 = (1f - 2f * (x * x + y * y)) * s.z, m23 = pos.z,
				m33 = 1f,
			};
		}
	}

	/// <summary>
	/// A control is named by its text; a text field, slider or selection grid, which has none, by the last label drawn
	/// before it. The nth control of a name in a frame is picked by its index. Disabled controls (GUI.enabled false)
	/// take no input.
	/// </summary>
	public static partial class GUI
	{
		public delegate void WindowFunction(int id);

		private static readonly Dictionary<(string, int), object> s_Input = new Dictionary<(string, int), object>();
		private static readonly Dictionary<string, int> s_Seen = new Dictionary<string, int>();
		private static string s_LastLabel = "";

		public static GUISkin skin { get; set; } = ScriptableObject.CreateInstance<GUISkin>();
		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static bool enabled { get; set; } = true;

		/// <summary>Stand-in: every text drawn in the last GUI pass (labels, buttons, toggles, fields, grids, window titles).</summary>
		public static List<string> drawnTexts { get; } = new List<string>();

		/// <summary>Stand-in: in the next frame the named control returns this value (a button: true clicks it).</summary>
		public static void SetInput(string name, object value, int index = 0) => s_Input[(name, index)] = value;

		public static void Click(string name, int index = 0) => SetInput(name, true, index);

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			Draw(text);
			func(id);
			return clientRect;
		}

		public static void Box(Rect position, string text, GUIStyle style) => Draw(text);

		public static void DragWindow()
		{
		}

		internal static void Draw(string text)
		{
			drawnTexts.Add(text);
		}

		internal static void DrawLabel(string text)
		{
			Draw(text);
			s_LastLabel = text;
		}

		/// <summary>The value the caller set for this control, else the control's own.</summary>
		internal static T Take<T>(string name, T value)
		{
			name ??= s_LastLabel;
			s_Seen.TryGetValue(name, out int n);
			s_Seen[name] = n + 1;
			return enabled && s_Input.TryGetValue((name, n), out object set) ? (T)Convert.ChangeType(set, typeof(T)) : value;
		}

		internal static void BeginFrame()
		{
			drawnTexts.Clear();
			s_Seen.Clear();
			s_LastLabel = "";
			enabled = true;
			Event.BeginFrame();
		}

		internal static void ResetState()
		{
			s_Input.Clear();
			GUIUtility.systemCopyBuffer = "";
			matrix = Matrix4x4.identity;
			color = backgroundColor = Color.white;
		}

		[ModuleInitializer]
		internal static void Hook()
		{
			EngineLoop.BeforeOnGUI += BeginFrame;
			EngineLoop.EndOfFrame += s_Input.Clear;
			EngineLoop.OnReset += ResetState;
		}
	}

	public static partial class GUILayout
	{
		public static GUILayoutOption Width(float width) => new GUILayoutOption("Width", width);
		public static GUILayoutOption Height(float height) => new GUILayoutOption("Height", height);

		public static void BeginVertical(params GUILayoutOption[] options)
		{
		}

		public static void EndVertical()
		{
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
		}

		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options)
		{
		}

		public static void EndHorizontal()
		{
		}

		public static void Space(float pixels)
		{
		}

		public static void FlexibleSpace()
		{
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;

		public static void EndScrollView()
		{
		}

		public static void Label(string text, params GUILayoutOption[] options) => GUI.DrawLabel(text);

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.DrawLabel(text);

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			GUI.Draw(text);
			return GUI.Take(text, false);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			GUI.Draw(text);
			return GUI.Take(text, value);
		}

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			GUI.Draw(text);
			return GUI.Take(null, text);
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) =>
			GUI.Take(null, value);

		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
		{
			foreach (string t in texts)
			{
				GUI.Draw(t);
			}
			return GUI.Take(null, selected);
		}
	}
}
