using System;
using GameControllerSupport.Config;
using GameControllerSupport.Core;
using UnityEngine;

namespace GameControllerSupport.UI
{
    /// <summary>
    /// Turns the pad into UI events while the input mode is UI: the left stick moves the cursor and
    /// the focus, A confirms and clicks, B cancels, X right-clicks and LB/RB switch tabs.
    /// </summary>
    public static class UIGamepadInputManager
    {
        private static bool isInitialized = false;

        /// <summary>
        /// Counts down in unscaled time, so the cooldown also runs while the game is paused.
        /// </summary>
        private static float navigationCooldownRemaining = 0f;

        /// <summary>
        /// Read through the settings manager on every access, like the aim and mouse settings.
        /// </summary>
        private static UINavigationSettings Settings => GamepadSettingsManager.Instance.Settings.UINavigation;

        public static event Action<Vector2> OnCursorMove;
        public static event Action OnConfirm;
        public static event Action OnCancel;
        public static event Action OnCursorClick;
        public static event Action OnCursorRightClick;
        public static event Action<int> OnTabSwitch;

        public static void Initialize()
        {
            if (isInitialized) return;

            isInitialized = true;
            Debug.Log("[UIGamepadInputManager] Initialized");
        }

        /// <summary>
        /// 每帧调用（由 CharacterInputControl.Update 的补丁驱动）
        /// </summary>
        public static void ProcessUIInput()
        {
            if (navigationCooldownRemaining > 0f)
            {
                navigationCooldownRemaining -= Time.unscaledDeltaTime;
            }

            if (GamepadInputManager.CurrentMode != InputMode.UI)
                return;

            if (!GamepadInputManager.IsGamepadConnected)
                return;

            // The stick is read after its dead zone, so a resting stick sends no movement.
            Vector2 leftStick = GamepadInputManager.LeftStick;
            if (leftStick.magnitude > 0f)
            {
                OnCursorMove?.Invoke(leftStick * Settings.CursorSpeedMultiplier);
            }

            // A stick pushed past the threshold moves the focus once, then waits out the cooldown
            // while it is held.
            if (leftStick.magnitude >= Settings.NavigationThreshold && navigationCooldownRemaining <= 0f)
            {
                navigationCooldownRemaining = Settings.NavigationCooldown;
                FocusManager.Navigate(leftStick);
            }

            if (GamepadInputManager.ButtonSouthPressed)
            {
                OnConfirm?.Invoke();
                OnCursorClick?.Invoke();
            }

            if (GamepadInputManager.ButtonEastPressed)
            {
                OnCancel?.Invoke();
            }

            if (GamepadInputManager.ButtonWestPressed)
            {
                OnCursorRightClick?.Invoke();
            }

            if (GamepadInputManager.LeftBumperPressed)
            {
                OnTabSwitch?.Invoke(-1);
            }

            if (GamepadInputManager.RightBumperPressed)
            {
                OnTabSwitch?.Invoke(1);
            }
        }

        public static void LoadSettings()
        {
            // Values come live from the settings manager, so this only reports them.
            Debug.Log($"[UIGamepadInputManager] Settings loaded - Threshold: {Settings.NavigationThreshold}, Cooldown: {Settings.NavigationCooldown}, CursorSpeed: {Settings.CursorSpeedMultiplier}");
        }

        public static void SaveSettings()
        {
            GamepadSettingsManager.Instance.SaveAll();
            Debug.Log("[UIGamepadInputManager] Settings saved");
        }
    }
}
