// Stand-in for the Unity engine's Object: name, instance id, Destroy, Instantiate and look-ups over live objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class Object
	{
		private static int s_NextId;
		internal static readonly List<Object> s_Live = new List<Object>();

		private int m_InstanceId = --s_NextId;
		private string m_Name = "";
		internal bool m_Destroyed;
		internal bool m_DontDestroy;

		public Object()
		{
			s_Live.Add(this);
		}

		public virtual string name
		{
			get => m_Name;
			set => m_Name = value;
		}

		public int GetInstanceID() => m_InstanceId;

		private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

		public static implicit operator bool(Object o) => !IsNull(o);

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn)
			{
				return an && bn;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

		public override int GetHashCode() => m_InstanceId;

		public override string ToString() => $"{name} ({GetType().FullName})";

		/// <summary>Destroys at once: OnDisable and OnDestroy run, then the object compares equal to null.</summary>
		public static void Destroy(Object obj)
		{
			if (IsNull(obj))
			{
				return;
			}
			obj.OnDestroyObject();
		}

		/// <summary>
		/// The delay t is ignored and the object is destroyed at once, unlike Unity, which destroys
		/// it after t seconds.
		/// </summary>
		public static void Destroy(Object obj, float t) => Destroy(obj);

		internal virtual void OnDestroyObject()
		{
			m_Destroyed = true;
			s_Live.Remove(this);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (target is Component c)
			{
				target = c.gameObject;
			}
			if (target is GameObject go)
			{
				// The flag is set on the root even when target sits under a parent, unlike Unity,
				// which only keeps root objects and gives a warning for any other.
				go.transform.root.gameObject.m_DontDestroy = true;
			}
			else if (!IsNull(target))
			{
				target.m_DontDestroy = true;
			}
		}

		internal virtual Object CloneObject(Transform parent) => (Object)MemberwiseCloneObject();

		private object MemberwiseCloneObject()
		{
			var clone = (Object)MemberwiseClone();
			clone.ResetIdentity();
			return clone;
		}

		internal void ResetIdentity()
		{
			m_InstanceId = --s_NextId;
			m_Destroyed = false;
			m_DontDestroy = false;
			s_Live.Add(this);
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original, null);

		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

		/// <summary>
		/// worldPositionStays is ignored in this stub, unlike Unity, which uses it to choose
		/// whether the clone keeps its world or its local position under parent.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent);

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T clone = Instantiate(original);
			Transform t = clone is GameObject g ? g.transform : (clone as Component)?.transform;
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return clone;
		}

		public static Object Instantiate(Object original) => Instantiate(original, null);

		public static Object Instantiate(Object original, Transform parent)
		{
			if (IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			if (original is Component comp)
			{
				GameObject go = (GameObject)comp.gameObject.CloneObject(parent);
				int index = comp.gameObject.m_Components.IndexOf(comp);
				return go.m_Components[index];
			}
			Object o = original.CloneObject(parent);
			o.name = original.name + "(Clone)";
			return o;
		}

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

		public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();

		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
			FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();

		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

		public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);

		public static Object[] FindObjectsOfType(Type type, bool includeInactive) =>
			s_Live.Where(o => type.IsInstanceOfType(o) && !o.m_Destroyed && (includeInactive || IsActive(o))).ToArray();

		private static bool IsActive(Object o) => o switch
		{
			GameObject g => g.activeInHierarchy,
			Component c => c.gameObject != null && c.gameObject.activeInHierarchy,
			_ => true,
		};
	}

	public static partial class Resources
	{
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);

		public static Object[] FindObjectsOfTypeAll(Type type) => Object.FindObjectsOfType(type, true);
	}

	public partial class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		/// <summary>
		/// No Awake or OnEnable message is sent here, unlike Unity's CreateInstance, which calls
		/// both.
		/// </summary>
		public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
	}
}

namespace UnityEngine
{
	public partial class Sprite : Object
	{
	}
}
