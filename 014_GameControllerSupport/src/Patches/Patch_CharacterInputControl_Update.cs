/*
 * A Harmony postfix on the character input Update that, every frame, refreshes the input mode and
 * then runs the gameplay bridge, UI input and mouse emulator in that order.
 */
using HarmonyLib;
using GameControllerSupport.Core;
using GameControllerSupport.Gameplay;
using GameControllerSupport.UI;

namespace GameControllerSupport.Patches
{
    [HarmonyPatch(typeof(CharacterInputControl), "Update")]
    public static class Patch_CharacterInputControl_Update
    {
        static void Postfix()
        {
            GamepadInputManager.UpdateInputMode();

            GamepadGameplayBridge.ProcessInput();
            UIGamepadInputManager.ProcessUIInput();

            // Update mouse emulator last to ensure UI input is already processed
            GamepadMouseEmulator.Update();
        }
    }
}
