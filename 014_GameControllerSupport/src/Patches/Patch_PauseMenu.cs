using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Duckov;
using Duckov.UI;
using Duckov.UI.Animations;
using Duckov.Utilities;
using GameControllerSupport.Core;
using GameControllerSupport.UI;
using HarmonyLib;
using UnityEngine;

namespace GameControllerSupport.Patches
{
    /// <summary>
    /// Patch for PauseMenu to enable gamepad support
    /// </summary>
    [HarmonyPatch(typeof(UIPanel))]
    public static class Patch_PauseMenu_Lifecycle
    {
        /// <summary>
        /// Shared across every PauseMenu open and close so that only one helper GameObject is ever
        /// created; later opens only reactivate it.
        /// </summary>
        private static PauseMenuGamepadHelper helper;
        
        /// <summary>
        /// Called when UIPanel is opened - check if it's PauseMenu
        /// </summary>
        [HarmonyPatch("Open")]
        [HarmonyPostfix]
        private static void Open_Postfix(UIPanel __instance)
        {
            // A postfix that throws would surface inside the game's own Open call, so every
            // failure is logged here and swallowed.
            try
            {
                // Check if this is PauseMenu instance
                if (!(__instance is PauseMenu))
                    return;
                
                // Harmony patches UIPanel.Open itself, so this runs for every panel and only
                // PauseMenu instances may continue past the type check above.
                Debug.Log("[Patch_PauseMenu_Lifecycle] PauseMenu opened");
                
                // Enable UI mode
                GamepadInputManager.CurrentMode = InputMode.UI;
                
                // Enable gamepad mouse emulator
                GamepadMouseEmulator.IsEnabled = true;
                
                // Create or reactivate helper
                if (helper == null)
                {
                    // Created on the first open and kept alive through DontDestroyOnLoad, so a
                    // scene change while paused does not destroy the helper.
                    var helperObj = new GameObject("PauseMenuGamepadHelper");
                    helper = helperObj.AddComponent<PauseMenuGamepadHelper>();
                    UnityEngine.Object.DontDestroyOnLoad(helperObj);
                    Debug.Log("[Patch_PauseMenu_Lifecycle] Created PauseMenuGamepadHelper");
                }
                else
                {
                    // Close only deactivates the helper, so reopening has to switch it back on for
                    // Update to run again.
                    helper.gameObject.SetActive(true);
                    Debug.Log("[Patch_PauseMenu_Lifecycle] Reactivated PauseMenuGamepadHelper");
                }
                
                Debug.Log("[Patch_PauseMenu_Lifecycle] Gamepad mouse emulator enabled for PauseMenu");
            }
            catch (Exception ex)
            {
                Debug.LogError($"[Patch_PauseMenu_Lifecycle] Error in Open_Postfix: {ex}");
            }
        }
        
        /// <summary>
        /// Called when UIPanel is closed - check if it's PauseMenu
        /// </summary>
        [HarmonyPatch("Close")]
        [HarmonyPostfix]
        private static void Close_Postfix(UIPanel __instance)
        {
            try
            {
                // Check if this is PauseMenu instance
                if (!(__instance is PauseMenu))
                    return;
                
                // Runs for every UIPanel close; the type check above limits the work to PauseMenu.
                Debug.Log("[Patch_PauseMenu_Lifecycle] PauseMenu closed");
                
                // Deactivate helper (but keep GameObject alive)
                if (helper != null)
                {
                    // Deactivating the helper stops its Update, so the mouse emulator is no longer
                    // driven by this helper after the pause menu closes.
                    helper.gameObject.SetActive(false);
                    Debug.Log("[Patch_PauseMenu_Lifecycle] Deactivated PauseMenuGamepadHelper");
                }
                
                // Check if there are other open UI elements
                bool hasOtherUI = View.ActiveView != null;
                
                // Only restore to gameplay if no other UI is open
                if (!hasOtherUI)
                {
                    // The mode returns to Gameplay only when no View is active; otherwise a View
                    // still on screen would lose UI input behind the closed menu.
                    GamepadInputManager.CurrentMode = InputMode.Gameplay;
                    Debug.Log("[Patch_PauseMenu_Lifecycle] Restored to Gameplay mode");
                }
                else
                {
                    Debug.Log($"[Patch_PauseMenu_Lifecycle] Keeping UI mode, active view: {View.ActiveView.GetType().Name}");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[Patch_PauseMenu_Lifecycle] Error in Close_Postfix: {ex}");
            }
        }
    }
    
