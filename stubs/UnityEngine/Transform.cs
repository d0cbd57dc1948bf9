// Stand-in for the Unity engine's Transform: parent, children, Find by path, and plain positions (no rotation or scale applied to children).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		public Vector3 localPosition { get; set; }

		public Quaternion localRotation { get; set; } = Quaternion.identity;

		public Vector3 localScale { get; set; } = Vector3.one;

		public Vector3 position
		{
			get => m_Parent == null ? localPosition : m_Parent.position + localPosition;
			set => localPosition = m_Parent == null ? value : value - m_Parent.position;
		}

		public Quaternion rotation
		{
			get => m_Parent == null ? localRotation : m_Parent.rotation * localRotation;
			set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
		}

		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 right => rotation * Vector3.right;

		public Vector3 up => rotation * Vector3.up;

		public Transform parent
		{
			get => m_Parent;
			set => SetParent(value, true);
		}

		public Transform root => m_Parent == null ? this : m_Parent.root;

		public int childCount => m_Children.Count;

		public Transform GetChild(int index) => m_Children[index];

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (m_Parent == p)
			{
				return;
			}
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 world = position;
			m_Parent?.m_Children.Remove(this);
			m_Parent = p;
			p?.m_Children.Add(this);
			// Only the world position is kept here, unlike Unity, which also keeps the world
			// rotation and scale.
			if (worldPositionStays)
			{
				position = world;
			}
			if (wasActive != gameObject.activeInHierarchy)
			{
				gameObject.PropagateActive(gameObject.activeInHierarchy);
			}
		}

		public Transform Find(string n)
		{
			Transform current = this;
			foreach (string part in n.Split('/'))
			{
				current = current.m_Children.Find(c => c.name == part);
				if (current == null)
				{
					return null;
				}
			}
			return current;
		}

		/// <summary>
		/// A root gives 0 here, and SetSiblingIndex leaves a root where it is, unlike Unity, which
		/// orders root objects within the scene.
		/// </summary>
		public int GetSiblingIndex() => m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this);

		public void SetSiblingIndex(int index)
		{
			if (m_Parent == null)
			{
				return;
			}
			m_Parent.m_Children.Remove(this);
			m_Parent.m_Children.Insert(System.Math.Max(0, System.Math.Min(index, m_Parent.m_Children.Count)), this);
		}

		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

		/// <summary>Moves hierarchy and local values from the transform this one replaces (RectTransform added to a GameObject).</summary>
		internal void TakeOver(Transform old)
		{
			CopyFrom(old);
			m_Parent = old.m_Parent;
			if (m_Parent != null)
			{
				m_Parent.m_Children[m_Parent.m_Children.IndexOf(old)] = this;
			}
			m_Children.AddRange(old.m_Children);
			foreach (Transform c in m_Children)
			{
				c.m_Parent = this;
			}
		}

		internal virtual void CopyFrom(Transform other)
		{
			localPosition = other.localPosition;
			localRotation = other.localRotation;
			localScale = other.localScale;
		}
	}
}
