// Stand-in for the engine's uGUI controls and helpers: Selectable, Button, Toggle, Slider, layout groups, CanvasScaler settings, UnityEvent<T0>, RectOffset, TextAnchor, Resources.Load; plain stored values, no layout or drawing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public partial class Canvas : Behaviour
	{
		/// <summary>Text is measured when read, so there is nothing to bring up to date.</summary>
		public static void ForceUpdateCanvases()
		{
		}
	}

	public partial class RectOffset
	{
		public int left;
		public int right;
		public int top;
		public int bottom;

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}
	}

	public enum TextAnchor
	{
		UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight,
	}

	public static partial class Resources
	{
		/// <summary>No assets ship with the stand-in, so nothing is found.</summary>
		public static T Load<T>(string path) where T : Object => null;
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public partial class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);
		public void RemoveListener(UnityAction<T0> call) => m_Calls.Remove(call);
		public void RemoveAllListeners() => m_Calls.Clear();

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in m_Calls.ToArray())
			{
				call(arg0);
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	public abstract partial class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}
	}

	public abstract partial class BaseRaycaster : UIBehaviour
	{
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public partial class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode
		{
			ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize,
		}

		public enum ScreenMatchMode
		{
			MatchWidthOrHeight, Expand, Shrink,
		}

		public ScaleMode uiScaleMode { get; set; }
		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
		public ScreenMatchMode screenMatchMode { get; set; }
		public float matchWidthOrHeight { get; set; }
	}

	public partial class GraphicRaycaster : BaseRaycaster
	{
	}

	public partial class Shadow : UIBehaviour
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
		public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
	}

	public abstract partial class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
		public TextAnchor childAlignment { get; set; }
	}

	public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
		public bool childControlWidth { get; set; } = true;
		public bool childControlHeight { get; set; } = true;
		public bool childForceExpandWidth { get; set; } = true;
		public bool childForceExpandHeight { get; set; } = true;
	}

	public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public partial class LayoutElement : UIBehaviour
	{
		public float preferredHeight { get; set; } = -1f;
		public float flexibleHeight { get; set; } = -1f;
	}

	public partial class Selectable : UIBehaviour
	{
	}

	/// <summary>A click (the pointer or submit) invokes onClick.</summary>
	public partial class Button : Selectable
	{
		public partial class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public partial class Toggle : Selectable
	{
		public partial class ToggleEvent : UnityEvent<bool>
		{
		}

		public ToggleEvent onValueChanged = new ToggleEvent();

		private bool m_IsOn;

		/// <summary>A change (a click or a set) raises onValueChanged with the new state.</summary>
		public bool isOn
		{
			get => m_IsOn;
			set
			{
				if (m_IsOn == value)
				{
					return;
				}
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public partial class Slider : Selectable
	{
		public partial class SliderEvent : UnityEvent<float>
		{
		}

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		private float m_MinValue;
		private float m_MaxValue = 1f;
		private float m_Value;

		public float minValue
		{
			get => m_MinValue;
			set
			{
				m_MinValue = value;
				this.value = m_Value;
			}
		}

		public float maxValue
		{
			get => m_MaxValue;
			set
			{
				m_MaxValue = value;
				this.value = m_Value;
			}
		}

		/// <summary>Kept within minValue..maxValue; a change (a drag or a set) raises onValueChanged with the new value.</summary>
		public float value
		{
			get => m_Value;
			set
			{
				float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
				if (m_Value == v)
				{
					return;
				}
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}
}

namespace Unity.VisualScripting
{
	/// <summary>Only the namespace is used; this component holds no graph.</summary>
	public partial class ScriptMachine : UnityEngine.MonoBehaviour
	{
	}
}