    /// <summary>
    /// Helper component for PauseMenu to handle gamepad input and mouse emulation
    /// This exists because PauseMenu itself doesn't have an Update() method
    /// </summary>
    public class PauseMenuGamepadHelper : MonoBehaviour
    {
        /// <summary>
        /// Counts frames only for the periodic log below and never resets; at 60 frames per second
        /// this logs about once a second.
        /// </summary>
        private int frameCount = 0;
        
        /// <summary>
        /// PauseMenu has no Update of its own, so this component drives the mouse emulator once per
        /// frame while the helper is active.
        /// </summary>
        void Update()
        {
            try
            {
                // Update mouse emulator
                GamepadMouseEmulator.Update();
                
                // Debug log
                frameCount++;
                if (frameCount % 60 == 0)
                {
                    Debug.Log($"[PauseMenuGamepadHelper] Update running (frame {frameCount}), Mode={GamepadInputManager.CurrentMode}, Enabled={GamepadMouseEmulator.IsEnabled}");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[PauseMenuGamepadHelper] Update failed: {ex}");
            }
        }
    }

    /// <summary>
    /// Patch to skip "click to continue" prompt
    /// </summary>
    [HarmonyPatch]
    public static class Patch_SceneLoader_SkipClickToContinue
    {
        /// <summary>
        /// Harmony calls this to choose the patch targets: every public instance LoadScene overload
        /// that has a parameter named clickToConinue. That name must match the game's spelling
        /// exactly, or no overload is patched.
        /// </summary>
        private static IEnumerable<System.Reflection.MethodBase> TargetMethods()
        {
            // Patch all LoadScene overloads that have clickToConinue parameter
            return typeof(SceneLoader).GetMethods(
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                .Where(m => m.Name == "LoadScene" && 
                           m.GetParameters().Any(p => p.Name == "clickToConinue"));
        }
        
        /// <summary>
        /// Runs before the original, so rewriting the ref argument changes the value that LoadScene
        /// receives.
        /// </summary>
        [HarmonyPrefix]
        private static void Prefix(ref bool clickToConinue)
        {
            if (clickToConinue)
            {
                // Logged at error level even though this is not a failure.
                Debug.LogError("[Patch_SceneLoader] Forcing clickToConinue to false - skipping click to continue");
                clickToConinue = false;
            }
        }
    }
    
    /// <summary>
    /// Patch for Title (Main Menu) to enable gamepad support
    /// </summary>
    [HarmonyPatch(typeof(Title))]
    public static class Patch_Title_GamepadInput
    {
        /// <summary>
        /// Set on every Title.Start and read nowhere in this class.
        /// </summary>
        private static Title currentTitle;
        
        /// <summary>
        /// Called when Title starts
        /// </summary>
        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        private static void Start_Postfix(Title __instance)
        {
            currentTitle = __instance;
            Debug.Log("[Patch_Title] Title screen loaded, gamepad input enabled");
        }
        
        /// <summary>
        /// Called when Title menu is shown (after Continue)
        /// Add helper component here to avoid GameObject being destroyed during scene loading
        /// </summary>
        [HarmonyPatch("StartTask")]
        [HarmonyPostfix]
        private static void StartTask_Postfix(Title __instance)
        {
            // Add helper component to Title GameObject
            if (__instance != null)
            {
                // Added after StartTask rather than in Start, as the summary notes, so that the
                // GameObject is not destroyed during scene loading. A helper is added on each
                // call, so calling StartTask again on the same Title would stack helpers.
                __instance.gameObject.AddComponent<TitleGamepadHelper>();
            }
        }
    }
    
    /// <summary>
    /// Helper component for Title to handle gamepad input and mouse emulation
    /// </summary>
    public class TitleGamepadHelper : MonoBehaviour
    {
        /// <summary>
        /// This is per instance, so a new helper calls Initialize again; the guard only stops
        /// repeat calls within one helper.
        /// </summary>
        private bool hasSetupMouseEmulator = false;
        private Title title;
        private System.Reflection.FieldInfo fadeGroupField;
        private System.Reflection.MethodInfo continueTaskMethod;
        
