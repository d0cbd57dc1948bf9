/*
 * Converts controller state into calls on the game's InputManager and the main character, and also
 * plays controller rumble. Initialize subscribes to input-mode changes, so held movement, run, aim
 * and trigger are zeroed when the mode switches to UI. Each ProcessInput call first handles the
 * menu and view buttons in any mode. The gameplay handlers then run in a fixed order, and only in
 * Gameplay mode with a gamepad connected and both an InputManager and a main character present.
 * Static flags carry the previous call's run, aim, trigger and skill-charging state so that
 * changes between calls can be detected.
 */
using GameControllerSupport.Core;
using ItemStatsSystem;
using UnityEngine;

namespace GameControllerSupport.Gameplay
{
    /// <summary>
    /// Translates gamepad state into the game's InputManager calls once per ProcessInput call in
    /// Gameplay mode; Start and Select are handled in UI mode too.
    /// </summary>
    public static class GamepadGameplayBridge
    {
        /// <summary>
        /// Guards Initialize so that a repeated call does not add a second OnInputModeChanged
        /// handler.
        /// </summary>
        private static bool isInitialized = false;
        
        // State tracking
        private static bool wasRunning = false;
        private static bool wasADS = false;
        private static bool wasTrigger = false;
        /// <summary>
        /// These charging flags are set when a skill aim starts and cleared only on release or
        /// cancel. ClearGameplayInput does not reset them.
        /// </summary>
        private static bool isChargingCharacterSkill = false;
        private static bool isChargingItemSkill = false;
        
        public static void Initialize()
        {
            if (isInitialized) return;
            
            GamepadInputManager.OnInputModeChanged += OnInputModeChanged;
            
            isInitialized = true;
            Debug.Log("[GamepadGameplayBridge] Initialized");
        }
        
        private static void OnInputModeChanged(InputMode mode)
        {
            if (mode == InputMode.UI)
            {
                // Only a switch into UI clears input. A switch back to Gameplay leaves state as it
                // is until the next ProcessInput call.
                ClearGameplayInput();
            }
        }
        
        private static void ClearGameplayInput()
        {
            var inputManager = LevelManager.Instance?.InputManager;
            if (inputManager == null) return;
            
            inputManager.SetMoveInput(Vector2.zero);
            inputManager.SetTrigger(false, false, false);
            inputManager.SetRunInput(false);
            inputManager.SetAdsInput(false);
            // Resetting the edge flags makes a trigger still held on return count as a fresh
            // press. With wasTrigger false and a trigger value of 0.5, the next call sends
            // initialTriggerDown true.
            wasRunning = wasADS = wasTrigger = false;
        }
        
        public static void ProcessInput()
        {
            // ProcessUI runs before the mode check so the menu and view buttons still work while a
            // UI is open.
            ProcessUI();
            if (GamepadInputManager.CurrentMode != InputMode.Gameplay)
                return;
            
            if (!GamepadInputManager.IsGamepadConnected)
                return;
            
            var inputManager = LevelManager.Instance?.InputManager;
            var character = CharacterMainControl.Main;
            
            if (inputManager == null || character == null)
                return;
            
            ProcessMovement(inputManager);
            ProcessAim(inputManager, character);
            ProcessShooting(inputManager);
            ProcessActions(inputManager, character);
            ProcessWeaponSwitch(inputManager);
            ProcessQuickSlots(inputManager);
            ProcessSkills(inputManager);
            
            GamepadInputManager.UpdateVibration();
        }
        
        private static void ProcessMovement(InputManager inputManager)
        {
            var moveInput = GamepadInputManager.LeftStick;
            // The stick is sent on every call, including a zero vector, so letting go of the stick
            // stops movement.
            inputManager.SetMoveInput(moveInput);
            
            bool isRunning = GamepadInputManager.LeftStickButton;
            // Run, and aim in ProcessAim, are sent only when the value differs from the previous
            // call. Calls where the value is unchanged make no InputManager call.
            if (isRunning != wasRunning)
            {
                inputManager.SetRunInput(isRunning);
                wasRunning = isRunning;
            }
        }
        
