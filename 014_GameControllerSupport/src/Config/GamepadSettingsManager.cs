/*
 * Keeps one shared GamepadSettings object in memory and mirrors it to a key-value storage backend,
 * created on first access to Instance. The constructor builds the storage and settings objects and
 * loads every value at once, so callers never see an unloaded manager. LoadAll copies each stored
 * value, or a hard-coded default, into the Aim, MouseEmulator and UINavigation sections. SaveAll
 * validates, writes every key, commits the storage and then notifies. UpdateSettings (when
 * AutoSave is on) and ResetToDefaults go through SaveAll, while DeleteAll changes the same
 * settings object without it.
 */
using System;
using UnityEngine;

namespace GameControllerSupport.Config
{
    /// <summary>
    /// Singleton manager for gamepad settings.
    /// Handles loading, saving, and coordination of settings persistence.
    /// </summary>
    public class GamepadSettingsManager
    {
        /// <summary>
        /// Set only by the Instance getter, and only while it is still null, so after the first
        /// access it is never replaced; _lock serializes that first creation.
        /// </summary>
        private static GamepadSettingsManager _instance;
        private static readonly object _lock = new object();

        // Settings storage backend
        private readonly ISettingsStorage _storage;

        // Settings instance
        private readonly GamepadSettings _settings;

        // Settings keys
        private const string KEY_AIM_SENSITIVITY = "Gamepad_Sensitivity";
        /// <summary>
        /// Each key string is the name a value is stored under. The Load and Save method for a
        /// field must use the same constant. Changing a string leaves earlier saved values under
        /// the old name, so the load default is used instead.
        /// </summary>
        private const string KEY_AIM_ADS_SENSITIVITY = "Gamepad_ADSSensitivity";
        private const string KEY_AIM_DEADZONE = "Gamepad_AimDeadZone";
        private const string KEY_AIM_ASSIST_ENABLE = "Gamepad_AimAssist";
        private const string KEY_AIM_ASSIST_STRENGTH = "Gamepad_AssistStrength";
        private const string KEY_AIM_ASSIST_RANGE = "Gamepad_AssistRange";
        private const string KEY_AIM_CIRCULAR_LIMIT = "Gamepad_CircularAimLimit";
        private const string KEY_AIM_CIRCULAR_RADIUS = "Gamepad_CircularAimRadius";

        private const string KEY_MOUSE_SPEED = "GamepadMouse_Speed";
        private const string KEY_MOUSE_ACCELERATION = "GamepadMouse_Acceleration";
        private const string KEY_MOUSE_ENABLED = "GamepadMouse_Enabled";
        private const string KEY_MOUSE_CLAMP = "GamepadMouse_ClampToScreen";
        private const string KEY_MOUSE_SCROLL_SPEED = "GamepadMouse_ScrollSpeed";
        private const string KEY_MOUSE_SCROLL_DEADZONE = "GamepadMouse_ScrollDeadZone";
        private const string KEY_MOUSE_SCROLL_ENABLED = "GamepadMouse_ScrollEnabled";

        private const string KEY_UI_NAV_THRESHOLD = "UI_NavigationThreshold";
        private const string KEY_UI_NAV_COOLDOWN = "UI_NavigationCooldown";
        private const string KEY_UI_CURSOR_SPEED = "UI_CursorSpeed";

