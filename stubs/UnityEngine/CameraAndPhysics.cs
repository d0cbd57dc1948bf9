// Stand-in for Unity engine pieces used by the controller mod: inspector attributes, RequireComponent, Camera, layers, plain physics look-ups and JsonUtility.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
	public abstract partial class PropertyAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public partial class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;

		public HeaderAttribute(string header)
		{
			this.header = header;
		}
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public partial class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;

		public TooltipAttribute(string tooltip)
		{
			this.tooltip = tooltip;
		}
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public partial class RangeAttribute : PropertyAttribute
	{
		public readonly float min;
		public readonly float max;

		public RangeAttribute(float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}

	/// <summary>AddComponent adds the required components first when the object lacks them.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed partial class RequireComponent : Attribute
	{
		public Type m_Type0;
		public Type m_Type1;
		public Type m_Type2;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}

		public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent)
		{
			m_Type1 = requiredComponent2;
		}

		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2)
		{
			m_Type2 = requiredComponent3;
		}

		internal static void AddRequired(GameObject go, Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (t != null && go.GetComponent(t) == null)
					{
						go.AddComponent(t);
					}
				}
			}
		}
	}

	public partial class Camera : Behaviour
	{
		public static Camera main { get; set; }
	}

	/// <summary>Layer names are kept in a table: the engine's built-in ones, then each new name gets the next free layer from 8.</summary>
	public partial struct LayerMask
	{
		private static readonly List<string> s_Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

		private int m_Mask;

		public int value
		{
			get => m_Mask;
			set => m_Mask = value;
		}

		public static implicit operator int(LayerMask mask) => mask.m_Mask;

		public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };

		public static int NameToLayer(string layerName)
		{
			int i = s_Names.IndexOf(layerName);
			if (i < 0 && !string.IsNullOrEmpty(layerName) && s_Names.Count < 32)
			{
				s_Names.Add(layerName);
				i = s_Names.Count - 1;
			}
			return i;
		}

		public static string LayerToName(int layer) => layer >= 0 && layer < s_Names.Count ? s_Names[layer] : "";

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}

	/// <summary>Plain: a collider sits at its transform's position.</summary>
	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public partial struct Ray
	{
		public Vector3 origin { get; set; }
		public Vector3 direction { get; set; }

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}

		public Vector3 GetPoint(float distance) => origin + direction * distance;
	}

	public partial struct RaycastHit
	{
		public Vector3 point { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
	}

	public static partial class Physics
	{
		/// <summary>The enabled colliders on active objects of the mask's layers whose position lies within the radius.</summary>
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
			Object.FindObjectsOfType<Collider>()
				.Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && Vector3.Distance(c.transform.position, position) <= radius)
				.ToArray();
	}

	/// <summary>Hands on to Newtonsoft.Json.</summary>
	public static partial class JsonUtility
	{
		public static string ToJson(object obj) => ToJson(obj, false);

		public static string ToJson(object obj, bool prettyPrint) =>
			obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None);

		public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public partial class UnityEvent
	{
		private readonly List<UnityAction> m_Listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) => m_Listeners.Add(call);

		public void RemoveListener(UnityAction call) => m_Listeners.Remove(call);

		public void RemoveAllListeners() => m_Listeners.Clear();

		public void Invoke()
		{
			foreach (UnityAction call in m_Listeners.ToArray())
			{
				call();
			}
		}
	}
}