        private static void ProcessAim(InputManager inputManager, CharacterMainControl character)
        {
            bool isADS = GamepadInputManager.LeftTriggerPressed;
            if (isADS != wasADS)
            {
                inputManager.SetAdsInput(isADS);
                wasADS = isADS;
            }
            
            if (GamepadInputManager.RightStickButtonPressed)
            {
                inputManager.ToggleNightVision();
            }
        }
        
        private static void ProcessShooting(InputManager inputManager)
        {
            // A trigger value at or below 0.1 counts as released. For example, 0.05 gives
            // triggerDown false.
            bool triggerDown = GamepadInputManager.RightTrigger > 0.1f;
            // Trace for trigger values 0.0, 0.5, 0.6, 0.0: the sent tuples are
            // (false,false,false), (true,true,false), (true,false,false), (false,false,true).
            bool initialTriggerDown = !wasTrigger && triggerDown;
            bool triggerUp = wasTrigger && !triggerDown;
            
            inputManager.SetTrigger(triggerDown, initialTriggerDown, triggerUp);
            wasTrigger = triggerDown;
        }
        
        private static void ProcessActions(InputManager inputManager, CharacterMainControl character)
        {
            // With a bumper held, A belongs to the skill handlers, not to dash.
            if (GamepadInputManager.ButtonSouthPressed && !GamepadInputManager.LeftBumper && !GamepadInputManager.RightBumper)
            {
                inputManager.Dash();
            }
            
            if (GamepadInputManager.ButtonEastPressed)
            {
                // B has no gameplay action here and only logs.
                Debug.Log("[GamepadGameplayBridge] B button pressed (PutAway not implemented)");
            }
            
            if (GamepadInputManager.ButtonWestPressed)
            {
                character.TryToReload(null);
            }
            
            if (GamepadInputManager.ButtonNorthPressed)
            {
                inputManager.Interact();
            }
        }
        
        private static void ProcessWeaponSwitch(InputManager inputManager)
        {
            // Nothing here excludes the bumper-modifier combinations. Pressing a bumper cycles the
            // weapon, and a D-pad direction still reaches the item and bullet calls below even
            // when ProcessQuickSlots also reads it.
            if (GamepadInputManager.LeftBumperPressed)
            {
                inputManager.SetSwitchWeaponInput(-1);
            }
            
            if (GamepadInputManager.RightBumperPressed)
            {
                inputManager.SetSwitchWeaponInput(1);
            }
            
            if (GamepadInputManager.DPadUp)
            {
                inputManager.SwitchItemAgent(1);
            }
            
            if (GamepadInputManager.DPadRight)
            {
                inputManager.SwitchItemAgent(2);
            }
            
            if (GamepadInputManager.DPadDown)
            {
                inputManager.SwitchItemAgent(3);
            }
            
            if (GamepadInputManager.DPadLeft)
            {
                 inputManager.SetSwitchBulletTypeInput(1);
            }
        }
        
        private static void ProcessQuickSlots(InputManager inputManager)
        {
            // With the left bumper held, the D-pad maps to slots 3 to 6, and with the right bumper
            // to slots 7 and 8. Holding both bumpers runs both blocks.
            if (GamepadInputManager.LeftBumper)
            {
                if (GamepadInputManager.DPadUp)
                    UseQuickSlot(3);
                    
                if (GamepadInputManager.DPadRight)
                    UseQuickSlot(4);
                    
                if (GamepadInputManager.DPadDown)
                    UseQuickSlot(5);
                    
                if (GamepadInputManager.DPadLeft)
                    UseQuickSlot(6);
            }
            
            if (GamepadInputManager.RightBumper)
            {
                if (GamepadInputManager.DPadUp)
                    UseQuickSlot(7);
                    
                if (GamepadInputManager.DPadRight)
                    UseQuickSlot(8);
            }
        }
        
