using System;
using UnityEngine;

namespace GameControllerSupport.Config;

/// <summary>
/// 主手柄设置配置类 - 作为其他设置类的容器
/// </summary>
[Serializable]
public class GamepadSettings
{
    /// <summary>
    /// 设置更改事件
    /// </summary>
    public event Action OnSettingsChanged;
    
    /// <summary>
    /// 通知设置已更改
    /// </summary>
    internal void NotifyChanged()
    {
        // Only ResetToDefaults here raises this event. Property setters on the sub-settings do
        // not.
        OnSettingsChanged?.Invoke();
    }

    /// <summary>
    /// 瞄准设置
    /// </summary>
    public AimSettings Aim { get; set; } = new AimSettings();

    /// <summary>
    /// 鼠标仿真设置
    /// </summary>
    public MouseEmulatorSettings MouseEmulator { get; set; } = new MouseEmulatorSettings();

    /// <summary>
    /// UI导航设置
    /// </summary>
    public UINavigationSettings UINavigation { get; set; } = new UINavigationSettings();

    /// <summary>
    /// 验证所有设置是否有效
    /// </summary>
    public bool Validate()
    {
        // Stops at the first group that fails.
        return Aim.Validate() && MouseEmulator.Validate() && UINavigation.Validate();
    }

    /// <summary>
    /// 重置所有设置为默认值
    /// </summary>
    public void ResetToDefaults()
    {
        // New objects are created, so code holding a reference to the old Aim, MouseEmulator or
        // UINavigation keeps seeing the old values.
        Aim = new AimSettings();
        MouseEmulator = new MouseEmulatorSettings();
        UINavigation = new UINavigationSettings();
        NotifyChanged();
    }
}
