/*
 * Gives the main menu gamepad-driven cursor control. A postfix on MainMenu.Awake attaches
 * MainMenuGamepadHelper, which on Start switches input to UI mode and enables the mouse emulator.
 * The helper ticks the emulator each frame while a gamepad is connected and UI mode holds. When it
 * is destroyed, it returns to Gameplay mode if no view is active.
 */
using HarmonyLib;
using UnityEngine;
using Duckov.UI;

namespace GameControllerSupport.Patches
{
    [HarmonyPatch(typeof(MainMenu))]
    public static class Patch_MainMenu_GamepadInput
    {
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        private static void Awake_Postfix(MainMenu __instance)
        {
            __instance.gameObject.AddComponent<MainMenuGamepadHelper>();
            Debug.Log("[Patch_MainMenu] MainMenu loaded, adding gamepad mouse emulator");
        }
    }

    public class MainMenuGamepadHelper : MonoBehaviour
    {
        /// <summary>
        /// The flag belongs to each helper instance, so every new main menu calls Initialize on the
        /// emulator again.
        /// </summary>
        private bool hasSetupMouseEmulator = false;

        void Start()
        {
            EnableMouseEmulatorForMainMenu();
            Debug.Log("[MainMenuGamepadHelper] Initialized successfully with mouse emulator");
        }

        void EnableMouseEmulatorForMainMenu()
        {
            Core.GamepadInputManager.CurrentMode = Core.InputMode.UI;
            if (!hasSetupMouseEmulator)
            {
                UI.GamepadMouseEmulator.Initialize();
                hasSetupMouseEmulator = true;
            }
            UI.GamepadMouseEmulator.IsEnabled = true;
            Debug.Log("[MainMenuGamepadHelper] Mouse emulator enabled for MainMenu");
        }

        void Update()
        {
            if (Core.GamepadInputManager.IsGamepadConnected &&
                Core.GamepadInputManager.CurrentMode == Core.InputMode.UI)
            {
                UI.GamepadMouseEmulator.Update();
            }
        }

        void OnDestroy()
        {
            if (Core.GamepadInputManager.CurrentMode == Core.InputMode.UI)
            {
                // If a view is still open, the mode stays UI, so gameplay input does not resume
                // underneath a menu.
                if (Duckov.UI.View.ActiveView == null)
                {
                    Core.GamepadInputManager.CurrentMode = Core.InputMode.Gameplay;
                    Debug.Log("[MainMenuGamepadHelper] Restored to Gameplay mode");
                }
            }
        }
    }
}
