// Stand-in for Unity's uGUI: RectTransform layout by anchors, Canvas, Graphic/Image, GraphicRaycaster over screen rectangles.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	/// <summary>
	/// The engine's anchor rules: the size is sizeDelta plus the anchors' share of the parent's size; anchoredPosition is
	/// the pivot's offset from the anchor point in the parent's rectangle.
	/// </summary>
	public partial class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		private Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

		private Vector2 AnchorPoint
		{
			get
			{
				Rect pr = ParentRect;
				return pr.position + pr.size * (anchorMin + (anchorMax - anchorMin) * pivot);
			}
		}

		public Vector2 anchoredPosition
		{
			get => (Vector2)localPosition - AnchorPoint;
			set
			{
				Vector2 p = AnchorPoint + value;
				localPosition = new Vector3(p.x, p.y, localPosition.z);
			}
		}

		public Rect rect
		{
			get
			{
				Vector2 size = sizeDelta + ParentRect.size * (anchorMax - anchorMin);
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		public Vector2 offsetMin
		{
			get => anchoredPosition - sizeDelta * pivot;
			set
			{
				Vector2 offset = value - offsetMin;
				sizeDelta -= offset;
				anchoredPosition += offset * (Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax
		{
			get => anchoredPosition + sizeDelta * (Vector2.one - pivot);
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += offset * pivot;
			}
		}

		/// <summary>Stand-in: the rectangle on screen (overlay canvases put world space on screen pixels; scale is not applied).</summary>
		internal Rect ScreenRect
		{
			get
			{
				Rect r = rect;
				Vector3 p = position;
				return new Rect(p.x + r.x, p.y + r.y, r.width, r.height);
			}
		}

		internal override void CopyFrom(Transform other)
		{
			base.CopyFrom(other);
			if (other is RectTransform rt)
			{
				anchorMin = rt.anchorMin;
				anchorMax = rt.anchorMax;
				pivot = rt.pivot;
				sizeDelta = rt.sizeDelta;
			}
		}
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2,
	}

	[RequireComponent(typeof(RectTransform))]
	public partial class Canvas : Behaviour
	{
		private RenderMode m_RenderMode;

		/// <summary>An overlay canvas at the root covers the screen: centred on it, screen-sized, world space on pixels.</summary>
		public RenderMode renderMode
		{
			get => m_RenderMode;
			set
			{
				m_RenderMode = value;
				if (value == RenderMode.ScreenSpaceOverlay && transform is RectTransform rt && rt.parent == null)
				{
					rt.sizeDelta = new Vector2(Screen.width, Screen.height);
					rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
				}
			}
		}

		public int sortingOrder { get; set; }

		public Camera worldCamera { get; set; }
	}

	public static partial class RectTransformUtility
	{
		/// <summary>Plain: overlay canvases and the stand-in camera put world x/y on screen pixels.</summary>
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => rect.ScreenRect.Contains(screenPoint);
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract partial class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;

		public bool raycastTarget { get; set; } = true;

		public RectTransform rectTransform => transform as RectTransform;

		public Canvas canvas => GetComponentInParent<Canvas>();
	}

	public abstract partial class MaskableGraphic : Graphic
	{
	}

	public partial class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple,
			Sliced,
			Tiled,
			Filled,
		}

		public Sprite sprite { get; set; }

		public Type type { get; set; }
	}

	public partial class CanvasScaler : UIBehaviour
	{
	}

	/// <summary>Hits the canvas's active graphics that are raycast targets and whose screen rectangle holds the point; the last drawn comes first.</summary>
	[RequireComponent(typeof(Canvas))]
	public partial class GraphicRaycaster : BaseRaycaster
	{
		public override int sortOrderPriority => GetComponent<Canvas>()?.sortingOrder ?? 0;

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			Graphic[] graphics = GetComponentsInChildren<Graphic>();
			int order = sortOrderPriority;
			for (int i = graphics.Length - 1; i >= 0; i--)
			{
				Graphic g = graphics[i];
				if (g.isActiveAndEnabled && g.raycastTarget && g.rectTransform != null && g.rectTransform.ScreenRect.Contains(eventData.position))
				{
					resultAppendList.Add(new RaycastResult
					{
						gameObject = g.gameObject,
						module = this,
						depth = i,
						index = resultAppendList.Count,
						sortingOrder = order,
						screenPosition = eventData.position,
					});
				}
			}
		}
	}
}
