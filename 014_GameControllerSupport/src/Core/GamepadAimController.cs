/*
 * Turns right-stick input into aim in two separate ways. GetVirtualMouseDelta produces pixel
 * deltas meant to be injected as mouse movement, optionally keeping a tracked virtual cursor
 * inside a circle around screen centre. GetAimPoint integrates the stick into yaw and pitch,
 * raycasts against ground, pulls toward nearby enemies and smooths the result into a world point.
 * Tunable values live in the shared aim settings, and each setter here writes through and saves
 * everything. The angle, cursor and smoothing state are static and shared by all callers.
 * Initialize sets the layer masks used by GetAimPoint's queries, and ResetAim clears all tracking
 * state.
 */
using UnityEngine;
using UnityEngine.Events;
using GameControllerSupport.Config;
using Cfg = GameControllerSupport.Config.GamepadSettingsManager;

namespace GameControllerSupport.Core;

/// <summary>
/// 手柄瞄准控制器 - 使用右摇杆转换为虚拟鼠标移动,实现与鼠标一致的瞄准系统
/// </summary>
public static class GamepadAimController
{
    /// <summary>
    /// Resolved on every access, so an Aim object replaced by a reset to defaults is picked up
    /// without rebinding.
    /// </summary>
    private static AimSettings Settings => Cfg.Instance.Settings.Aim;

    // ========== 灵敏度设置（已迁移到GamepadSettings）==========
    public static float BaseSensitivity
    {
        get => Settings.BaseSensitivity;
        set
        {
            Settings.BaseSensitivity = value;
            // Each assignment persists at once through SaveAll, after AimSettings has clamped the
            // value, so repeated changes save once per change.
            SaveSettings(); // 保持即时保存
        }
    }

    public static float ADSSensitivity
    {
        get => Settings.ADSSensitivity;
        set
        {
            Settings.ADSSensitivity = value;
            SaveSettings();
        }
    }

    public static float DeadZone
    {
        get => Settings.DeadZone;
        set
        {
            Settings.DeadZone = value;
            SaveSettings();
        }
    }

    // ========== 瞄准辅助（已迁移到GamepadSettings）==========
    public static bool EnableAimAssist
    {
        get => Settings.EnableAimAssist;
        set
        {
            Settings.EnableAimAssist = value;
            SaveSettings();
        }
    }

    public static float AimAssistRange
    {
        get => Settings.AimAssistRange;
        set
        {
            Settings.AimAssistRange = value;
            SaveSettings();
        }
    }

    public static float AimAssistStrength
    {
        get => Settings.AimAssistStrength;
        set
        {
            Settings.AimAssistStrength = value;
            SaveSettings();
        }
    }

    // ========== 圆形瞄准限制（已迁移到GamepadSettings）==========
    public static float CircularAimRadiusMultiplier
    {
        get => Settings.CircularAimRadiusMultiplier;
        set
        {
            Settings.CircularAimRadiusMultiplier = value;
            SaveSettings();
        }
    }

    public static bool EnableCircularAimLimit
    {
        get => Settings.EnableCircularAimLimit;
        set
        {
            Settings.EnableCircularAimLimit = value;
            SaveSettings();
        }
    }
    
    // ========== 瞄准辅助参数（运行时计算，不保存）==========
    public static float AimAssistAngle { get; set; } = 30f;  // 度
    /// <summary>
    /// These three runtime parameters are plain statics, not part of the saved settings, so they
    /// start from these defaults on every load.
    /// </summary>
    public static float Smoothing { get; set; } = 0.1f;  // 平滑系数
    public static float MaxAimDistance { get; set; } = 50f;  // 最大瞄准距离
    
    // ========== 内部状态 ==========
    private static Vector2 currentAimAngle = Vector2.zero;
    /// <summary>
    /// Zero doubles as the "no previous point" marker for the smoothing step in GetAimPoint.
    /// </summary>
    private static Vector3 previousAimPoint = Vector3.zero;
    /// <summary>
    /// These masks stay at their default empty value until Initialize looks them up.
    /// </summary>
    private static LayerMask enemyLayer;
    private static LayerMask groundLayer;
    private static bool isInitialized = false;
    
    // 圆形瞄准限制的虚拟光标位置
    private static Vector2 virtualCursorOffset = Vector2.zero;
    /// <summary>
    /// Cleared on timeout or by ResetAim, so the next stick input rebuilds the offset from the
    /// caller's aim position.
    /// </summary>
    private static bool virtualCursorInitialized = false;
    private static float lastStickInputTime = 0f;  // 最后摇杆输入时间
    /// <summary>
    /// Measured against realtimeSinceStartup, so the 0.3 second staleness window ignores time
    /// scale.
    /// </summary>
    private const float StickInputTimeout = 0.3f;  // 摇杆输入超时 300ms

