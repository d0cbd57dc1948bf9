// Stand-in for Unity's UI event system (UnityEngine.EventSystems): pointer event data, handler interfaces, ExecuteEvents and EventSystem.RaycastAll.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}

	public interface IDropHandler : IEventSystemHandler
	{
		void OnDrop(PointerEventData eventData);
	}

	public interface IScrollHandler : IEventSystemHandler
	{
		void OnScroll(PointerEventData eventData);
	}

	public abstract partial class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() => isActiveAndEnabled;
	}

	public abstract partial class AbstractEventData
	{
		protected bool m_Used;

		public virtual void Reset() => m_Used = false;

		public virtual void Use() => m_Used = true;

		public virtual bool used => m_Used;
	}

	public partial class BaseEventData : AbstractEventData
	{
		private readonly EventSystem m_EventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			m_EventSystem = eventSystem;
		}

		public GameObject selectedObject { get; set; }
	}

	public partial class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2,
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public Vector2 scrollDelta { get; set; }
		public InputButton button { get; set; }
		public float clickTime { get; set; }
		public int clickCount { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
		public RaycastResult pointerPressRaycast { get; set; }
		public GameObject pointerEnter { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public bool dragging { get; set; }
	}

	public partial struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		public BaseRaycaster module { get; set; }
		public float distance { get; set; }
		public int index { get; set; }
		public int depth { get; set; }
		public int sortingOrder { get; set; }
		public Vector2 screenPosition { get; set; }

		public bool isValid => module != null && gameObject != null;
	}

	public static partial class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter((PointerEventData)d);
		public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit((PointerEventData)d);
		public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp((PointerEventData)d);
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);
		public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag((PointerEventData)d);
		public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag((PointerEventData)d);
		public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag((PointerEventData)d);
		public static EventFunction<IDropHandler> dropHandler { get; } = (h, d) => h.OnDrop((PointerEventData)d);
		public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll((PointerEventData)d);

		/// <summary>The components of the object that implement T and are active and enabled.</summary>
		private static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler =>
			target == null || !target.activeInHierarchy
				? new List<T>()
				: target.GetComponents<Component>().OfType<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();

		/// <summary>Calls the function on every handler of T on the object; true when there was one.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> handlers = Handlers<T>(target);
			foreach (T h in handlers)
			{
				functor(h, eventData);
			}
			return handlers.Count > 0;
		}

		public static bool CanHandle<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

		/// <summary>The object or the nearest parent that has a handler of T, or null.</summary>
		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
			{
				if (CanHandle<T>(t.gameObject))
				{
					return t.gameObject;
				}
			}
			return null;
		}

		/// <summary>Executes on the object or the nearest parent that handles T, and returns that object (null when none).</summary>
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			GameObject handler = GetEventHandler<T>(root);
			if (handler != null)
			{
				Execute(handler, eventData, callbackFunction);
			}
			return handler;
		}
	}

	public abstract partial class BaseRaycaster : UIBehaviour
	{
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

		/// <summary>Raycasters on higher sorting orders are asked first (their hits lie in front).</summary>
		public virtual int sortOrderPriority => 0;
	}

	public partial class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		protected virtual void OnEnable()
		{
			if (current == null)
			{
				current = this;
			}
		}

		protected virtual void OnDisable()
		{
			if (current == this)
			{
				current = null;
			}
		}

		/// <summary>Fills the list, front first, with what every active raycaster hits at the event's position.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (BaseRaycaster raycaster in FindObjectsOfType<BaseRaycaster>()
				.Where(r => r.isActiveAndEnabled)
				.OrderByDescending(r => r.sortOrderPriority))
			{
				raycaster.Raycast(eventData, raycastResults);
			}
		}
	}
}
