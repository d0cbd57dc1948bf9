// Stand-in for the Unity engine's runtime services: Time, Debug, Application, Screen, Cursor, PlayerPrefs, coroutines and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static partial class Time
	{
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		/// <summary>
		/// Frame-stepped time that only moves when EngineLoop.Step runs, unlike Unity, which reads
		/// a real clock that keeps running between frames.
		/// </summary>
		public static float realtimeSinceStartup => unscaledTime;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4,
	}

	public static partial class Debug
	{
		private static readonly object s_Lock = new object();

		public static void Log(object message) => Write(LogType.Log, message, "");
		/// <summary>
		/// The context object is dropped in this stub, unlike Unity, which links the message to it.
		/// </summary>
		public static void Log(object message, Object context) => Log(message);
		public static void LogWarning(object message) => Write(LogType.Warning, message, "");
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogError(object message) => Write(LogType.Error, message, "");
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogException(Exception exception) =>
			Write(LogType.Exception, exception == null ? "null" : $"{exception.GetType().Name}: {exception.Message}", exception?.StackTrace ?? "");
		public static void LogException(Exception exception, Object context) => LogException(exception);

		private static void Write(LogType type, object message, string stackTrace)
		{
			string text = message?.ToString() ?? "Null";
			lock (s_Lock)
			{
				Console.Out.WriteLine(text);
				Console.Out.Flush();
			}
			Application.RaiseLog(text, stackTrace, type);
		}
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
	}

	public static partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;

		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		/// <summary>
		/// dataPath, persistentDataPath and systemLanguage can be set here, and both paths sit
		/// under the temporary folder, unlike Unity, where all three are read-only and come from
		/// the platform.
		/// </summary>
		public static string dataPath { get; set; } = Path.Combine(Path.GetTempPath(), "standin-game", "Data");
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "standin-game", "Persistent");

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
		}

		internal static void ResetState()
		{
			logMessageReceived = null;
			logMessageReceivedThreaded = null;
			systemLanguage = SystemLanguage.English;
		}
	}

	public static partial class Screen
	{
		/// <summary>
		/// Settable fixed values in this stub, unlike Unity, where width and height are read-only
		/// and give the real window size.
		/// </summary>
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
	}

	public enum CursorLockMode
	{
		None = 0,
		Locked = 1,
		Confined = 2,
	}

	public static partial class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
	}

	/// <summary>In memory only.</summary>
	public static partial class PlayerPrefs
	{
		private static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

		public static void SetInt(string key, int value) => s_Values[key] = value;
		public static int GetInt(string key, int defaultValue = 0) => s_Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static void SetFloat(string key, float value) => s_Values[key] = value;
		public static float GetFloat(string key, float defaultValue = 0f) => s_Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
		public static void SetString(string key, string value) => s_Values[key] = value;
		public static string GetString(string key, string defaultValue = "") => s_Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		public static bool HasKey(string key) => s_Values.ContainsKey(key);
		public static void DeleteKey(string key) => s_Values.Remove(key);
		public static void DeleteAll() => s_Values.Clear();

		/// <summary>Stand-in: counts saves, so a caller can see one happened.</summary>
		public static int SaveCount { get; private set; }

		public static void Save() => SaveCount++;
	}

	public partial class YieldInstruction
	{
		/// <summary>Stand-in: true while the coroutine must keep waiting.</summary>
		internal virtual bool KeepWaiting => false;
	}

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		private readonly float m_Until;

		public WaitForSeconds(float seconds)
		{
			// The deadline is fixed when the object is built, so an instance made early or yielded
			// a second time may wait less or not at all, unlike Unity, which starts timing each
			// time a coroutine yields it.
			m_Until = Time.time + seconds;
		}

		internal override bool KeepWaiting => Time.time < m_Until - 1e-5f;
	}

	public abstract partial class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset()
		{
		}
	}

	public sealed partial class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> m_Predicate;

		public WaitUntil(Func<bool> predicate)
		{
			m_Predicate = predicate;
		}

		public override bool keepWaiting => !m_Predicate();
	}

	/// <summary>Runs its routine a step at a time: at once when started, then once a frame after Update while what it yielded still waits.</summary>
	public sealed partial class Coroutine : YieldInstruction
	{
		private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		private object m_Waiting;

		internal Coroutine(IEnumerator routine)
		{
			Routine = routine;
			m_Stack.Push(routine);
		}

		internal IEnumerator Routine { get; }

		internal bool Done => m_Stack.Count == 0;

		internal override bool KeepWaiting => !Done;

		internal void Advance()
		{
			if (m_Waiting is YieldInstruction y && y.KeepWaiting)
			{
				return;
			}
			m_Waiting = null;
			while (m_Stack.Count > 0)
			{
				IEnumerator top = m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					m_Stack.Clear();
					return;
				}
				if (!more)
				{
					m_Stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					m_Stack.Push(nested);
					continue;
				}
				m_Waiting = current;
				return;
			}
		}
	}

	/// <summary>
	/// Stand-in for the engine's player loop. A host or a test calls Step to run one frame: time advances, then Start
	/// (first frame of a behaviour), Update, coroutines, LateUpdate and OnGUI run on every active, enabled behaviour.
	/// </summary>
	public static partial class EngineLoop
	{
		/// <summary>Stand-in hook run after LateUpdate and before OnGUI each frame (the IMGUI stand-in sets it up).</summary>
		public static event Action BeforeOnGUI;

		/// <summary>Stand-in hook run at the end of each frame, after the frame's input edges are cleared.</summary>
		public static event Action EndOfFrame;

		/// <summary>Stand-in hook run by Reset, so other stand-ins clear their state.</summary>
		public static event Action OnReset;

		public static void Step(float deltaTime = 0.02f)
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = deltaTime;
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.unscaledTime += deltaTime;
			Time.time += Time.deltaTime;
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (mb.IsRunning && !mb.m_Started)
				{
					mb.m_Started = true;
					mb.SendMessageInternal("Start");
				}
			}
			Send("Update");
			foreach (MonoBehaviour mb in Behaviours())
			{
				foreach (Coroutine co in mb.m_Coroutines.ToArray())
				{
					if (!mb.m_Destroyed && mb.m_Coroutines.Contains(co))
					{
						co.Advance();
						if (co.Done)
						{
							mb.m_Coroutines.Remove(co);
						}
					}
				}
			}
			Send("LateUpdate");
			BeforeOnGUI?.Invoke();
			Send("OnGUI");
			Input.EndFrame();
			EndOfFrame?.Invoke();
		}

		public static void Run(int frames, float deltaTime = 0.02f)
		{
			for (int i = 0; i < frames; i++)
			{
				Step(deltaTime);
			}
		}

		private static MonoBehaviour[] Behaviours() => Object.s_Live.OfType<MonoBehaviour>().ToArray();

		private static void Send(string message)
		{
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (mb.IsRunning && mb.m_Started)
				{
					mb.SendMessageInternal(message);
				}
			}
		}

		/// <summary>Destroys every object and clears time, input, prefs and the engine's events: a fresh start for each test.</summary>
		public static void Reset()
		{
			foreach (GameObject go in Object.s_Live.OfType<GameObject>().Where(g => g.transform.parent == null).ToArray())
			{
				Object.Destroy(go);
			}
			Object.s_Live.RemoveAll(o => o.m_Destroyed);
			Time.frameCount = 0;
			Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = 0f;
			Time.timeScale = 1f;
			Input.ResetState();
			PlayerPrefs.DeleteAll();
			Application.ResetState();
			OnReset?.Invoke();
		}
	}
}