    /// <summary>
    /// 初始化
    /// </summary>
    public static void Initialize()
    {
        // Repeated calls return here, so the mask lookups and the log run only once.
        if (isInitialized) return;
        
        // 初始化层
        enemyLayer = LayerMask.GetMask("DamageReceiver");
        groundLayer = LayerMask.GetMask("Ground");
        
        isInitialized = true;
        Debug.Log("[GamepadAimController] Initialized");
    }

    /// <summary>
    /// 获取虚拟鼠标移动增量（用于注入到鼠标输入系统）
    /// </summary>
    /// <param name="stickInput">右摇杆输入</param>
    /// <param name="currentAimScreenPos">当前鼠标/瞄准点的屏幕位置（用于初始化虚拟光标位置）</param>
    /// <returns>虚拟鼠标移动增量（与Mouse.current.delta格式一致）</returns>
    public static Vector2 GetVirtualMouseDelta(Vector2 stickInput, Vector2 currentAimScreenPos = default)
    {
        // 应用死区
        Vector2 processedInput = ProcessDeadZone(stickInput);
        
        // Catches input that is just past the dead zone after remapping. For example, magnitude
        // 0.105 with dead zone 0.1 remaps to about 0.0056 and yields no movement.
        if (processedInput.magnitude < 0.01f)
        {
            return Vector2.zero;
        }
        
        // 获取当前灵敏度
        var character = CharacterMainControl.Main;
        // Without a main character there is no ADS state to pick a sensitivity from, so no
        // movement is produced.
        if (character == null) return Vector2.zero;
        
        // Holding ADS switches to the ADS sensitivity, which is 150 by default versus 300
        // otherwise.
        float sensitivity = character.IsInAdsInput ? ADSSensitivity : BaseSensitivity;
        
        if (EnableCircularAimLimit)
        {
            return GetVirtualMouseDeltaWithCircularLimit(processedInput, sensitivity, currentAimScreenPos);
        }
        else
        {
            // 不限制圆形，直接应用增量
            Vector2 virtualDelta = processedInput * sensitivity;
            // This delta is not scaled by frame time. At full deflection and sensitivity 300, each
            // call yields 300 units along the stick direction.
            return virtualDelta;
        }
    }
    
