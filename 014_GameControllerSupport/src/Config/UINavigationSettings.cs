/*
 * Keeps the UI navigation tuning (stick threshold, repeat cooldown and virtual cursor speed),
 * clamping each value on set. Validate confirms the stored values are positive and the threshold
 * is at most 1.
 */
using System;
using UnityEngine;

namespace GameControllerSupport.Config;

/// <summary>
/// UI导航设置
/// </summary>
[Serializable]
public class UINavigationSettings
{
    private float _navigationThreshold = 0.6f;
    private float _navigationCooldown = 0.2f;
    private float _cursorSpeedMultiplier = 1f;

    /// <summary>
    /// 稳定阈值 (0.1-1.0) - 摇杆需要推到多远才能触发导航
    /// </summary>
    public float NavigationThreshold
    {
        get => _navigationThreshold;
        // The 0.1 lower bound keeps the threshold strictly positive for Validate; setting 0 stores
        // 0.1.
        set => _navigationThreshold = Mathf.Clamp(value, 0.1f, 1f);
    }

    /// <summary>
    /// 导航冷却时间 (0.05-1.0秒) - 两次导航之间的最小间隔
    /// </summary>
    public float NavigationCooldown
    {
        get => _navigationCooldown;
        // Example: a cooldown of 0 becomes 0.05 seconds, so two navigations can never share the
        // same instant.
        set => _navigationCooldown = Mathf.Clamp(value, 0.05f, 1f);
    }

    /// <summary>
    /// UI虚拟光标速度倍数 (0.5-3.0)
    /// </summary>
    public float CursorSpeedMultiplier
    {
        get => _cursorSpeedMultiplier;
        set => _cursorSpeedMultiplier = Mathf.Clamp(value, 0.5f, 3f);
    }

    /// <summary>
    /// 验证所有参数是否在有效范围内
    /// </summary>
    public bool Validate()
    {
        return NavigationThreshold > 0 && NavigationThreshold <= 1 &&
               NavigationCooldown > 0 &&
               CursorSpeedMultiplier > 0;
    }
}