        /// <summary>
        /// The helper removes itself when it finds no Title, or when the reflected members are
        /// missing, so Update can assume title, fadeGroupField and continueTaskMethod are all
        /// non-null.
        /// </summary>
        void Start()
        {
            title = GetComponent<Title>();
            if (title == null)
            {
                Debug.LogError("[TitleGamepadHelper] Title component not found!");
                UnityEngine.Object.Destroy(this);
                return;
            }
            
            // Use Harmony's AccessTools to get private fields and methods
            fadeGroupField = HarmonyLib.AccessTools.Field(typeof(Title), "fadeGroup");
            // Both names are private members of Title. If either is renamed, this lookup returns
            // null and the check below disables the helper.
            continueTaskMethod = HarmonyLib.AccessTools.Method(typeof(Title), "ContinueTask");
            
            if (fadeGroupField == null || continueTaskMethod == null)
            {
                Debug.LogError("[TitleGamepadHelper] Failed to get Title fields/methods via reflection!");
                UnityEngine.Object.Destroy(this);
                return;
            }
            
            // Enable mouse emulator for Title screen
            EnableMouseEmulatorForTitle();
            
            Debug.Log($"[TitleGamepadHelper] Initialized successfully with mouse emulator");
        }
        
        private void EnableMouseEmulatorForTitle()
        {
            // Set UI mode for menu navigation
            GamepadInputManager.CurrentMode = InputMode.UI;
            
            // Initialize mouse emulator if not done yet
            if (!hasSetupMouseEmulator)
            {
                GamepadMouseEmulator.Initialize();
                hasSetupMouseEmulator = true;
            }
            
            // Enable mouse emulator for Title screen
            GamepadMouseEmulator.IsEnabled = true;
            
            Debug.Log("[TitleGamepadHelper] Mouse emulator enabled for Title screen");
        }
        
        /// <summary>
        /// The emulator runs before the gamepad-connected check, so the cursor keeps updating
        /// without a pad, but the continue shortcut needs one.
        /// </summary>
        void Update()
        {
            // Update mouse emulator
            if (GamepadInputManager.CurrentMode == InputMode.UI)
            {
                GamepadMouseEmulator.Update();
            }
            
            if (!GamepadInputManager.IsGamepadConnected)
                return;
            
            // Check if Title is showing (fadeGroup is shown)
            var fadeGroup = fadeGroupField.GetValue(title) as FadeGroup;
            // Only a shown fadeGroup counts as the title prompt being on screen; otherwise a
            // button press would invoke ContinueTask at the wrong time.
            if (fadeGroup == null || !fadeGroup.IsShown)
                return;
            
            // Handle any gamepad button press - trigger ContinueTask
            if (IsAnyGamepadButtonPressed())
            {
                Debug.Log("[TitleGamepadHelper] Gamepad button pressed, triggering continue");
                // ContinueTask is invoked through reflection with no arguments. If it returns a
                // task, that task is not awaited here.
                continueTaskMethod.Invoke(title, null);
            }
        }
        
        /// <summary>
        /// Leaves Gameplay mode only when no View is open, matching the rule the PauseMenu close
        /// patch follows.
        /// </summary>
        void OnDestroy()
        {
            // Restore to gameplay mode when Title is destroyed
            if (GamepadInputManager.CurrentMode == InputMode.UI)
            {
                // Only restore to gameplay if no other UI is open
                if (View.ActiveView == null)
                {
                    GamepadInputManager.CurrentMode = InputMode.Gameplay;
                    Debug.Log("[TitleGamepadHelper] Restored to Gameplay mode");
                }
            }
        }
        
        /// <summary>
        /// Uses the Pressed forms for face buttons, bumpers, triggers and sticks, so holding one of
        /// them does not repeat the invoke every frame. MenuButton and ViewButton are the
        /// unsuffixed forms.
        /// </summary>
        private bool IsAnyGamepadButtonPressed()
        {
            return GamepadInputManager.ButtonSouthPressed || 
                   GamepadInputManager.ButtonEastPressed || 
                   GamepadInputManager.ButtonWestPressed || 
                   GamepadInputManager.ButtonNorthPressed ||
                   GamepadInputManager.LeftBumperPressed ||
                   GamepadInputManager.RightBumperPressed ||
                   GamepadInputManager.LeftTriggerPressed ||
                   GamepadInputManager.RightTriggerPressed ||
                   GamepadInputManager.LeftStickButtonPressed ||
                   GamepadInputManager.RightStickButtonPressed ||
                   GamepadInputManager.MenuButton ||
                   GamepadInputManager.ViewButton;
        }
    }
}