    /// <summary>
    /// 圆形瞄准限制的核心实现（虚拟光标方案）
    /// 虚拟光标位置保持在圆形范围内，角色瞄准方向基于虚拟光标位置计算
    /// 摇杆超时后重新从当前瞄准位置同步虚拟光标
    /// </summary>
    private static Vector2 GetVirtualMouseDeltaWithCircularLimit(Vector2 processedInput, float sensitivity, Vector2 currentAimScreenPos)
    {
        // Tracks the cursor as an offset from screen centre, clamps its next position to a circle
        // of radius half the screen height times the multiplier, and returns only the movement
        // that keeps it inside.
        float currentTime = Time.realtimeSinceStartup;
        bool hasStickInput = processedInput.magnitude > 0.01f;
        
        // 检查摇杆超时
        if (virtualCursorInitialized)
        {
            float timeSinceLastInput = currentTime - lastStickInputTime;
            // If more than 0.3 s has passed since the last accepted input, the stored offset is
            // dropped and rebuilt below from currentAimScreenPos, which may differ from the old
            // offset.
            if (timeSinceLastInput > StickInputTimeout)
            {
                // 摇杆长时间无输入，重置虚拟光标状态
                // 下次有输入时会重新从当前鼠标位置初始化
                virtualCursorInitialized = false;
                Debug.Log($"[GamepadAimController] Stick input timeout ({timeSinceLastInput:F2}s), will resync on next input");
            }
        }
        
        if (!hasStickInput)
        {
            return Vector2.zero;
        }
        
        // 计算最大半径
        float maxRadius = Screen.height / 2f * CircularAimRadiusMultiplier;
        
        // 首次初始化虚拟光标偏移
        Vector2 resyncCorrection = Vector2.zero;
        // Worked example on a 1920x1080 screen with multiplier 1: the centre is (960,540) and the
        // radius is 540. An aim position of (1760,540) gives offset (800,0), which is clamped to
        // (540,0). That produces a resync correction of (-260,0), added to this call's result.
        if (!virtualCursorInitialized)
        {
            Vector2 screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
            // 计算当前瞄准位置相对屏幕中心的偏移
            Vector2 offsetFromCenter = currentAimScreenPos - screenCenter;
            
            // 如果初始偏移超出圆形范围，使用clamp
            if (offsetFromCenter.magnitude > maxRadius)
            {
                // A resync that starts outside the circle is pulled onto its edge along the same
                // direction, and the real aim is moved there with it.
                offsetFromCenter = offsetFromCenter.normalized * maxRadius;
                // The correction is the jump from the real aim position to the clamped point. It
                // is returned once with this call's delta so that the real cursor lands on the
                // circle as well.
                resyncCorrection = offsetFromCenter - (currentAimScreenPos - screenCenter);
                Debug.Log($"[GamepadAimController] Aim position outside circle, clamped. Original offset: {currentAimScreenPos - screenCenter}, Clamped: {offsetFromCenter}");
            }
            
            virtualCursorOffset = offsetFromCenter;
            virtualCursorInitialized = true;
            Debug.Log($"[GamepadAimController] Synced virtual cursor from aim position. Screen center: {screenCenter}, Aim pos: {currentAimScreenPos}, Offset: {virtualCursorOffset}");
        }
        
        // 更新输入时间
        lastStickInputTime = currentTime;
        
        // 计算摇杆产生的偏移增量
        Vector2 virtualDelta = processedInput * sensitivity;
        
        // 更新虚拟光标偏移
        Vector2 newVirtualOffset = virtualCursorOffset + virtualDelta;
        
        // 限制在圆形范围内
        float newMagnitude = newVirtualOffset.magnitude;
        // Example: offset (500,0) plus delta (100,0) gives length 600 > 540, so the new offset
        // becomes (540,0) and the returned delta shrinks to (40,0). Only length is cut, so motion
        // along the rim still passes through.
        if (newMagnitude > maxRadius)
        {
            newVirtualOffset = newVirtualOffset.normalized * maxRadius;
        }
        
        // 计算实际需要应用的增量
        Vector2 actualDelta = newVirtualOffset - virtualCursorOffset;
        
        // 保存新的虚拟光标偏移（基于当前瞄准点应用了圆形限制后的位置）
        virtualCursorOffset = newVirtualOffset;
        
        // resyncCorrection is nonzero only on the call that resynced from an aim position outside
        // the circle.
        return actualDelta + resyncCorrection;
    }

    /// <summary>
    /// 获取瞄准点（世界坐标）
    /// </summary>
    public static Vector3 GetAimPoint(CharacterMainControl character, Vector2 stickInput)
    {
        if (character == null) return Vector3.zero;
        
        // 应用死区
        Vector2 processedInput = ProcessDeadZone(stickInput);
        
        // 根据瞄准状态应用灵敏度
        float sensitivity = character.IsInAdsInput ? ADSSensitivity : BaseSensitivity;
        
        // 更新瞄准角度
        Vector2 aimDelta = processedInput * sensitivity * Time.deltaTime;
        // Unlike the virtual mouse path, this is scaled by deltaTime, so sensitivity acts as
        // degrees per second. Full right deflection at 300 turns yaw 5 degrees in a 1/60 s frame.
        // Yaw accumulates without bound.
        currentAimAngle += aimDelta;
        // 俯仰角限制在垂直以内，否则越过垂直后瞄准方向会翻到身后
        currentAimAngle.y = Mathf.Clamp(currentAimAngle.y, -89f, 89f);
        
        // 构建瞄准点
        Vector3 characterPos = character.transform.position;
        // Pitch is negated because a positive Euler x tilts forward downward in Unity, so positive
        // stick y raises the aim.
        Quaternion aimRotation = Quaternion.Euler(-currentAimAngle.y, currentAimAngle.x, 0);
        Vector3 aimDirection = aimRotation * Vector3.forward;
        // This fallback point, MaxAimDistance along the aim direction, is used when the ray below
        // hits no ground.
        Vector3 aimPoint = characterPos + aimDirection * MaxAimDistance;
        
        // 射线检测地面
        Ray ray = new Ray(characterPos + Vector3.up * 2f, aimDirection);
        // The ray starts 2 units above the character and reaches twice MaxAimDistance. A hit
        // replaces the point with the surface point lifted by 0.5 units.
        if (Physics.Raycast(ray, out RaycastHit hit, MaxAimDistance * 2f, groundLayer))
        {
            aimPoint = hit.point;
            aimPoint.y += 0.5f;
        }
        
        // 应用瞄准辅助
        if (EnableAimAssist)
        {
            aimPoint = ApplyAimAssist(aimPoint, character);
        }
        
        // 平滑插值
        if (previousAimPoint == Vector3.zero)
        {
            // The first point after startup or ResetAim is taken without smoothing.
            previousAimPoint = aimPoint;
        }
        else
        {
            // With Smoothing 0.1, each call moves 90% of the way to the new point; for example,
            // from x=0 toward x=10 gives x=9.
            previousAimPoint = Vector3.Lerp(previousAimPoint, aimPoint, 1f - Smoothing);
        }
        
        return previousAimPoint;
    }

