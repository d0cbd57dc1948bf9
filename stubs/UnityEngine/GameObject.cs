// Stand-in for the Unity engine's GameObject, Component, Behaviour and MonoBehaviour: components, hierarchy, activation and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		private bool m_ActiveSelf = true;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			AddComponentInternal(typeof(Transform));
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		public Transform transform { get; private set; }

		public GameObject gameObject => this;

		public int layer { get; set; }

		/// <summary>
		/// Any string is accepted here, whereas Unity throws a UnityException when a tag that is
		/// not defined in the project is assigned; CompareTag here is likewise a plain string
		/// comparison, with no check that the tag exists.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool CompareTag(string t) => tag == t;

		public bool activeSelf => m_ActiveSelf;

		public bool activeInHierarchy => !m_Destroyed && m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			m_ActiveSelf = value;
			if (wasActive != activeInHierarchy)
			{
				PropagateActive(activeInHierarchy);
			}
		}

		internal void PropagateActive(bool active)
		{
			foreach (Component c in m_Components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					if (active)
					{
						mb.OnBecameActive();
					}
					else
					{
						mb.OnBecameInactive();
					}
				}
			}
			foreach (Transform child in transform.m_Children.ToArray())
			{
				if (child.gameObject.m_ActiveSelf)
				{
					child.gameObject.PropagateActive(active);
				}
			}
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			RequireComponent.AddRequired(this, componentType);
			Component c = AddComponentInternal(componentType);
			if (c is MonoBehaviour mb && activeInHierarchy)
			{
				mb.OnBecameActive();
			}
			return c;
		}

		private Component AddComponentInternal(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			if (c is Transform t)
			{
				Transform old = transform;
				if (old != null)
				{
					t.TakeOver(old);
					m_Components[m_Components.IndexOf(old)] = t;
					old.m_Destroyed = true;
					s_Live.Remove(old);
				}
				else
				{
					m_Components.Add(t);
				}
				transform = t;
				return t;
			}
			m_Components.Add(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c));

		public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();

		public Component[] GetComponents(Type type) => m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();

		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

		public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

		public Component GetComponentInChildren(Type type) => GetComponentsInChildren(type, false).FirstOrDefault();

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var result = new List<Component>();
			Collect(this, type, includeInactive, result);
			return result.ToArray();
		}

		private static void Collect(GameObject go, Type type, bool includeInactive, List<Component> result)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			result.AddRange(go.GetComponents(type));
			foreach (Transform child in go.transform.m_Children)
			{
				Collect(child.gameObject, type, includeInactive, result);
			}
		}

		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

		public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var result = new List<T>();
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (includeInactive || t.gameObject.activeInHierarchy)
				{
					result.AddRange(t.gameObject.GetComponents<T>());
				}
			}
			return result.ToArray();
		}

		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				return s_Live.OfType<GameObject>()
					.Where(g => g.activeInHierarchy && g.transform.parent == null && g.name == parts[0])
					.Select(g => g.transform.Find(parts[1])?.gameObject)
					.FirstOrDefault(g => g != null && g.activeInHierarchy);
			}
			return s_Live.OfType<GameObject>().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
		}

		internal override void OnDestroyObject()
		{
			if (m_Destroyed)
			{
				return;
			}
			foreach (Transform child in transform.m_Children.ToArray())
			{
				child.gameObject.OnDestroyObject();
			}
			foreach (Component c in m_Components.ToArray())
			{
				c.OnDestroyObject();
			}
			transform.parent?.m_Children.Remove(transform);
			base.OnDestroyObject();
		}

		internal override Object CloneObject(Transform parent)
		{
			GameObject go = CloneTree(parent);
			if (go.activeInHierarchy)
			{
				go.PropagateActive(true);
			}
			return go;
		}

		private GameObject CloneTree(Transform parent)
		{
			var go = new GameObject(name);
			go.m_ActiveSelf = m_ActiveSelf;
			go.layer = layer;
			go.tag = tag;
			if (transform.GetType() != typeof(Transform))
			{
				go.AddComponentInternal(transform.GetType());
			}
			go.transform.CopyFrom(transform);
			if (parent != null)
			{
				go.transform.SetParent(parent, false);
			}
			foreach (Component c in m_Components)
			{
				if (!(c is Transform))
				{
					go.m_Components.Add(c.CloneComponent(go));
				}
			}
			foreach (Transform child in transform.m_Children)
			{
				child.gameObject.CloneTree(go.transform);
			}
			foreach (Component c in go.m_Components.ToArray())
			{
				c.InvokeCloned();
			}
			return go;
		}
	}

	public partial class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject => m_GameObject;

		public Transform transform => m_GameObject?.transform;

		public override string name
		{
			get => m_GameObject?.name;
			set => m_GameObject.name = value;
		}

		public string tag
		{
			get => m_GameObject.tag;
			set => m_GameObject.tag = value;
		}

		public bool CompareTag(string t) => m_GameObject.CompareTag(t);

		public T GetComponent<T>() => m_GameObject.GetComponent<T>();

		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);

		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

		public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);

		public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();

		public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);

		public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();

		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

		public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

		public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);

		public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);

		internal Component CloneComponent(GameObject owner)
		{
			// MemberwiseClone copies every field shallowly, private and non-serialized ones
			// included, and references to objects inside the copied hierarchy still point at the
			// originals. Unity's Instantiate copies only serialized fields and remaps such
			// references to the clones.
			var clone = (Component)MemberwiseClone();
			clone.ResetIdentity();
			clone.m_GameObject = owner;
			clone.ResetState();
			return clone;
		}

		internal virtual void ResetState()
		{
		}

		/// <summary>Stand-in hook: runs on a fresh clone made by Instantiate, before its Awake, to copy owned collections.</summary>
		protected virtual void OnCloned()
		{
		}

		internal void InvokeCloned() => OnCloned();

		internal override void OnDestroyObject()
		{
			if (m_Destroyed)
			{
				return;
			}
			m_GameObject?.m_Components.Remove(this);
			base.OnDestroyObject();
		}
	}

	public partial class Behaviour : Component
	{
		private bool m_Enabled = true;

		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value)
				{
					return;
				}
				m_Enabled = value;
				if (this is MonoBehaviour mb)
				{
					mb.OnEnabledChanged();
				}
			}
		}

		public bool isActiveAndEnabled => m_Enabled && gameObject != null && gameObject.activeInHierarchy;
	}

	public partial class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;
		private bool m_Running;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		internal override void ResetState()
		{
			m_Awoken = false;
			m_Started = false;
			m_Running = false;
			typeof(MonoBehaviour).GetField(nameof(m_Coroutines), BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, new List<Coroutine>());
		}

		internal void OnBecameActive()
		{
			if (!m_Awoken)
			{
				m_Awoken = true;
				SendMessageInternal("Awake");
				if (m_Destroyed)
				{
					return;
				}
			}
			if (enabled && !m_Running && gameObject.activeInHierarchy)
			{
				m_Running = true;
				SendMessageInternal("OnEnable");
			}
		}

		internal void OnBecameInactive()
		{
			if (m_Running)
			{
				m_Running = false;
				SendMessageInternal("OnDisable");
			}
			m_Coroutines.Clear();
		}

		internal void OnEnabledChanged()
		{
			if (!m_Awoken || gameObject == null || !gameObject.activeInHierarchy)
			{
				return;
			}
			if (enabled && !m_Running)
			{
				m_Running = true;
				SendMessageInternal("OnEnable");
			}
			else if (!enabled && m_Running)
			{
				m_Running = false;
				SendMessageInternal("OnDisable");
			}
		}

		internal bool IsRunning => m_Running && !m_Destroyed;

		internal override void OnDestroyObject()
		{
			if (m_Destroyed)
			{
				return;
			}
			OnBecameInactive();
			if (m_Awoken)
			{
				SendMessageInternal("OnDestroy");
			}
			base.OnDestroyObject();
		}

		private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo FindMessage(Type type, string message)
		{
			if (!s_Messages.TryGetValue((type, message), out MethodInfo method))
			{
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
				{
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
						null, Type.EmptyTypes, null);
				}
				s_Messages[(type, message)] = method;
			}
			return method;
		}

		/// <summary>Calls a message such as Update by name; an exception is logged, as the engine does, and does not stop the frame.</summary>
		internal void SendMessageInternal(string message)
		{
			MethodInfo method = FindMessage(GetType(), message);
			if (method == null)
			{
				return;
			}
			try
			{
				object result = method.Invoke(this, null);
				if (result is IEnumerator routine && message == "Start")
				{
					StartCoroutine(routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		/// <summary>
		/// The routine starts even when the GameObject is inactive or destroyed; Unity refuses that
		/// case and logs an error instead. As in Unity, the first step runs at once, inside this
		/// call.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine(routine);
			m_Coroutines.Add(co);
			co.Advance();
			return co;
		}

		public void StopCoroutine(Coroutine routine) => m_Coroutines.Remove(routine);

		public void StopCoroutine(IEnumerator routine) => m_Coroutines.RemoveAll(c => c.Routine == routine);

		public void StopAllCoroutines() => m_Coroutines.Clear();

	}
}