        private static void UseQuickSlot(int index)
        {
            // Quick slots are only logged and reach no game call.
            Debug.Log($"[GamepadGameplayBridge] Use quick slot {index}");
        }
        
        private static void ProcessSkills(InputManager inputManager)
        {
            // Character skill sequence: bumper plus A held starts the aim once. Releasing A while
            // the bumper is held fires the skill. Releasing the bumper first cancels it. Trace:
            // LB+A starts, LB alone releases, and then neither held makes no call because the flag
            // is already false.
            if (GamepadInputManager.LeftBumper)
            {
                if (GamepadInputManager.ButtonSouth)
                {
                    if (!isChargingCharacterSkill)
                    {
                        inputManager.StartCharacterSkillAim();
                        isChargingCharacterSkill = true;
                    }
                }
                else if (isChargingCharacterSkill)
                {
                    inputManager.ReleaseCharacterSkill();
                    isChargingCharacterSkill = false;
                }
            }
            else
            {
                // Release modifier - cancel active skill
                if (isChargingCharacterSkill)
                {
                    inputManager.CancleSkill();
                    isChargingCharacterSkill = false;
                }
            }
            
            // The item-skill flag is independent of the character-skill flag. Holding both bumpers
            // with A starts both aims on the same call.
            if (GamepadInputManager.RightBumper)
            {
                if (GamepadInputManager.ButtonSouth)
                {
                    if (!isChargingItemSkill)
                    {
                        inputManager.StartItemSkillAim();
                        isChargingItemSkill = true;
                    }
                }
                else if (isChargingItemSkill)
                {
                    inputManager.ReleaseItemSkill();
                    isChargingItemSkill = false;
                }
            }
            else
            {
                // Release modifier - cancel active skill
                if (isChargingItemSkill)
                {
                    inputManager.CancleSkill();
                    isChargingItemSkill = false;
                }
            }
        }
        
        private static void ProcessUI()
        {
            // The menu button closes the active View if there is one. Otherwise it toggles the
            // pause menu, but only when a LevelManager instance exists.
            if (GamepadInputManager.MenuButtonPressed)
            {
                // Close active View if any
                if (Duckov.UI.View.ActiveView != null)
                {
                    Duckov.UI.View.ActiveView.Close();
                    Debug.Log("[GamepadGameplayBridge] Menu button pressed - Close active view");
                }
                // Otherwise open PauseMenu
                else if (LevelManager.Instance != null)
                {
                    PauseMenu.Toggle();
                    Debug.Log("[GamepadGameplayBridge] Menu button pressed - Toggle pause menu");
                }
            }
            
            // With no view open, the view button only logs. When the active view is a MiniMapView,
            // it closes that view.
            if (GamepadInputManager.ViewButtonPressed)
            {
                if (Duckov.UI.View.ActiveView == null)
                {
                    Debug.Log("[GamepadGameplayBridge] View button pressed - Open map");
                }
                else if (Duckov.UI.View.ActiveView is Duckov.MiniMaps.UI.MiniMapView)
                {
                    Duckov.UI.View.ActiveView.Close();
                }
            }
        }
        
        public static void TriggerShootVibration()
        {
            GamepadInputManager.EnableVibration(0.3f, 0.5f, 0.1f);
        }
        
        public static void TriggerHitVibration(float damage)
        {
            // Damage is scaled against 50 and clamped to 0..1. For damage 25, intensity is 0.5,
            // giving values 0.25 and 0.35. For damage 100, intensity clamps to 1, giving 0.5 and
            // 0.7. Negative damage gives 0.
            float intensity = Mathf.Clamp01(damage / 50f);
            GamepadInputManager.EnableVibration(intensity * 0.5f, intensity * 0.7f, 0.15f);
        }
        
        public static void TriggerDeathVibration()
        {
            // These are fixed values, the largest of the three rumble helpers.
            GamepadInputManager.EnableVibration(0.8f, 1f, 0.3f);
        }
    }
}
