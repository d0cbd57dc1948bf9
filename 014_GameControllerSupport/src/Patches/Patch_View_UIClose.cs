using System;
using Duckov;
using Duckov.UI;
using GameControllerSupport.Core;
using GameControllerSupport.UI;
using HarmonyLib;
using UnityEngine;

namespace GameControllerSupport.Patches
{
    /// <summary>
    /// Patch for View class to manage gamepad mouse emulator enable/disable
    /// </summary>
    [HarmonyPatch(typeof(Duckov.UI.View))]
    public static class Patch_View_Lifecycle
    {
        /// <summary>
        /// One close helper for the whole session, created lazily on the first View open and kept
        /// across scenes.
        /// </summary>
        private static GamepadUICloseHelper closeHelper;
        
        [HarmonyPatch("OnOpen")]
        [HarmonyPostfix]
        private static void OnOpen_Postfix(Duckov.UI.View __instance)
        {
            try
            {
                // Every View open turns the emulator on, but this patch never turns it off;
                // disabling happens elsewhere.
                Debug.Log($"[Patch_View_Lifecycle] View opened: {__instance.GetType().Name}");
                
                // Enable gamepad mouse emulator when any View opens
                GamepadMouseEmulator.IsEnabled = true;
                
                // Ensure close helper exists for UI close handling
                EnsureCloseHelperExists();
                
                Debug.Log($"[Patch_View_Lifecycle] Gamepad mouse emulator enabled for {__instance.GetType().Name}");
            }
            catch (Exception ex)
            {
                Debug.LogError($"[Patch_View_Lifecycle] Error in OnOpen_Postfix: {ex}");
            }
        }
        
        [HarmonyPatch("OnClose")]
        [HarmonyPostfix]
        private static void OnClose_Postfix(Duckov.UI.View __instance)
        {
            try
            {
                // By the time OnClose runs, ActiveView may still be the closing view, so that case
                // counts as no other views being open.
                Debug.Log($"[Patch_View_Lifecycle] View closed: {__instance.GetType().Name}");
                
                // Check if there are other active views
                bool hasOtherViews = View.ActiveView != null && View.ActiveView != __instance;
                
                if (!hasOtherViews)
                {
                    // Focus is cleared only when the last view closes, so a view underneath keeps
                    // its focus.
                    FocusManager.ClearFocus();
                    Debug.Log("[Patch_View_Lifecycle] All views closed - UI input cleared");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[Patch_View_Lifecycle] Error in OnClose_Postfix: {ex}");
            }
        }
        
        private static void EnsureCloseHelperExists()
        {
            if (closeHelper == null)
            {
                var helperObj = new GameObject("GamepadUICloseHelper");
                closeHelper = helperObj.AddComponent<GamepadUICloseHelper>();
                UnityEngine.Object.DontDestroyOnLoad(helperObj);
                Debug.Log("[Patch_View_Lifecycle] Created GamepadUICloseHelper");
            }
        }
    }
    
    /// <summary>
    /// Helper component to handle UI closing with gamepad B button
    /// </summary>
    public class GamepadUICloseHelper : MonoBehaviour
    {
        /// <summary>
        /// The timer starts only after a successful close, so one B press cannot close several
        /// stacked views within 0.2 s.
        /// </summary>
        private const float CLOSE_COOLDOWN = 0.2f;  // 200ms cooldown to avoid rapid closing
        private float lastCloseTime = 0f;
        
        /// <summary>
        /// The cooldown is checked first because it is the cheapest test and runs every frame.
        /// </summary>
        void Update()
        {
            // Skip if cooldown active
            if (Time.unscaledTime - lastCloseTime < CLOSE_COOLDOWN)
                return;
            
            // Only handle in UI mode
            if (GamepadInputManager.CurrentMode != InputMode.UI)
                return;
            
            // Check if gamepad is connected
            if (!GamepadInputManager.IsGamepadConnected)
                return;
            
            // Handle B button press (East button)
            if (GamepadInputManager.ButtonEastPressed)
            {
                try
                {
                    // Close the TOP-MOST View (ActiveView)
                    if (View.ActiveView != null)
                    {
                        var viewToClose = View.ActiveView;
                        Debug.Log($"[GamepadUICloseHelper] B button pressed, closing view: {viewToClose.GetType().Name}");
                        // Only the topmost View closes per press, and the PauseMenu branch below
                        // is reached only when no View is active.
                        viewToClose.Close();
                        lastCloseTime = Time.unscaledTime;
                    }
                    // Or close PauseMenu if it's shown
                    else if (PauseMenu.Instance != null && PauseMenu.Instance.Shown)
                    {
                        Debug.Log("[GamepadUICloseHelper] B button pressed, closing PauseMenu");
                        // The cooldown is stamped only when something actually closed; with
                        // nothing to close, the next press is handled at once.
                        PauseMenu.Hide();
                        lastCloseTime = Time.unscaledTime;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[GamepadUICloseHelper] Failed to close UI: {ex}");
                }
            }
        }
    }
}
