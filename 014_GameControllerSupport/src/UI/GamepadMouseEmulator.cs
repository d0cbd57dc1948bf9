/*
 * Turns gamepad input into emulated mouse behaviour for Unity UGUI: the right stick warps the
 * system cursor, the left stick's Y axis sends scroll events, and the right and left triggers act
 * as the left and right mouse buttons. After Initialize, the caller drives everything through
 * Update each frame, which moves the cursor, scrolls, detects trigger press and release edges, and
 * then advances any drag. A press raycasts through the current EventSystem and stores per-button
 * PointerEventData plus the object that took pointer-down; UpdateDrag and ReleaseButton reuse that
 * stored state to send BeginDrag, Drag, EndDrag, Drop, PointerUp and Click. Press, drag, drop and
 * release events are first bubbled with ExecuteHierarchy and, if nothing handled them, retried on
 * the nearest object found by walking up parents with GetComponent. Settings live in the shared
 * settings manager, and each property setter persists them at once.
 */
using System.Collections.Generic;
using GameControllerSupport.Core;
using GameControllerSupport.Config;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace GameControllerSupport.UI
{
    /// <summary>
    /// 使用手柄右摇杆模拟鼠标移动和点击（UGUI EventSystem 版）
    /// 通过直接调用已实现的接口（IDragHandler, IPointerUpHandler, IDropHandler）触发拖动
    /// </summary>
    public static class GamepadMouseEmulator
    {
        /// <summary>
        /// Guards Initialize so repeated calls do not subscribe the input handlers more than once.
        /// </summary>
        private static bool isInitialized = false;
        /// <summary>
        /// Smoothed per-frame cursor step in pixels, used only when MouseAcceleration is above
        /// zero; Update resets it to zero whenever the right stick is within its 0.01 magnitude
        /// cutoff, so smoothing restarts from rest.
        /// </summary>
        private static Vector2 currentVelocity = Vector2.zero;

        // 手柄右扳机（RT）模拟鼠标左键点击
        private static bool wasLeftButtonDown = false;
        /// <summary>
        /// Event data created on a right-trigger press and reused for every later drag and release
        /// event of that press, so handlers see the same pointerDrag, pressPosition and press
        /// raycast; null means no press is being tracked.
        /// </summary>
        private static PointerEventData leftPointerData = null;
        /// <summary>
        /// The object that handled pointer-down, or the raw hit object when none did; all later
        /// events for this press bubble upward from here, so handlers on its children are not
        /// reached.
        /// </summary>
        private static GameObject leftPressedObject = null;
        /// <summary>
        /// Cursor position at press time, compared against DragThreshold to decide when a drag
        /// starts.
        /// </summary>
        private static Vector2 leftPressPosition = Vector2.zero;
        /// <summary>
        /// Cursor position from the previous frame, the base for PointerEventData.delta; it is
        /// refreshed every frame while the press is tracked.
        /// </summary>
        private static Vector2 leftLastMousePos = Vector2.zero;
        /// <summary>
        /// True from BeginDrag until release; it decides whether release sends EndDrag, Drop and
        /// PointerUp, or PointerUp and Click.
        /// </summary>
        private static bool leftIsDragging = false;

        // 手柄左扳机（LT）模拟鼠标右键点击
        private static bool wasRightButtonDown = false;
        /// <summary>
        /// Same roles as the left-button fields above, for the left trigger acting as the right
        /// mouse button.
        /// </summary>
        private static PointerEventData rightPointerData = null;
        private static GameObject rightPressedObject = null;
        private static Vector2 rightPressPosition = Vector2.zero;
        private static Vector2 rightLastMousePos = Vector2.zero;
        private static bool rightIsDragging = false;

        // 拖动阈值（像素）
        private const float DragThreshold = 5f;

        // 配置属性（委托给设置管理器）
        private static MouseEmulatorSettings Settings => GamepadSettingsManager.Instance.Settings.MouseEmulator;
        
        /// <summary>
        /// Each setter writes into the shared settings object and saves immediately, so assigning
        /// several properties in a row saves once per assignment; getters read the settings manager
        /// each time and so see changes made elsewhere.
        /// </summary>
        public static float MouseSpeed { get => Settings.MouseSpeed; set { Settings.MouseSpeed = value; SaveSettings(); } }
        public static float MouseAcceleration { get => Settings.MouseAcceleration; set { Settings.MouseAcceleration = value; SaveSettings(); } }
        public static bool IsEnabled { get => Settings.IsEnabled; set { Settings.IsEnabled = value; SaveSettings(); } }
        public static bool ClampToScreen { get => Settings.ClampToScreen; set { Settings.ClampToScreen = value; SaveSettings(); } }
        public static float ScrollSpeed { get => Settings.ScrollSpeed; set { Settings.ScrollSpeed = value; SaveSettings(); } }
        public static float ScrollDeadZone { get => Settings.ScrollDeadZone; set { Settings.ScrollDeadZone = value; SaveSettings(); } }
        public static bool EnableScrollEmulation { get => Settings.EnableScrollEmulation; set { Settings.EnableScrollEmulation = value; SaveSettings(); } }

        public static void Initialize()
        {
            // Returns early on repeat calls so the handlers are attached only once.
            if (isInitialized) return;
            
            // 监听输入事件
            UIGamepadInputManager.OnCursorMove += OnCursorMoveInput;
            UIGamepadInputManager.OnConfirm += OnConfirmInput;
            UIGamepadInputManager.OnCancel += OnCancelInput;
            
            // 从设置管理器加载配置
            LoadSettings();
            
            // Set after subscribing and loading; Update does not check this flag, so it only
            // prevents double subscription.
            isInitialized = true;
            Debug.Log("[GamepadMouseEmulator] Initialized - Using UGUI EventSystem");
        }

        /// <summary>
        /// 更新鼠标位置（在 UI 模式下每帧调用）
        /// </summary>
        public static void Update()
        {
            // All three gates return before trigger edges are read, so a trigger held when the
            // emulator becomes inactive keeps its pressed state, and its release is processed on
            // the first active frame after the trigger is let go.
            if (!IsEnabled) return;
            if (GamepadInputManager.CurrentMode != InputMode.UI) return;
            if (!GamepadInputManager.IsGamepadConnected) return;

            // 右摇杆控制鼠标移动
            Vector2 mouseInput = GamepadInputManager.RightStick;
            // Movement runs first so a trigger pressed this frame raycasts at the updated cursor,
            // and trigger edges are handled before UpdateDrag so a released press is cleared
            // before drag tracking runs; stick values at or below 0.01 magnitude count as rest.
            if (mouseInput.magnitude > 0.01f)
            {
                MoveMouse(mouseInput);
            }
            else
            {
                currentVelocity = Vector2.zero;
            }

            // 左摇杆控制滚动（如果启用）
            if (EnableScrollEmulation)
            {
                Vector2 scrollInput = GamepadInputManager.LeftStick;
                // The left stick's X axis is ignored; only Y drives scrolling.
                ProcessScrollInput(scrollInput);
            }

            // 手柄扳机模拟鼠标点击（使用按下/释放状态检测）
            ProcessTriggerInput();
            
            // 更新拖动状态
            UpdateDrag();
        }

        /// <summary>
        /// Scales stick deflection by MouseSpeed and unscaled frame time, so movement ignores
        /// Time.timeScale and MouseSpeed is pixels per second at full tilt; for example stick (1,
        /// 0), speed 1000 and a 0.016 s frame give a 16-pixel step.
        /// </summary>
        private static void MoveMouse(Vector2 stickInput)
        {
            Vector2 delta = stickInput * MouseSpeed * Time.unscaledDeltaTime;
            if (MouseAcceleration > 0)
            {
                // Lerps toward the raw step with factor 1 - MouseAcceleration, so higher values
                // respond more slowly: with acceleration 0.8 and a 16-pixel target, the first
                // frame from rest moves 3.2 px and the second 3.2 + 0.2 * (16 - 3.2) = 5.76 px.
                currentVelocity = Vector2.Lerp(currentVelocity, delta, 1f - MouseAcceleration);
                delta = currentVelocity;
            }
            MoveMouseByDelta(delta);
        }

        /// <summary>
        /// Moves the system cursor by warping it through the Input System's current Mouse device;
        /// with no mouse device it only warns, and any exception is logged so a failed warp skips
        /// just this frame's movement.
        /// </summary>
        private static void MoveMouseByDelta(Vector2 delta)
        {
            try
            {
                var mouse = Mouse.current;
                if (mouse == null) 
                {
                    Debug.LogWarning("[GamepadMouseEmulator] Mouse.current is null!");
                    return;
                }

                // The step is added to the device's current position, so real mouse motion and
                // stick motion combine.
                Vector2 currentPos = mouse.position.ReadValue();
                Debug.Log($"[GamepadMouseEmulator] Current: {currentPos}, Delta: {delta}");
                
                Vector2 newPos = currentPos + delta;
                
                // Clamping keeps the cursor within 0..Screen.width and 0..Screen.height inclusive;
                // with it off, the warp target can lie past the screen edge.
                if (ClampToScreen)
                {
                    newPos.x = Mathf.Clamp(newPos.x, 0, Screen.width);
                    newPos.y = Mathf.Clamp(newPos.y, 0, Screen.height);
                }
                
                Debug.Log($"[GamepadMouseEmulator] Moving to: {newPos}");
                mouse.WarpCursorPosition(newPos);
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"[GamepadMouseEmulator] Failed to move mouse: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Falls back to (0, 0), the bottom-left corner in Unity screen coordinates, when no mouse
        /// device exists, so presses and scrolls then raycast at that corner.
        /// </summary>
        private static Vector2 GetMousePosition()
        {
            var mouse = Mouse.current;
            return mouse != null ? mouse.position.ReadValue() : Vector2.zero;
        }
        
        /// <summary>
        /// 射线检测：获取鼠标位置下的 UI 元素
        /// </summary>
        private static GameObject GetUIAtMousePosition(PointerEventData pointerData)
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null) return null;
            
            var raycastResults = new List<RaycastResult>();
            eventSystem.RaycastAll(pointerData, raycastResults);
            
            return raycastResults.Count > 0 ? raycastResults[0].gameObject : null;
        }
        
        /// <summary>
        /// 在对象及其父级中查找实现指定接口的组件
        /// </summary>
        private static GameObject FindHandlerInHierarchy<T>(GameObject target) where T : IEventSystemHandler
        {
            // Checks the target first and then each ancestor, returning the nearest object with a
            // component of type T, or null when none has one or the target is null; for example a
            // Text child under a Button yields the Button's object for IPointerDownHandler.
            if (target == null) return null;
            
            // 检查自己
            if (target.GetComponent<T>() != null)
            {
                return target;
            }
            
            // 检查父级
            Transform parent = target.transform.parent;
            while (parent != null)
            {
                if (parent.GetComponent<T>() != null)
                {
                    return parent.gameObject;
                }
                parent = parent.parent;
            }
            
            return null;
        }

        /// <summary>
        /// 模拟按下按钮
        /// </summary>
        private static void PressButton(bool isLeftButton)
        {
            // Without an active EventSystem nothing is pressed or stored, so the matching release
            // finds null event data and does nothing.
            var eventSystem = EventSystem.current;
            if (eventSystem == null) return;
            
            Vector2 mousePos = GetMousePosition();
            
            // 创建完整的点击事件数据（确保所有字段都正确设置）
            var pointerData = new PointerEventData(eventSystem)
            {
                position = mousePos,
                button = isLeftButton ? PointerEventData.InputButton.Left : PointerEventData.InputButton.Right,
                clickTime = Time.unscaledTime
            };
            
            // 射线检测获取准确的目标对象
            var raycastResults = new List<RaycastResult>();
            // Only the topmost raycast hit is used as the press target.
            eventSystem.RaycastAll(pointerData, raycastResults);
            if (raycastResults.Count > 0)
            {
                pointerData.pointerCurrentRaycast = raycastResults[0];
            }
            
            pointerData.pressPosition = mousePos;
            // With no hit, both raycast fields keep their default values, while pressPosition
            // still records where the trigger went down.
            pointerData.pointerPressRaycast = pointerData.pointerCurrentRaycast;
            
            GameObject pressedObject = raycastResults.Count > 0 ? raycastResults[0].gameObject : null;
            GameObject pressHandler = null;
            
            // 执行按下事件
            if (pressedObject != null)
            {
                // ExecuteHierarchy returns the first object from the hit upward that handled
                // pointer-down; that object, not the raw hit, becomes the stored press target.
                pressHandler = ExecuteEvents.ExecuteHierarchy(pressedObject, pointerData, ExecuteEvents.pointerDownHandler);
                if (pressHandler == null)
                {
                    // ExecuteEvents 失败，尝试手动查找
                    pressHandler = FindHandlerInHierarchy<IPointerDownHandler>(pressedObject);
                    // Fallback: the nearest IPointerDownHandler found by the parent walk is called
                    // directly.
                    if (pressHandler != null)
                    {
                        ExecuteEvents.Execute(pressHandler, pointerData, ExecuteEvents.pointerDownHandler);
                        Debug.Log($"[GamepadMouseEmulator] PointerDown on (manual find): {pressHandler.name}");
                    }
                    else
                    {
                        Debug.Log($"[GamepadMouseEmulator] PointerDown on (no handler): {pressedObject.name}");
                        // With no pointer-down handler anywhere, the raw hit object is still
                        // stored so drag detection and PointerUp and Click can run for it.
                        pressHandler = pressedObject;
                    }
                }
                else
                {
                    Debug.Log($"[GamepadMouseEmulator] PointerDown on (hierarchy): {pressHandler.name}");
                }
            }
            else
            {
                // A press on empty space stores a null target, which disables drag tracking and
                // makes the release send nothing.
                Debug.Log("[GamepadMouseEmulator] PointerDown at empty space");
            }
            
            // 保存状态
            if (isLeftButton)
            {
                // Both position fields start at the press point, so the first drag check measures
                // distance from here and the first delta is taken against it.
                leftPointerData = pointerData;
                leftPressedObject = pressHandler;
                leftPressPosition = mousePos;
                leftLastMousePos = mousePos;
                leftIsDragging = false;
            }
            else
            {
                rightPointerData = pointerData;
                rightPressedObject = pressHandler;
                rightPressPosition = mousePos;
                rightLastMousePos = mousePos;
                rightIsDragging = false;
            }
        }

        /// <summary>
        /// 模拟释放按钮
        /// </summary>
        private static void ReleaseButton(bool isLeftButton)
        {
            // 获取对应的状态
            PointerEventData pointerData = isLeftButton ? leftPointerData : rightPointerData;
            GameObject pressedObject = isLeftButton ? leftPressedObject : rightPressedObject;
            bool isDragging = isLeftButton ? leftIsDragging : rightIsDragging;
            
            // A release without a stored press, for example when no EventSystem existed at press
            // time, is ignored.
            if (pointerData == null) return;
            
            // 如果正在拖动，先发送 EndDrag
            if (isDragging && pressedObject != null)
            {
                // EndDrag goes to the press target's hierarchy, not to pointerDrag, matching where
                // BeginDrag and Drag were sent.
                GameObject dragEndHandler = ExecuteEvents.ExecuteHierarchy(pressedObject, pointerData, ExecuteEvents.endDragHandler);
                if (dragEndHandler == null)
                {
                    dragEndHandler = FindHandlerInHierarchy<IEndDragHandler>(pressedObject);
                    if (dragEndHandler != null)
                    {
                        ExecuteEvents.Execute(dragEndHandler, pointerData, ExecuteEvents.endDragHandler);
                    }
                }
                Debug.Log($"[GamepadMouseEmulator] EndDrag on: {pressedObject.name}, used={pointerData.used}");
                
                // 拖动结束时，使用 EventSystem 进行射线检测（模拟真实拖放）
                Vector2 releasePos = GetMousePosition();
                var eventSystem = EventSystem.current;
                if (eventSystem != null)
                {
                    // A fresh event object carries the drop, so the raycast and enter fields set
                    // for it leave the stored data untouched for the PointerUp that follows;
                    // pointerDrag is copied so drop handlers can identify the dragged source.
                    PointerEventData dropData = new PointerEventData(eventSystem);
                    
                    // 复制拖动相关字段
                    dropData.position = releasePos;
                    dropData.button = pointerData.button;
                    dropData.clickTime = Time.unscaledTime;
                    dropData.pointerDrag = pointerData.pointerDrag;
                    dropData.pressPosition = pointerData.pressPosition;
                    dropData.pointerPressRaycast = pointerData.pointerPressRaycast;
                    
                    // 使用 EventSystem 射线检测找到真正的目标
                    var raycastResults = new System.Collections.Generic.List<RaycastResult>();
                    // The drop target is the topmost hit under the cursor at release, which can be
                    // any object, including the source itself.
                    eventSystem.RaycastAll(dropData, raycastResults);
                    GameObject dropTarget = raycastResults.Count > 0 ? raycastResults[0].gameObject : null;
                    
                    if (raycastResults.Count > 0)
                    {
                        dropData.pointerCurrentRaycast = raycastResults[0];
                        dropData.pointerEnter = dropTarget;
                    }
                    
                    Debug.Log($"[GamepadMouseEmulator] Before Drop: used={dropData.used}, pointerDrag={dropData.pointerDrag?.name}, pointerEnter={dropData.pointerEnter?.name}, dropTarget={dropTarget?.name}");
                    
                    // 发送 OnDrop 到目标对象（如果有）
                    if (dropTarget != null)
                    {
                        // 第一步：尝试触发 IDropHandler
                        GameObject dropHandler = ExecuteEvents.ExecuteHierarchy(dropTarget, dropData, ExecuteEvents.dropHandler);
                        // Same fallback pattern: a parent walk for IDropHandler when bubbling
                        // reached no handler.
                        if (dropHandler == null)
                        {
                            dropHandler = FindHandlerInHierarchy<IDropHandler>(dropTarget);
                            if (dropHandler != null)
                            {
                                ExecuteEvents.Execute(dropHandler, dropData, ExecuteEvents.dropHandler);
                                Debug.Log($"[GamepadMouseEmulator] Drop on (manual find): {dropHandler.name}, used={dropData.used}");
                            }
                            else
                            {
                                Debug.Log($"[GamepadMouseEmulator] Drop target has no handler: {dropTarget.name}");
                            }
                        }
                        else
                        {
                            Debug.Log($"[GamepadMouseEmulator] Drop on (hierarchy): {dropHandler.name}, used={dropData.used}");
                        }
                        // EndDrag and PointerUp go only to the source, as with a real mouse; the
                        // target never began a drag or a press.
                    }
                    else
                    {
                        Debug.Log("[GamepadMouseEmulator] Drop at empty space");
                    }
                }
                
                // 清理拖动状态
                pointerData.pointerDrag = null;
                
                // 特殊：发送 PointerUp 到源对象（模拟鼠标释放）
                // 这会帮助 UI 系统完成拖动操作
                if (pressedObject != null)
                {
                    // After a drag the source gets PointerUp but no Click, and pointerDrag was
                    // cleared just above, so the up handler sees no active drag.
                    pointerData.position = GetMousePosition();
                    GameObject pointerUpHandler = ExecuteEvents.ExecuteHierarchy(pressedObject, pointerData, ExecuteEvents.pointerUpHandler);
                    if (pointerUpHandler == null)
                    {
                        pointerUpHandler = FindHandlerInHierarchy<IPointerUpHandler>(pressedObject);
                        if (pointerUpHandler != null)
                        {
                            ExecuteEvents.Execute(pointerUpHandler, pointerData, ExecuteEvents.pointerUpHandler);
                        }
                    }
                    Debug.Log($"[GamepadMouseEmulator] PointerUp on source: {pressedObject.name}");
                }
            }
            else if (pressedObject != null)
            {
                // 普通点击：发送 PointerUp + Click
                pointerData.position = GetMousePosition();
                
                // 发送 PointerUp
                GameObject pointerUpHandler = ExecuteEvents.ExecuteHierarchy(pressedObject, pointerData, ExecuteEvents.pointerUpHandler);
                // PointerUp and then Click both fall back to a parent walk when bubbling found no
                // handler.
                if (pointerUpHandler == null)
                {
                    pointerUpHandler = FindHandlerInHierarchy<IPointerUpHandler>(pressedObject);
                    if (pointerUpHandler != null)
                    {
                        ExecuteEvents.Execute(pointerUpHandler, pointerData, ExecuteEvents.pointerUpHandler);
                    }
                }
                Debug.Log($"[GamepadMouseEmulator] PointerUp on: {pressedObject.name}");
                
                // 发送 Click
                GameObject clickHandler = ExecuteEvents.ExecuteHierarchy(pressedObject, pointerData, ExecuteEvents.pointerClickHandler);
                // Click goes to the stored press target whatever is under the cursor now; since
                // UpdateDrag turns any move beyond DragThreshold into a drag while the press is
                // tracked, a click in the normal per-frame flow means the cursor stayed within 5
                // pixels of the press point.
                if (clickHandler == null)
                {
                    clickHandler = FindHandlerInHierarchy<IPointerClickHandler>(pressedObject);
                    if (clickHandler != null)
                    {
                        ExecuteEvents.Execute(clickHandler, pointerData, ExecuteEvents.pointerClickHandler);
                    }
                }
                Debug.Log($"[GamepadMouseEmulator] Click on: {pressedObject.name}");
            }
            
            // 清除对应的状态
            if (isLeftButton)
            {
                // Clearing the stored data ends drag tracking for this button; position fields are
                // left as they are because the next press overwrites them.
                leftPointerData = null;
                leftPressedObject = null;
                leftIsDragging = false;
            }
            else
            {
                rightPointerData = null;
                rightPressedObject = null;
                rightIsDragging = false;
            }
        }

        /// <summary>
        /// 更新拖动状态（检测拖动触发）
        /// </summary>
        private static void UpdateDrag()
        {
            // 处理左键拖动
            if (wasLeftButtonDown && leftPointerData != null && leftPressedObject != null)
            {
                // wasLeftButtonDown is set right after PressButton, so drag checks begin on the
                // press frame itself; presses on empty space have a null target and are never
                // tracked.
                UpdateButtonDrag(true);
            }
            
            // 处理右键拖动
            if (wasRightButtonDown && rightPointerData != null && rightPressedObject != null)
            {
                UpdateButtonDrag(false);
            }
        }
        
        /// <summary>
        /// 更新单个按钮的拖动状态
        /// </summary>
        private static void UpdateButtonDrag(bool isLeftButton)
        {
            // These are copies; isDragging and lastMousePos are written back to the per-button
            // fields explicitly below, so changing the locals alone has no effect.
            PointerEventData pointerData = isLeftButton ? leftPointerData : rightPointerData;
            GameObject pressedObject = isLeftButton ? leftPressedObject : rightPressedObject;
            Vector2 pressPosition = isLeftButton ? leftPressPosition : rightPressPosition;
            Vector2 lastMousePos = isLeftButton ? leftLastMousePos : rightLastMousePos;
            bool isDragging = isLeftButton ? leftIsDragging : rightIsDragging;
            
            if (pointerData == null || pressedObject == null) return;
            
            Vector2 currentPos = GetMousePosition();
            
            if (!isDragging)
            {
                // 检测是否开始拖动
                float distance = Vector2.Distance(currentPos, pressPosition);
                // Strictly greater than DragThreshold: a press at (100, 100) with the cursor now
                // at (103, 104) is exactly 5 px away and starts no drag, while (104, 104), about
                // 5.66 px away, does.
                if (distance > DragThreshold)
                {
                    // 开始拖动！
                    pointerData.position = currentPos;
                    // The first delta is measured from the previous frame's position, not from the
                    // press point.
                    pointerData.delta = currentPos - lastMousePos;
                    
                    // 设置 pointerDrag 为实现 IItemDragSource 的组件
                    GameObject dragSource = FindHandlerInHierarchy<IItemDragSource>(pressedObject);
                    // The generic constraint requires IItemDragSource to be an event-system
                    // handler; the nearest object implementing it, from the press target upward,
                    // becomes pointerDrag, which the drop data later copies for drop handlers.
                    if (dragSource != null)
                    {
                        pointerData.pointerDrag = dragSource;
                        Debug.Log($"[GamepadMouseEmulator] pointerDrag set to IItemDragSource: {dragSource.name}");
                    }
                    else
                    {
                        // 如果没找到 IItemDragSource，使用原始对象
                        pointerData.pointerDrag = pressedObject;
                        Debug.Log($"[GamepadMouseEmulator] pointerDrag fallback to pressedObject: {pressedObject.name}");
                    }
                    
                    // 发送 BeginDrag 到正在按下的对象或其父级
                    GameObject beginDragHandler = ExecuteEvents.ExecuteHierarchy(pressedObject, pointerData, ExecuteEvents.beginDragHandler);
                    // BeginDrag still goes to the press target's hierarchy, which can be a
                    // different object from pointerDrag.
                    if (beginDragHandler == null)
                    {
                        beginDragHandler = FindHandlerInHierarchy<IBeginDragHandler>(pressedObject);
                        if (beginDragHandler != null)
                        {
                            ExecuteEvents.Execute(beginDragHandler, pointerData, ExecuteEvents.beginDragHandler);
                        }
                    }
                    
                    // 标记正在拖动
                    if (isLeftButton) leftIsDragging = true;
                    else rightIsDragging = true;
                    
                    Debug.Log($"[GamepadMouseEmulator] BeginDrag on: {pressedObject.name}, pointerDrag={pointerData.pointerDrag?.name}");
                }
            }
            else
            {
                // 正在拖动中，发送 Drag
                if (Vector2.Distance(currentPos, lastMousePos) > 0.1f)
                {
                    // Drag is sent only when the cursor moved more than 0.1 px since the last
                    // frame; because lastMousePos is refreshed every frame regardless, steady
                    // motion below 0.1 px per frame never produces Drag events.
                    pointerData.position = currentPos;
                    pointerData.delta = currentPos - lastMousePos;
                    
                    // 确保 pointerDrag 被正确设置
                    if (pointerData.pointerDrag == null)
                    {
                        // Restores pointerDrag to the press target if it is null when a Drag is
                        // about to be sent.
                        pointerData.pointerDrag = pressedObject;
                    }
                    
                    // 发送 Drag 事件
                    GameObject dragHandler = ExecuteEvents.ExecuteHierarchy(pressedObject, pointerData, ExecuteEvents.dragHandler);
                    if (dragHandler == null)
                    {
                        dragHandler = FindHandlerInHierarchy<IDragHandler>(pressedObject);
                        if (dragHandler != null)
                        {
                            ExecuteEvents.Execute(dragHandler, pointerData, ExecuteEvents.dragHandler);
                        }
                    }
                }
            }
            
            // 更新最后的鼠标位置
            if (isLeftButton)
                leftLastMousePos = currentPos;
            else
                rightLastMousePos = currentPos;
        }

        /// <summary>
        /// 处理手柄扳机输入（按下/释放状态检测）
        /// RT = 鼠标左键，LT = 鼠标右键
        /// 短按 = 点击，长按 = 拖动
        /// </summary>
        private static void ProcessTriggerInput()
        {
            // 监听右扳机（RT）状态变化 -> 模拟左键
            bool rtPressed = GamepadInputManager.RightTriggerPressed;
            
            // Edge detection: PressButton runs only on the frame the trigger goes from up to down,
            // and ReleaseButton only on the frame it goes back up; holding the trigger does
            // nothing here, since drags are advanced by UpdateDrag.
            if (rtPressed && !wasLeftButtonDown)
            {
                // 刚按下 LMB - 开始拖动检测
                PressButton(true);
                wasLeftButtonDown = true;
            }
            else if (!rtPressed && wasLeftButtonDown)
            {
                // 刚释放 LMB - 结束
                ReleaseButton(true);
                wasLeftButtonDown = false;
            }
            
            // 监听左扳机（LT）状态变化 -> 模拟右键
            bool ltPressed = GamepadInputManager.LeftTriggerPressed;
            
            // The left trigger has its own press state, so both emulated buttons can be held and
            // dragged at the same time without sharing data.
            if (ltPressed && !wasRightButtonDown)
            {
                // 刚按下 RMB - 开始拖动检测
                PressButton(false);
                wasRightButtonDown = true;
            }
            else if (!ltPressed && wasRightButtonDown)
            {
                // 刚释放 RMB - 结束
                ReleaseButton(false);
                wasRightButtonDown = false;
            }
        }

        private static void OnCursorMoveInput(Vector2 delta)
        {
        }

        private static void OnConfirmInput()
        {
        }

        private static void OnCancelInput()
        {
        }
        
        /// <summary>
        /// 处理滚动输入（左摇杆 Y 轴）
        /// </summary>
        private static void ProcessScrollInput(Vector2 leftStick)
        {
            // 应用死区
            if (Mathf.Abs(leftStick.y) < ScrollDeadZone)
            {
                // Inputs with an absolute Y strictly below ScrollDeadZone are dropped; a value
                // equal to the dead zone still scrolls.
                return;
            }
            
            // 计算滚动量（Unity 标准：正数是向上滚动）
            float scrollDelta = leftStick.y * ScrollSpeed * Time.unscaledDeltaTime * 120f; // 120 是标准滚轮单位
            
            // 模拟滚轮事件
            SimulateScrollWheel(scrollDelta);
        }
        
        /// <summary>
        /// 模拟鼠标滚轮事件
        /// </summary>
        private static void SimulateScrollWheel(float delta)
        {
            // The delta arrives already scaled per frame: stick Y 0.5, ScrollSpeed 10 and a 0.016
            // s frame give 0.5 * 10 * 0.016 * 120 = 9.6; without an EventSystem the scroll is
            // dropped.
            var eventSystem = EventSystem.current;
            if (eventSystem == null) return;
            
            Vector2 mousePos = GetMousePosition();
            
            // A new event object is built for every scroll frame, with only position and
            // scrollDelta set and the X component of scrollDelta at zero.
            PointerEventData pointerData = new PointerEventData(eventSystem)
            {
                position = mousePos,
                scrollDelta = new Vector2(0, delta)
            };
            
            // 射线检测找到滚动目标
            var raycastResults = new System.Collections.Generic.List<RaycastResult>();
            eventSystem.RaycastAll(pointerData, raycastResults);
            // The topmost hit is the starting point; ExecuteHierarchy then bubbles to the first
            // ancestor with a scroll handler, and unlike the press path there is no parent-walk
            // fallback.
            GameObject scrollTarget = raycastResults.Count > 0 ? raycastResults[0].gameObject : null;
            
            if (scrollTarget != null)
            {
                // 发送滚动事件
                ExecuteEvents.ExecuteHierarchy(scrollTarget, pointerData, ExecuteEvents.scrollHandler);
                Debug.Log($"[GamepadMouseEmulator] Scroll event sent to: {scrollTarget.name}, delta={delta}");
            }
            else
            {
                Debug.Log($"[GamepadMouseEmulator] Scroll at empty space, delta={delta}");
            }
        }

        /// <summary>
        /// 加载设置（从 GamepadSettingsManager）
        /// </summary>
        public static void LoadSettings()
        {
            // The properties read the settings manager on every access, so loading here amounts to
            // logging the current speed and enabled flag.
            Debug.Log($"[GamepadMouseEmulator] Settings loaded - Speed: {MouseSpeed}, Enabled: {IsEnabled}");
        }

        /// <summary>
        /// 保存设置（通过 GamepadSettingsManager）
        /// </summary>
        public static void SaveSettings()
        {
            GamepadSettingsManager.Instance.SaveAll();
            Debug.Log("[GamepadMouseEmulator] Settings saved");
        }
    }
}
