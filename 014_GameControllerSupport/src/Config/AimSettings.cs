/*
 * Holds the tunable aim parameters as one serializable bundle. Every float setter clamps its input
 * into a fixed range, so values read back through the properties stay within those bounds, while
 * the two flags are stored as given. Validate is a separate, looser check of signs and unit ranges
 * over the same properties.
 */
using System;
using UnityEngine;

namespace GameControllerSupport.Config;

/// <summary>
/// 瞄准系统设置
/// </summary>
[Serializable]
public class AimSettings
{
    /// <summary>
    /// Defaults each lie inside the range their setter enforces; for example, 300 is within 50-1000
    /// and 0.3 is within 0-1.
    /// </summary>
    private float _baseSensitivity = 300f;
    private float _adsSensitivity = 150f;
    private float _deadZone = 0.1f;
    private bool _enableAimAssist = true;
    private float _aimAssistStrength = 0.3f;
    private float _aimAssistRange = 15f;
    private bool _enableCircularAimLimit = true;
    private float _circularAimRadiusMultiplier = 1.0f;

    /// <summary>
    /// 基础灵敏度 (50-1000)
    /// </summary>
    public float BaseSensitivity
    {
        get => _baseSensitivity;
        // Example: setting 20 stores 50, and setting 1500 stores 1000.
        set => _baseSensitivity = Mathf.Clamp(value, 50f, 1000f);
    }

    /// <summary>
    /// 瞄准时灵敏度 (25-500)
    /// </summary>
    public float ADSSensitivity
    {
        get => _adsSensitivity;
        set => _adsSensitivity = Mathf.Clamp(value, 25f, 500f);
    }

    /// <summary>
    /// 摇杆死区 (0-1)
    /// </summary>
    public float DeadZone
    {
        get => _deadZone;
        // Clamp01 turns any negative value into 0 and anything above 1 into 1.
        set => _deadZone = Mathf.Clamp01(value);
    }

    /// <summary>
    /// 启用瞄准吸附
    /// </summary>
    public bool EnableAimAssist
    {
        get => _enableAimAssist;
        set => _enableAimAssist = value;
    }

    /// <summary>
    /// 瞄准吸附强度 (0-1)
    /// </summary>
    public float AimAssistStrength
    {
        get => _aimAssistStrength;
        set => _aimAssistStrength = Mathf.Clamp01(value);
    }

    /// <summary>
    /// 瞄准吸附范围 (5-50米)
    /// </summary>
    public float AimAssistRange
    {
        get => _aimAssistRange;
        set => _aimAssistRange = Mathf.Clamp(value, 5f, 50f);
    }

    /// <summary>
    /// 启用圆形瞄准限制
    /// </summary>
    public bool EnableCircularAimLimit
    {
        get => _enableCircularAimLimit;
        set => _enableCircularAimLimit = value;
    }

    /// <summary>
    /// 圆形瞄准半径乘数 (0.5-2.0, 乘以屏幕高度/2)
    /// </summary>
    public float CircularAimRadiusMultiplier
    {
        get => _circularAimRadiusMultiplier;
        // The stored multiplier scales half the screen height, so at 1.0 on a 1080-pixel-tall
        // screen the aim circle radius is 540 pixels.
        set => _circularAimRadiusMultiplier = Mathf.Clamp(value, 0.5f, 2.0f);
    }

    /// <summary>
    /// 验证所有参数是否在有效范围内
    /// </summary>
    public bool Validate()
    {
        // Only signs and 0-1 bounds are tested here, not the narrower setter ranges, so any value
        // stored through the setters above passes.
        return BaseSensitivity > 0 && ADSSensitivity > 0 && 
               DeadZone >= 0 && DeadZone <= 1 &&
               AimAssistStrength >= 0 && AimAssistStrength <= 1 &&
               AimAssistRange > 0 &&
               CircularAimRadiusMultiplier > 0;
    }
}
