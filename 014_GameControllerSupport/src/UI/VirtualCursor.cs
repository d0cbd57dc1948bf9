/*
 * Simulates a mouse pointer from gamepad input: an Image on a UI canvas moves on stick input from
 * UIGamepadInputManager. While active, it raycasts through the event system every frame to find
 * the element under it. It sends pointer enter and exit events to that element, and down, click
 * and up events on a click press. The singleton is taken from the scene or built on demand on a
 * persistent overlay canvas. Movement, hover tracking and clicks are all ignored while inactive.
 * The position is anchoredPosition measured from the canvas centre, and the clamp keeps it within
 * half the canvas size on each axis.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using GameControllerSupport;

namespace GameControllerSupport.UI
{
    /// <summary>
    /// 虚拟光标 - 用于手柄/摇杆模拟鼠标操作
    /// 仅在UI层控制
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Image))]
    public class VirtualCursor : MonoBehaviour
    {
        private static VirtualCursor _instance;
        public static VirtualCursor Instance
        {
            get
            {
                // The scene is searched first and an instance is only built when none exists;
                // Awake of the new component already sets _instance during AddComponent.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<VirtualCursor>();
                    if (_instance == null)
                    {
                        CreateInstance();
                    }
                }
                return _instance;
            }
        }

        // 静态方法创建单例
        private static void CreateInstance()
        {
            // The cursor always sits on its own overlay canvas, a root object that survives scene
            // loads; a scene canvas would be unloaded with its scene and take the cursor along.
            Canvas canvas = GameObject.Find("GamepadUI_Canvas")?.GetComponent<Canvas>();
            // A canvas with that name is reused as it is; a new one gets sorting order 10000 so it
            // draws over overlay canvases with a lower order.
            if (canvas == null)
            {
                // 创建Canvas用于光标
                GameObject canvasGO = new GameObject("GamepadUI_Canvas");
                canvas = canvasGO.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = 10000;  // 最高层级
                canvasGO.AddComponent<CanvasScaler>();
                canvasGO.AddComponent<GraphicRaycaster>();
                DontDestroyOnLoad(canvasGO);
            }

            GameObject cursorGO = new GameObject("VirtualCursor");
            cursorGO.transform.SetParent(canvas.transform, false);
            _instance = cursorGO.AddComponent<VirtualCursor>();
            DontDestroyOnLoad(cursorGO);
            Debug.Log("[VirtualCursor] Instance created");
        }

        [Header("光标设置")]
        [Tooltip("光标移动速度（像素/秒）")]
        [Range(100f, 2000f)]
        public float cursorSpeed = 800f;

        [Tooltip("是否限制在屏幕范围内")]
        public bool clampToScreen = true;

        /// <summary>
        /// Higher values smooth more: at 0.5 velocity moves halfway toward the target each event,
        /// so from rest at 60 fps with full input (target about 13.3) it goes 6.7, 10.0, 11.7.
        /// </summary>
        [Tooltip("光标加速度")]
        [Range(0f, 1f)]
        public float acceleration = 0.5f;

        [Header("视觉反馈")]
        [Tooltip("普通状态光标颜色")]
        public Color normalColor = Color.white;

        [Tooltip("悬停状态光标颜色")]
        public Color hoverColor = Color.yellow;

        [Tooltip("点击状态光标颜色")]
        public Color clickColor = Color.red;

        /// <summary>
        /// Applied only once, in Awake.
        /// </summary>
        [Tooltip("光标大小")]
        public Vector2 cursorSize = new Vector2(32f, 32f);

        // 组件引用
        private RectTransform rectTransform;
        private Image cursorImage;
        private Canvas parentCanvas;
        private GraphicRaycaster graphicRaycaster;
        private EventSystem eventSystem;

        // 状态
        private bool isActive = false;
        private GameObject lastHoveredObject = null;
        /// <summary>
        /// A single event object is reused for every pointer event and rebuilt whenever the
        /// EventSystem changes.
        /// </summary>
        private PointerEventData pointerEventData;
        /// <summary>
        /// A displacement per move event, not per second.
        /// </summary>
        private Vector2 currentVelocity = Vector2.zero;

        // 事件
        public event Action<GameObject> OnHoverChanged;
        public event Action<GameObject> OnClick;
        public event Action<GameObject> OnRightClick;

        // 属性
        public bool IsActive
        {
            get => isActive;
            set
            {
                // Acts only on a change; switching off clears hover, so the element under the
                // cursor receives pointer exit.
                if (isActive != value)
                {
                    isActive = value;
                    cursorImage.enabled = isActive;
                    if (!isActive)
                    {
                        ClearHover();
                    }
                    Debug.Log($"[VirtualCursor] Active: {isActive}");
                }
            }
        }

        public Vector2 CursorPosition
        {
            // With the centred anchor set in Awake, (0,0) is the middle of the parent rect.
            get => rectTransform.anchoredPosition;
            private set => rectTransform.anchoredPosition = value;
        }

        private void Awake()
        {
            // 单例处理
            if (_instance != null && _instance != this)
            {
                // Only the first instance survives; a later copy removes itself before touching
                // any state.
                Destroy(gameObject);
                return;
            }
            _instance = this;

            rectTransform = GetComponent<RectTransform>();
            cursorImage = GetComponent<Image>();

            // 初始化RectTransform
            rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
            // The centred anchor and pivot make anchoredPosition match the ± half-size bounds used
            // by ClampToScreen.
            rectTransform.sizeDelta = cursorSize;

            // 初始化颜色
            cursorImage.color = normalColor;
            // Hidden until Show or IsActive switches it on.
            cursorImage.enabled = false;

            // 获取EventSystem相关组件
            parentCanvas = GetComponentInParent<Canvas>();
            graphicRaycaster = parentCanvas?.GetComponent<GraphicRaycaster>();
            // EventSystem.current is read again before each raycast, as a scene load can replace it.
            eventSystem = EventSystem.current;

            // 创建PointerEventData
            pointerEventData = new PointerEventData(eventSystem);

            Debug.Log("[VirtualCursor] Initialized");
        }

        private void OnEnable()
        {
            // 订阅UIGamepadInputManager的事件
            UIGamepadInputManager.OnCursorMove += OnCursorMoveInput;
            UIGamepadInputManager.OnCursorClick += OnCursorClickInput;
            UIGamepadInputManager.OnCursorRightClick += OnCursorRightClickInput;
        }

        private void OnDisable()
        {
            // 取消订阅
            UIGamepadInputManager.OnCursorMove -= OnCursorMoveInput;
            UIGamepadInputManager.OnCursorClick -= OnCursorClickInput;
            UIGamepadInputManager.OnCursorRightClick -= OnCursorRightClickInput;
            ClearHover();
        }

        private void Update()
        {
            // Hover is tracked only while active, so no enter or exit events are sent while
            // hidden.
            if (!isActive)
                return;

            UpdateHover();
        }

        /// <summary>
        /// 显示虚拟光标
        /// </summary>
        public void Show()
        {
            IsActive = true;
            // Show always recentres the cursor and drops leftover velocity, so no drift carries
            // over from a previous session.
            CursorPosition = Vector2.zero;
            currentVelocity = Vector2.zero;
            Debug.Log("[VirtualCursor] Shown");
        }

        /// <summary>
        /// 隐藏虚拟光标
        /// </summary>
        public void Hide()
        {
            IsActive = false;
            // If the cursor was already hidden, the setter does nothing, and this still releases
            // any hover left over.
            ClearHover();
            Debug.Log("[VirtualCursor] Hidden");
        }

        /// <summary>
        /// 获取当前悬停的对象
        /// </summary>
        public GameObject GetHoveredObject()
        {
            return lastHoveredObject;
        }

        /// <summary>
        /// 设置光标位置（直接设置，用于初始化）
        /// </summary>
        public void SetPosition(Vector2 position)
        {
            CursorPosition = position;
        }

        /// <summary>
        /// 光标移动输入回调
        /// </summary>
        private void OnCursorMoveInput(Vector2 inputDelta)
        {
            if (!isActive)
                return;

            Vector2 moveDelta = inputDelta * cursorSpeed * Time.deltaTime;

            // 应用加速度（可选）
            if (acceleration > 0f)
            {
                // Lerp with t = 1 - acceleration, so acceleration 0 takes the else path and
                // acceleration 1 would keep the old velocity.
                currentVelocity = Vector2.Lerp(currentVelocity, moveDelta, 1f - acceleration);
            }
            else
            {
                currentVelocity = moveDelta;
            }

            Vector2 newPosition = CursorPosition + currentVelocity;

            // 限制在屏幕范围内
            if (clampToScreen)
            {
                // Skipped when clampToScreen is false, which lets the cursor leave the canvas.
                newPosition = ClampToScreen(newPosition);
            }

            CursorPosition = newPosition;
        }

        /// <summary>
        /// 光标点击输入回调
        /// </summary>
        private void OnCursorClickInput()
        {
            if (!isActive)
                return;

            // The red flash starts first; OnClick receives null when nothing is under the cursor.
            StartCoroutine(ClickFeedback());
            SimulateClick();
            OnClick?.Invoke(lastHoveredObject);
        }

        /// <summary>
        /// 光标右键点击输入回调
        /// </summary>
        private void OnCursorRightClickInput()
        {
            if (!isActive)
                return;

            // No UI pointer events are sent for a right click; only subscribers of OnRightClick
            // react.
            OnRightClick?.Invoke(lastHoveredObject);
        }

        /// <summary>
        /// 更新悬停对象
        /// </summary>
        private void UpdateHover()
        {
            // The hover is found by a raycast through the event system, over every canvas.
            GameObject hoveredObject = RaycastUI();

            // 检查悬停对象是否变化
            if (hoveredObject != lastHoveredObject)
            {
                // 退出旧对象
                if (lastHoveredObject != null)
                {
                    // Exit goes to the old object before enter goes to the new one.
                    ExecuteEvents.ExecuteHierarchy(lastHoveredObject, pointerEventData, ExecuteEvents.pointerExitHandler);
                }

                // 进入新对象
                if (hoveredObject != null)
                {
                    ExecuteEvents.ExecuteHierarchy(hoveredObject, pointerEventData, ExecuteEvents.pointerEnterHandler);

                    // 更新光标颜色
                    cursorImage.color = hoverColor;
                }
                else
                {
                    // 恢复光标颜色
                    cursorImage.color = normalColor;
                }

                lastHoveredObject = hoveredObject;
                // Subscribers receive null when the cursor leaves all UI.
                OnHoverChanged?.Invoke(hoveredObject);
            }
        }

        /// <summary>
        /// UI射线检测
        /// </summary>
        private GameObject RaycastUI()
        {
            // 场景加载可能替换EventSystem，或光标唤醒时还没有EventSystem
            if (eventSystem != EventSystem.current)
            {
                eventSystem = EventSystem.current;
                pointerEventData = new PointerEventData(eventSystem);
            }
            // Without an EventSystem nothing is hovered, so the next UpdateHover sends exit to the
            // previous object.
            if (eventSystem == null)
                return null;

            // 设置PointerEventData位置
            pointerEventData.position = RectTransformUtility.WorldToScreenPoint(
                parentCanvas.worldCamera,
                rectTransform.position
            );

            // 执行射线检测
            var results = new System.Collections.Generic.List<RaycastResult>();
            // RaycastAll returns results sorted top-most first, so the first hit other than the
            // cursor is the one drawn on top.
            eventSystem.RaycastAll(pointerEventData, results);

            // 返回最顶层的可交互对象
            foreach (var result in results)
            {
                // Skips the cursor's own Image so the cursor never hovers itself; only this exact
                // object is excluded.
                if (result.gameObject != gameObject)
                {
                    return result.gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// 模拟点击
        /// </summary>
        private void SimulateClick()
        {
            // With nothing hovered a click sends no events, although OnClick still fires with
            // null.
            if (lastHoveredObject == null)
                return;

            // 触发点击事件
            pointerEventData.pressPosition = pointerEventData.position;
            pointerEventData.pointerPressRaycast = pointerEventData.pointerCurrentRaycast;

            // Down, click, up are sent in one frame to the hovered object or the nearest parent
            // that handles them, as a label child passes a click on to its button.
            ExecuteEvents.ExecuteHierarchy(lastHoveredObject, pointerEventData, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(lastHoveredObject, pointerEventData, ExecuteEvents.pointerClickHandler);
            ExecuteEvents.ExecuteHierarchy(lastHoveredObject, pointerEventData, ExecuteEvents.pointerUpHandler);

            Debug.Log($"[VirtualCursor] Clicked: {lastHoveredObject.name}");
        }

        /// <summary>
        /// 清除悬停状态
        /// </summary>
        private void ClearHover()
        {
            if (lastHoveredObject != null)
            {
                // Pointer exit is sent, but OnHoverChanged is not raised here.
                ExecuteEvents.ExecuteHierarchy(lastHoveredObject, pointerEventData, ExecuteEvents.pointerExitHandler);
                lastHoveredObject = null;
                cursorImage.color = normalColor;
            }
        }

        /// <summary>
        /// 限制位置在屏幕范围内
        /// </summary>
        private Vector2 ClampToScreen(Vector2 position)
        {
            // 限制在 Canvas 范围内
            if (parentCanvas == null)
                return position;

            // The parent canvas rect is in the same units as anchoredPosition when the cursor sits
            // directly under the canvas; a 1920×1080 rect allows x in [-960, 960] and y in [-540,
            // 540].
            RectTransform canvasRect = parentCanvas.GetComponent<RectTransform>();
            Vector2 canvasSize = canvasRect.rect.size;

            float halfWidth = canvasSize.x / 2f;
            float halfHeight = canvasSize.y / 2f;

            position.x = Mathf.Clamp(position.x, -halfWidth, halfWidth);
            position.y = Mathf.Clamp(position.y, -halfHeight, halfHeight);

            return position;
        }

        /// <summary>
        /// 点击反馈协程
        /// </summary>
        private IEnumerator ClickFeedback()
        {
            cursorImage.color = clickColor;
            yield return new WaitForSeconds(0.1f);
            // The colour goes back to what the hover state shows now, so overlapping clicks never
            // restore the click colour.
            cursorImage.color = lastHoveredObject != null ? hoverColor : normalColor;
        }
    }
}
