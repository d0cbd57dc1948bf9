/*
 * Sets up the controller mod when it loads and tears it down when it unloads. Init brings up the
 * input, aim, gameplay bridge, UI, focus, icon and mouse emulator systems, then applies every
 * Harmony patch in this assembly. Deinit saves the aim, UI and emulator settings, removes the
 * patches and shuts down the input manager. Both entry points catch and log any exception so that
 * none escapes to the caller.
 */
using System;
using System.Linq;
using GameControllerSupport.Core;
using GameControllerSupport.Gameplay;
using GameControllerSupport.UI;
using HarmonyLib;
using UnityEngine;

namespace GameControllerSupport
{
    public class CoreModEntry
    {
        private static Harmony _harmony;
        private const string HarmonyId = "com.jalmebex.GameControllerSupport";

        public static void Init()
        {
            try
            {
                Log("=== Initializing Game Controller Support Mod ===");

                // Systems come up before patches because the patched Update hooks call into them
                // every frame, and if setup throws, no patches are applied.
                InitializeSystems();
                ApplyPatches();

                Log("=== Game Controller Support Mod Initialized Successfully ===");
            }
            catch (Exception ex)
            {
                // A patch failure also reaches this handler, because ApplyPatches logs the error
                // and rethrows it.
                LogError($"Initialization failed: {ex}");
            }
        }

        public static void Deinit()
        {
            try
            {
                Log("Unloading Game Controller Support Mod...");

                // 保存设置
                GamepadAimController.SaveSettings();
                UIGamepadInputManager.SaveSettings();
                GamepadMouseEmulator.SaveSettings();

                // The null-conditional call keeps Deinit harmless when patching never ran, and
                // clearing the field lets a later Init create a fresh Harmony instance.
                _harmony?.UnpatchSelf();
                _harmony = null;
                // Shutdown runs after unpatching, so the per-frame postfix no longer calls into
                // the manager.
                GamepadInputManager.Shutdown();

                Log("Game Controller Support Mod unloaded");
            }
            catch (Exception ex)
            {
                LogError($"Unload failed: {ex}");
            }
        }

        private static void InitializeSystems()
        {
            Log("Initializing core systems...");

            GamepadInputManager.Initialize();
            GamepadAimController.Initialize();
            GamepadAimController.LoadSettings();
            GamepadGameplayBridge.Initialize();
            UIGamepadInputManager.Initialize();
            UIGamepadInputManager.LoadSettings();
            FocusManager.Initialize();
            ButtonIconManager.Initialize();
            GamepadMouseEmulator.Initialize();
            // Only the first DebugCommands instance survives, so a repeated Init creates a second
            // object that its Awake then destroys.
            new GameObject("DebugCommands").AddComponent<GameControllerSupportCore.Tools.DebugCommands>();

            Log("Core systems initialized");
        }

        private static void ApplyPatches()
        {
            try
            {
                _harmony = new Harmony(HarmonyId);

                _harmony.PatchAll(typeof(CoreModEntry).Assembly);

                var patchedMethods = _harmony.GetPatchedMethods();
                Log($"Patched {patchedMethods.Count()} methods:");

                foreach (var method in patchedMethods)
                {
                    Log($"  - {method.DeclaringType?.Name}.{method.Name}");
                }
            }
            catch (Exception ex)
            {
                LogError($"Patch failed: {ex}");
                throw;
            }
        }

        private static void Log(string msg)
        {
            Debug.Log($"[GameControllerSupport] {msg}");
        }

        private static void LogError(string msg)
        {
            Debug.LogError($"[GameControllerSupport] {msg}");
        }
    }
}
