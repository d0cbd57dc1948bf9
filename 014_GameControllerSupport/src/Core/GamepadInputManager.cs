/*
 * Wraps the Input System's current gamepad as a static facade. Stick properties apply per-stick
 * radial dead zones, and button properties report either held state or presses this frame.
 * Triggers become booleans past a threshold, and every read returns a neutral value while no
 * gamepad is connected. Initialize subscribes to global device changes and raises connect and
 * disconnect events; Shutdown unsubscribes. UpdateVibration must run each frame to end timed
 * rumble started by EnableVibration. UpdateInputMode switches between gameplay and UI from game UI
 * state and raises its event only on a real change.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GameControllerSupport.Core;

/// <summary>
/// 手柄输入管理器 - 检测手柄连接和处理输入
/// </summary>
public static class GamepadInputManager
{
    // 手柄设置
    private static float leftStickDeadZone = 0.15f;
    /// <summary>
    /// These stick defaults change only through SetDeadZones and are independent of the dead zone
    /// stored in AimSettings.
    /// </summary>
    private static float rightStickDeadZone = 0.1f;
    /// <summary>
    /// A trigger counts as pressed only when its value is strictly above this; at 0.5, an exact
    /// half pull reads as not pressed.
    /// </summary>
    private static float triggerPressThreshold = 0.5f;
    
    // 输入模式
    private static InputMode _currentMode = InputMode.Gameplay;
    public static InputMode CurrentMode
    {
        get => _currentMode;
        set
        {
            // Assigning the current mode again does nothing, so UpdateInputMode can set it every
            // frame without repeating the event or log.
            if (_currentMode != value)
            {
                var oldMode = _currentMode;
                _currentMode = value;
                Debug.Log($"[GamepadInputManager] Input mode changed: {oldMode} → {value}");
                OnInputModeChanged?.Invoke(value);
            }
        }
    }
    
    // 事件
    public static event Action<InputMode> OnInputModeChanged;
    public static event Action OnGamepadConnected;
    public static event Action OnGamepadDisconnected;
    
    // 内部状态
    private static bool isInitialized = false;
    /// <summary>
    /// Holds the Time.time at which rumble should stop; 0 means no timed stop is pending.
    /// </summary>
    private static float vibrationEndTime = 0f;
    
    /// <summary>
    /// 当前手柄（使用InputSystem.Gamepad.current）
    /// </summary>
    public static Gamepad CurrentGamepad => Gamepad.current;
    
    /// <summary>
    /// 手柄是否连接
    /// </summary>
    public static bool IsGamepadConnected => CurrentGamepad != null;
    
    // ========== 初始化 ==========
    
    /// <summary>
    /// 初始化
    /// </summary>
    public static void Initialize()
    {
        // Prevents stacking the device-change handler on repeated calls. Shutdown clears the flag
        // so a later Initialize subscribes again.
        if (isInitialized) return;
        
        // 监听InputSystem设备变化（全局事件）
        InputSystem.onDeviceChange += OnDeviceChange;
        
        isInitialized = true;
        Debug.Log("[GamepadInputManager] Initialized");
        
        // 检查初始连接状态
        if (IsGamepadConnected)
        {
            // A pad that is already present at startup is only logged; OnGamepadConnected is not
            // raised for it.
            Debug.Log($"[GamepadInputManager] Gamepad detected: {CurrentGamepad.name}");
        }
    }
    
    /// <summary>
    /// 卸载时取消全局设备监听，再次Initialize时重新订阅
    /// </summary>
    public static void Shutdown()
    {
        // Clearing the flag lets the next Initialize subscribe again instead of returning early.
        InputSystem.onDeviceChange -= OnDeviceChange;
        isInitialized = false;
    }
    
    /// <summary>
    /// 设备变化处理
    /// </summary>
    private static void OnDeviceChange(InputDevice device, InputDeviceChange change)
    {
        // Changes on non-gamepad devices, such as keyboards, are ignored.
        if (!(device is Gamepad gamepad)) return;
        
        switch (change)
        {
            // Added and Reconnected both count as a connection. Other change kinds fall through
            // the switch without raising any event.
            case InputDeviceChange.Added:
            case InputDeviceChange.Reconnected:
                Debug.Log($"[GamepadInputManager] Gamepad connected: {gamepad.name}");
                // The events carry no device, so handlers must read CurrentGamepad. That reflects
                // whichever pad the Input System treats as current, which need not be the one that
                // just changed.
                OnGamepadConnected?.Invoke();
                break;
                
            case InputDeviceChange.Removed:
            case InputDeviceChange.Disconnected:
                Debug.Log($"[GamepadInputManager] Gamepad disconnected: {gamepad.name}");
                OnGamepadDisconnected?.Invoke();
                break;
        }
    }
    
    // ========== 摇杆输入 ==========
    
    /// <summary>
    /// 左摇杆输入（带死区处理）
    /// </summary>
    public static Vector2 LeftStick
    {
        get
        {
            if (!IsGamepadConnected) return Vector2.zero;
            Vector2 input = CurrentGamepad.leftStick.ReadValue();
            // The left stick uses the larger 0.15 default; for example, a reading of 0.575 remaps
            // to 0.5.
            return ProcessDeadZone(input, leftStickDeadZone);
        }
    }
    
    /// <summary>
    /// 右摇杆输入（带死区处理）
    /// </summary>
    public static Vector2 RightStick
    {
        get
        {
            if (!IsGamepadConnected) return Vector2.zero;
            Vector2 input = CurrentGamepad.rightStick.ReadValue();
            // The right stick uses 0.1, so with the same remap a reading of 0.55 becomes 0.5.
            return ProcessDeadZone(input, rightStickDeadZone);
        }
    }
    
    // ========== 方向键 ==========
    
    /// <summary>
    /// 方向键输入（-1 到 1）
    /// </summary>
    public static Vector2 DPad
    {
        get
        {
            if (!IsGamepadConnected) return Vector2.zero;
            // The four direction properties below test each axis against 0.5, so a diagonal press
            // can make two of them true at once.
            return CurrentGamepad.dpad.ReadValue();
        }
    }
    
    /// <summary>
    /// 方向键上
    /// </summary>
    public static bool DPadUp => DPad.y > 0.5f;
    
    /// <summary>
    /// 方向键下
    /// </summary>
    public static bool DPadDown => DPad.y < -0.5f;
    
    /// <summary>
    /// 方向键左
    /// </summary>
    public static bool DPadLeft => DPad.x < -0.5f;
    
    /// <summary>
    /// 方向键右
    /// </summary>
    public static bool DPadRight => DPad.x > 0.5f;
    
    // ========== 按键输入（使用新Input System）==========
    
    /// <summary>
    /// A 按钮（连续按下）
    /// </summary>
    public static bool ButtonSouth => IsGamepadConnected && CurrentGamepad.buttonSouth.isPressed;
    
    /// <summary>
    /// B 按钮（连续按下）
    /// </summary>
    public static bool ButtonEast => IsGamepadConnected && CurrentGamepad.buttonEast.isPressed;
    
    /// <summary>
    /// X 按钮（连续按下）
    /// </summary>
    public static bool ButtonWest => IsGamepadConnected && CurrentGamepad.buttonWest.isPressed;
    
    /// <summary>
    /// Y 按钮（连续按下）
    /// </summary>
    public static bool ButtonNorth => IsGamepadConnected && CurrentGamepad.buttonNorth.isPressed;

    /// <summary>
    /// A 按钮（单次点按）
    /// </summary>
    public static bool ButtonSouthPressed => IsGamepadConnected && CurrentGamepad.buttonSouth.wasPressedThisFrame;
    
    /// <summary>
    /// B 按钮（单次点按）
    /// </summary>
    public static bool ButtonEastPressed => IsGamepadConnected && CurrentGamepad.buttonEast.wasPressedThisFrame;
    
    /// <summary>
    /// X 按钮（单次点按）
    /// </summary>
    public static bool ButtonWestPressed => IsGamepadConnected && CurrentGamepad.buttonWest.wasPressedThisFrame;
    
    /// <summary>
    /// Y 按钮（单次点按）
    /// </summary>
    public static bool ButtonNorthPressed => IsGamepadConnected && CurrentGamepad.buttonNorth.wasPressedThisFrame;
    
    // ========== 肩键 ==========
    
    /// <summary>
    /// LB 按钮（连续按下）
    /// </summary>
    public static bool LeftBumper => IsGamepadConnected && CurrentGamepad.leftShoulder.isPressed;
    
    /// <summary>
    /// RB 按钮（连续按下）
    /// </summary>
    public static bool RightBumper => IsGamepadConnected && CurrentGamepad.rightShoulder.isPressed;

    /// <summary>
    /// LB 按钮（单次点按）
    /// </summary>
    public static bool LeftBumperPressed => IsGamepadConnected && CurrentGamepad.leftShoulder.wasPressedThisFrame;
    
    /// <summary>
    /// RB 按钮（单次点按）
    /// </summary>
    public static bool RightBumperPressed => IsGamepadConnected && CurrentGamepad.rightShoulder.wasPressedThisFrame;
    
    // ========== 扳机 ==========
    
    /// <summary>
    /// LT 扳机值（0-1）
    /// </summary>
    public static float LeftTrigger
    {
        // Reads 0 while disconnected, so LeftTriggerPressed and RightTriggerPressed are false
        // then.
        get => IsGamepadConnected ? CurrentGamepad.leftTrigger.ReadValue() : 0f;
    }
    
    /// <summary>
    /// RT 扳机值（0-1）
    /// </summary>
    public static float RightTrigger
    {
        get => IsGamepadConnected ? CurrentGamepad.rightTrigger.ReadValue() : 0f;
    }
    
    /// <summary>
    /// LT 扳机按下（按阈值判断）
    /// </summary>
    public static bool LeftTriggerPressed => LeftTrigger > triggerPressThreshold;
    
    /// <summary>
    /// RT 扳机按下（按阈值判断）
    /// </summary>
    public static bool RightTriggerPressed => RightTrigger > triggerPressThreshold;
    
    // ========== 摇杆按钮 ==========
    
    /// <summary>
    /// 按下左摇杆（L3，连续按下）
    /// </summary>
    public static bool LeftStickButton => IsGamepadConnected && CurrentGamepad.leftStickButton.isPressed;
    
    /// <summary>
    /// 按下右摇杆（R3，连续按下）
    /// </summary>
    public static bool RightStickButton => IsGamepadConnected && CurrentGamepad.rightStickButton.isPressed;

    /// <summary>
    /// 按下左摇杆（L3，单次点按）
    /// </summary>
    public static bool LeftStickButtonPressed => IsGamepadConnected && CurrentGamepad.leftStickButton.wasPressedThisFrame;
    
    /// <summary>
    /// 按下右摇杆（R3，单次点按）
    /// </summary>
    public static bool RightStickButtonPressed => IsGamepadConnected && CurrentGamepad.rightStickButton.wasPressedThisFrame;
    
    // ========== 菜单按钮 ==========
    
    /// <summary>
    /// 菜单按钮（Start，连续按下）
    /// </summary>
    public static bool MenuButton => IsGamepadConnected && CurrentGamepad.startButton.isPressed;
    
    /// <summary>
    /// 视图按钮（Select/Back，连续按下）
    /// </summary>
    public static bool ViewButton => IsGamepadConnected && CurrentGamepad.selectButton.isPressed;

    /// <summary>
    /// 菜单按钮（Start，单次点按）
    /// </summary>
    public static bool MenuButtonPressed => IsGamepadConnected && CurrentGamepad.startButton.wasPressedThisFrame;
    
    /// <summary>
    /// 视图按钮（Select/Back，单次点按）
    /// </summary>
    public static bool ViewButtonPressed => IsGamepadConnected && CurrentGamepad.selectButton.wasPressedThisFrame;
    
    // ========== 手柄震动 ==========
    
    /// <summary>
    /// 启用手柄震动
    /// </summary>
    /// <param name="lowFrequency">低频马达（0-1）</param>
    /// <param name="highFrequency">高频马达（0-1）</param>
    /// <param name="duration">持续时间（秒）</param>
    public static void EnableVibration(float lowFrequency, float highFrequency, float duration)
    {
        if (!IsGamepadConnected) return;
        
        // Only the motor speeds are clamped, not duration. A duration of 0 sets the end time to
        // now, so the next UpdateVibration stops the motors.
        lowFrequency = Mathf.Clamp01(lowFrequency);
        highFrequency = Mathf.Clamp01(highFrequency);
        
        CurrentGamepad.SetMotorSpeeds(lowFrequency, highFrequency);
        // The end time is in scaled game time, so how long rumble lasts in real seconds follows
        // Time.timeScale.
        vibrationEndTime = Time.time + duration;
    }
    
    /// <summary>
    /// 停止震动
    /// </summary>
    public static void StopVibration()
    {
        if (!IsGamepadConnected) return;
        
        CurrentGamepad.SetMotorSpeeds(0f, 0f);
        // Resetting to 0 marks nothing pending, so UpdateVibration stops checking until the next
        // EnableVibration.
        vibrationEndTime = 0f;
    }
    
    /// <summary>
    /// 更新震动状态（应该每帧调用）
    /// </summary>
    public static void UpdateVibration()
    {
        // A zero end time means nothing is pending. Otherwise, once game time reaches the end,
        // StopVibration silences the motors and clears the end time.
        if (vibrationEndTime > 0f && Time.time >= vibrationEndTime)
        {
            StopVibration();
        }
    }
    
    // ========== 辅助功能 ==========
    
    /// <summary>
    /// 处理死区
    /// </summary>
    private static Vector2 ProcessDeadZone(Vector2 input, float deadZone)
    {
        // Same radial remap as the aim controller, but with the dead zone passed in. Input at full
        // deflection stays at length 1, whatever the dead zone.
        if (input.magnitude < deadZone)
        {
            return Vector2.zero;
        }
        
        Vector2 normalized = input.normalized;
        float magnitude = (input.magnitude - deadZone) / (1f - deadZone);
        return normalized * magnitude;
    }
    
    /// <summary>
    /// 更新输入模式（根据游戏状态）
    /// </summary>
    public static void UpdateInputMode()
    {
        // 检查是否在UI中（例如背包界面）
        if (Duckov.UI.View.ActiveView != null)
        {
            // Any active view counts as UI and is checked before the pause menu.
            CurrentMode = InputMode.UI;
        }
        // 检查暂停菜单
        else if (PauseMenu.Instance != null && PauseMenu.Instance.Shown)
        {
            CurrentMode = InputMode.UI;
        }
        else
        {
            // Gameplay is the fallback when neither UI condition holds; only repeated calls keep
            // the mode in step with game state.
            CurrentMode = InputMode.Gameplay;
        }
    }
    
    /// <summary>
    /// 设置死区参数
    /// </summary>
    public static void SetDeadZones(float leftStick, float rightStick, float trigger)
    {
        // These setters accept the full 0-1 range. A trigger threshold of 1 means the pressed
        // checks can never be true, since a trigger value must exceed it.
        leftStickDeadZone = Mathf.Clamp01(leftStick);
        rightStickDeadZone = Mathf.Clamp01(rightStick);
        triggerPressThreshold = Mathf.Clamp01(trigger);
    }
}