        /// <summary>
        /// Gets the singleton instance of GamepadSettingsManager
        /// </summary>
        public static GamepadSettingsManager Instance
        {
            get
            {
                // This unlocked check lets every call after the first return without taking the
                // lock.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance between the first check and acquiring the lock. Without it,
                        // two managers with separate storage and settings objects could be built.
                        if (_instance == null)
                        {
                            _instance = new GamepadSettingsManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Starts true, so UpdateSettings persists every change unless a caller turns this off.
        /// </summary>
        private bool _autoSave = true;

        private GamepadSettingsManager()
        {
            // Storage and settings must both exist before the LoadAll call below reads into them.
            // Both fields are readonly and assigned only here.
            _storage = new PlayerPrefsStorage();
            _settings = new GamepadSettings();

            // Load all settings on initialization
            LoadAll();

            Debug.Log("[GamepadSettingsManager] Initialized");
        }

        /// <summary>
        /// Gets the current settings instance
        /// </summary>
        public GamepadSettings Settings => _settings;

        /// <summary>
        /// Gets or sets whether settings should be automatically saved when changed
        /// </summary>
        public bool AutoSave
        {
            get => _autoSave;
            set => _autoSave = value;
        }

        /// <summary>
        /// Loads all settings from storage
        /// </summary>
        public void LoadAll()
        {
            // The three loaders write to separate sections of the settings object, so their order
            // does not matter. A field none of them assigns keeps the value it already had.
            LoadAimSettings();
            LoadMouseEmulatorSettings();
            LoadUINavigationSettings();
            Debug.Log("[GamepadSettingsManager] All settings loaded");
        }

        private void LoadAimSettings()
        {
            // The second argument is the default passed to the storage for a key with no saved
            // entry. With nothing stored, base sensitivity comes back as 300 and ADS sensitivity
            // as 150.
            _settings.Aim.BaseSensitivity = _storage.GetFloat(KEY_AIM_SENSITIVITY, 300f);
            _settings.Aim.ADSSensitivity = _storage.GetFloat(KEY_AIM_ADS_SENSITIVITY, 150f);
            _settings.Aim.DeadZone = _storage.GetFloat(KEY_AIM_DEADZONE, 0.1f);
            _settings.Aim.EnableAimAssist = _storage.GetBool(KEY_AIM_ASSIST_ENABLE, true);
            _settings.Aim.AimAssistStrength = _storage.GetFloat(KEY_AIM_ASSIST_STRENGTH, 0.3f);
            _settings.Aim.AimAssistRange = _storage.GetFloat(KEY_AIM_ASSIST_RANGE, 15f);
            _settings.Aim.EnableCircularAimLimit = _storage.GetBool(KEY_AIM_CIRCULAR_LIMIT, true);
            _settings.Aim.CircularAimRadiusMultiplier = _storage.GetFloat(KEY_AIM_CIRCULAR_RADIUS, 1f);
        }

        private void LoadMouseEmulatorSettings()
        {
            _settings.MouseEmulator.MouseSpeed = _storage.GetFloat(KEY_MOUSE_SPEED, 800f);
            _settings.MouseEmulator.MouseAcceleration = _storage.GetFloat(KEY_MOUSE_ACCELERATION, 0.3f);
            _settings.MouseEmulator.IsEnabled = _storage.GetBool(KEY_MOUSE_ENABLED, true);
            _settings.MouseEmulator.ClampToScreen = _storage.GetBool(KEY_MOUSE_CLAMP, true);
            _settings.MouseEmulator.ScrollSpeed = _storage.GetFloat(KEY_MOUSE_SCROLL_SPEED, 2f);
            _settings.MouseEmulator.ScrollDeadZone = _storage.GetFloat(KEY_MOUSE_SCROLL_DEADZONE, 0.2f);
            _settings.MouseEmulator.EnableScrollEmulation = _storage.GetBool(KEY_MOUSE_SCROLL_ENABLED, true);
        }

        private void LoadUINavigationSettings()
        {
            _settings.UINavigation.NavigationThreshold = _storage.GetFloat(KEY_UI_NAV_THRESHOLD, 0.6f);
            _settings.UINavigation.NavigationCooldown = _storage.GetFloat(KEY_UI_NAV_COOLDOWN, 0.2f);
            _settings.UINavigation.CursorSpeedMultiplier = _storage.GetFloat(KEY_UI_CURSOR_SPEED, 1f);
        }

        /// <summary>
        /// Saves all settings to storage
        /// </summary>
        public void SaveAll()
        {
            // Validation gates the whole write. On failure no key is written, Save is not called
            // and no notification is sent, but the in-memory values stay as they are.
            if (!_settings.Validate())
            {
                Debug.LogWarning("[GamepadSettingsManager] Invalid settings detected, skipping save");
                return;
            }

            SaveAimSettings();
            SaveMouseEmulatorSettings();
            SaveUINavigationSettings();

            // The commit runs only after all three sections are written, and the notification
            // follows it, so listeners run after the new values are stored.
            _storage.Save();
            _settings.NotifyChanged();
            Debug.Log("[GamepadSettingsManager] All settings saved");
        }

        private void SaveAimSettings()
        {
            // Each Set call here matches a Get in LoadAimSettings with the same key. A field added
            // to one method needs the matching line in the other, or it will not survive a reload.
            _storage.SetFloat(KEY_AIM_SENSITIVITY, _settings.Aim.BaseSensitivity);
            _storage.SetFloat(KEY_AIM_ADS_SENSITIVITY, _settings.Aim.ADSSensitivity);
            _storage.SetFloat(KEY_AIM_DEADZONE, _settings.Aim.DeadZone);
            _storage.SetBool(KEY_AIM_ASSIST_ENABLE, _settings.Aim.EnableAimAssist);
            _storage.SetFloat(KEY_AIM_ASSIST_STRENGTH, _settings.Aim.AimAssistStrength);
            _storage.SetFloat(KEY_AIM_ASSIST_RANGE, _settings.Aim.AimAssistRange);
            _storage.SetBool(KEY_AIM_CIRCULAR_LIMIT, _settings.Aim.EnableCircularAimLimit);
            _storage.SetFloat(KEY_AIM_CIRCULAR_RADIUS, _settings.Aim.CircularAimRadiusMultiplier);
        }

        private void SaveMouseEmulatorSettings()
        {
            _storage.SetFloat(KEY_MOUSE_SPEED, _settings.MouseEmulator.MouseSpeed);
            _storage.SetFloat(KEY_MOUSE_ACCELERATION, _settings.MouseEmulator.MouseAcceleration);
            _storage.SetBool(KEY_MOUSE_ENABLED, _settings.MouseEmulator.IsEnabled);
            _storage.SetBool(KEY_MOUSE_CLAMP, _settings.MouseEmulator.ClampToScreen);
            _storage.SetFloat(KEY_MOUSE_SCROLL_SPEED, _settings.MouseEmulator.ScrollSpeed);
            _storage.SetFloat(KEY_MOUSE_SCROLL_DEADZONE, _settings.MouseEmulator.ScrollDeadZone);
            _storage.SetBool(KEY_MOUSE_SCROLL_ENABLED, _settings.MouseEmulator.EnableScrollEmulation);
        }

        private void SaveUINavigationSettings()
        {
            _storage.SetFloat(KEY_UI_NAV_THRESHOLD, _settings.UINavigation.NavigationThreshold);
            _storage.SetFloat(KEY_UI_NAV_COOLDOWN, _settings.UINavigation.NavigationCooldown);
            _storage.SetFloat(KEY_UI_CURSOR_SPEED, _settings.UINavigation.CursorSpeedMultiplier);
        }

        /// <summary>
        /// Updates a setting and optionally auto-saves
        /// </summary>
        /// <param name="updateAction">Action to perform on settings</param>
        public void UpdateSettings(Action<GamepadSettings> updateAction)
        {
            // The action edits the live settings object directly, and a null action throws here.
            // With AutoSave off, the change stays in memory until a later SaveAll. With it on, a
            // change that fails validation is still kept in memory while nothing is written.
            updateAction(_settings);

            if (_autoSave)
            {
                SaveAll();
            }
        }

        /// <summary>
        /// Resets all settings to default values and saves
        /// </summary>
        public void ResetToDefaults()
        {
            // This saves regardless of AutoSave, so the reset values are validated, written and
            // announced in one call.
            _settings.ResetToDefaults();
            SaveAll();
            Debug.Log("[GamepadSettingsManager] Settings reset to defaults");
        }

        /// <summary>
        /// Deletes all saved settings from storage
        /// </summary>
        public void DeleteAll()
        {
            // Storage is cleared before the in-memory reset. Unlike ResetToDefaults, nothing is
            // written back and NotifyChanged is not called, so listeners are not told. The next
            // LoadAll then returns the loaders' default arguments.
            _storage.DeleteAll();
            _settings.ResetToDefaults();
            Debug.LogWarning("[GamepadSettingsManager] All settings deleted");
        }

        /// <summary>
        /// Gets the storage backend for external access
        /// </summary>
        public ISettingsStorage GetStorage()
        {
            // This returns the same backend the manager uses. Values written through it skip
            // Validate and are not copied into Settings until LoadAll runs.
            return _storage;
        }
    }
}
