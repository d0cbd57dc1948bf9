/*
 * Stores the emulated-mouse options: cursor speed, acceleration, screen clamping and scroll-wheel
 * emulation. Each float setter clamps into its own range, and the flags are stored unchanged.
 * Validate rechecks only signs and unit bounds.
 */
using System;
using UnityEngine;

namespace GameControllerSupport.Config;

/// <summary>
/// 鼠标仿真器设置
/// </summary>
[Serializable]
public class MouseEmulatorSettings
{
    /// <summary>
    /// Defaults sit inside their setter ranges; for example, the 0.2 scroll dead zone lies within
    /// 0.05-0.5.
    /// </summary>
    private float _mouseSpeed = 800f;
    private float _mouseAcceleration = 0.3f;
    private bool _isEnabled = true;
    private bool _clampToScreen = true;
    private float _scrollSpeed = 2f;
    private float _scrollDeadZone = 0.2f;
    private bool _enableScrollEmulation = true;

    /// <summary>
    /// 仿真鼠标移动速度 (100-2000)
    /// </summary>
    public float MouseSpeed
    {
        get => _mouseSpeed;
        set => _mouseSpeed = Mathf.Clamp(value, 100f, 2000f);
    }

    /// <summary>
    /// 仿真鼠标加速度 (0-1)
    /// </summary>
    public float MouseAcceleration
    {
        get => _mouseAcceleration;
        set => _mouseAcceleration = Mathf.Clamp01(value);
    }

    /// <summary>
    /// 启用鼠标仿真
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set => _isEnabled = value;
    }

    /// <summary>
    /// 限制在屏幕边界内
    /// </summary>
    public bool ClampToScreen
    {
        get => _clampToScreen;
        set => _clampToScreen = value;
    }

    /// <summary>
    /// 滚轮速度 (0.5-10)
    /// </summary>
    public float ScrollSpeed
    {
        get => _scrollSpeed;
        // Example: 0.1 becomes 0.5 and 12 becomes 10. The lower bound keeps scroll speed above
        // zero, which Validate requires.
        set => _scrollSpeed = Mathf.Clamp(value, 0.5f, 10f);
    }

    /// <summary>
    /// 滚轮死区 (0.05-0.5)
    /// </summary>
    public float ScrollDeadZone
    {
        get => _scrollDeadZone;
        // The 0.05-0.5 clamp is narrower than Validate's 0-1 test, so a dead zone stored here
        // always satisfies it.
        set => _scrollDeadZone = Mathf.Clamp(value, 0.05f, 0.5f);
    }

    /// <summary>
    /// 启用滚轮仿真
    /// </summary>
    public bool EnableScrollEmulation
    {
        get => _enableScrollEmulation;
        set => _enableScrollEmulation = value;
    }

    /// <summary>
    /// 验证所有参数是否在有效范围内
    /// </summary>
    public bool Validate()
    {
        // Acceleration needs no extra guard here because its setter already uses Clamp01, matching
        // this 0-1 test exactly.
        return MouseSpeed > 0 && MouseAcceleration >= 0 && MouseAcceleration <= 1 &&
               ScrollSpeed > 0 && ScrollDeadZone >= 0 && ScrollDeadZone <= 1;
    }
}