    /// <summary>
    /// 重置瞄准
    /// </summary>
    public static void ResetAim()
    {
        // Clears both paths at once: the next GetAimPoint snaps without smoothing, and the next
        // circular-limit call resyncs from the aim position it is given.
        currentAimAngle = Vector2.zero;
        previousAimPoint = Vector3.zero;
        virtualCursorInitialized = false;
        virtualCursorOffset = Vector2.zero;
        lastStickInputTime = 0f;
        Debug.Log("[GamepadAimController] Aim reset");
    }

    /// <summary>
    /// 处理死区
    /// </summary>
    private static Vector2 ProcessDeadZone(Vector2 input)
    {
        // Radial dead zone: shorter input is dropped, and longer input is rescaled so the
        // dead-zone edge maps to 0 and full deflection to 1. With dead zone 0.1, a length of 0.55
        // becomes 0.5.
        if (input.magnitude < DeadZone)
        {
            return Vector2.zero;
        }
        
        // 重新映射到0-1范围
        Vector2 normalized = input.normalized;
        float magnitude = (input.magnitude - DeadZone) / (1f - DeadZone);
        return normalized * magnitude;
    }

    /// <summary>
    /// 应用瞄准辅助（吸附到最近敌人）
    /// </summary>
    private static Vector3 ApplyAimAssist(Vector3 baseAimPoint, CharacterMainControl character)
    {
        Vector3 characterPos = character.transform.position;
        // The direction from the character to the unassisted point is the reference for every
        // angle test below.
        Vector3 toBaseAim = (baseAimPoint - characterPos).normalized;
        
        // 搜索范围内的敌人
        Collider[] enemies = Physics.OverlapSphere(characterPos, AimAssistRange, enemyLayer);
        
        CharacterMainControl bestTarget = null;
        // Starting from AimAssistAngle means only targets strictly inside 30 degrees can win. The
        // smallest angle wins, not the shortest distance.
        float bestAngle = AimAssistAngle;
        
        foreach (Collider col in enemies)
        {
            // Colliders are resolved to their parent character. A character with several colliders
            // is evaluated once per collider, with the same result each time.
            CharacterMainControl target = col.GetComponentInParent<CharacterMainControl>();
            if (target == null || target == character) continue;
            
            // 检查是否已死亡
            if (target.Health == null || target.Health.IsDead) continue;
            
            // 检查是否是敌人（基于队伍）
            if (target.Team == character.Team) continue;
            
            // 计算角度
            Vector3 toTarget = (target.transform.position - characterPos);
            float angle = Vector3.Angle(toBaseAim, toTarget.normalized);
            
            // 找到角度最小的目标
            if (angle < bestAngle)
            {
                bestAngle = angle;
                bestTarget = target;
            }
        }
        
        // 如果找到目标，向目标方向微调
        if (bestTarget != null)
        {
            Vector3 targetPos = bestTarget.transform.position;
            Vector3 toTargetFlat = (targetPos - characterPos);
            toTargetFlat.y = 0; // 保持XZ平面
            
            // The assist point is the target's horizontal offset placed at the character's height.
            // Blending by AimAssistStrength (0.3 by default) moves the point 30% of the way toward
            // it, in both direction and distance.
            Vector3 assistAimPoint = characterPos + toTargetFlat;
            
            // 线性插值到目标方向（强度控制）
            return Vector3.Lerp(baseAimPoint, assistAimPoint, AimAssistStrength);
        }
        
        return baseAimPoint;
    }

    // ========== 设置持久化 ==========
    public static void LoadSettings()
    {
        // No loading step is needed because every property reads the live shared settings; this
        // call only logs the current values.
        Debug.Log($"[GamepadAimController] Settings loaded - Sensitivity: {BaseSensitivity}, AimAssist: {EnableAimAssist}, CircularLimit: {EnableCircularAimLimit}, Radius: {CircularAimRadiusMultiplier}");
    }

    /// <summary>
    /// SaveAll persists every settings section, not only aim, so each aim setter above saves
    /// everything.
    /// </summary>
    public static void SaveSettings()
    {
        // 使用统一的SettingsManager保存所有设置
        Cfg.Instance.SaveAll();
        Debug.Log("[GamepadAimController] Settings saved");
    }
}
