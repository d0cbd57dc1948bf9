/*
 * Mixes right-stick aiming into the mouse aim input. The prefix runs before SetAimInputUsingMouse,
 * and only when a gamepad is connected in Gameplay mode it adds a stick-derived delta to the
 * by-ref mouseDelta. The original method then aims with the mouse and stick combined.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using System.Reflection;
using GameControllerSupport.Core;

namespace GameControllerSupport.Patches
{
    [HarmonyPatch(typeof(InputManager), "SetAimInputUsingMouse")]
    public static class Patch_InputManager_SetAimInputUsingMouse
    {
        private static Vector2 virtualMouseDelta = Vector2.zero;

        static void Prefix(InputManager __instance, ref Vector2 mouseDelta)
        {
            if (!GamepadInputManager.IsGamepadConnected)
                return;

            if (GamepadInputManager.CurrentMode != InputMode.Gameplay)
                return;

            Vector2 rightStick = GamepadInputManager.RightStick;

            // This is a small deadzone: a stick at (0.005, 0.005) has a magnitude of about 0.007
            // and adds nothing.
            if (rightStick.magnitude > 0.01f)
            {
                Vector2 mousePos = GetAimMousePosition(__instance);
                virtualMouseDelta = GamepadAimController.GetVirtualMouseDelta(rightStick, mousePos);
                mouseDelta += virtualMouseDelta;
            }
        }

        /// <summary>
        /// Reads the private _aimMousePosCache field by reflection. If that fails it falls back to
        /// the current mouse position, then to the screen centre, for example (960, 540) at
        /// 1920×1080.
        /// </summary>
        private static Vector2 GetAimMousePosition(InputManager instance)
        {
            try
            {
                FieldInfo field = AccessTools.Field(typeof(InputManager), "_aimMousePosCache");
                if (field != null)
                {
                    return (Vector2)field.GetValue(instance);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"[Patch] Failed to read _aimMousePosCache: {ex.Message}");
            }

            if (Mouse.current != null)
            {
                return Mouse.current.position.ReadValue();
            }

            return new Vector2(Screen.width / 2f, Screen.height / 2f);
        }
    }
}
