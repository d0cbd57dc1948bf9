/*
 * Each frame, once a level is initialized and the current map is not a raid map, this refills the
 * main character's water and energy to their maximums if either is below maximum. Any exception is
 * caught and logged, so the per-frame loop keeps running.
 */
using System;
using UnityEngine;
using Duckov.Modding; // 游戏模组基类命名空间

namespace ReturnBaseWithFullHunger
{
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        private void Update()
        {
                try
                {
                    // The character is read only after this check passes.
                    if (!LevelManager.LevelInited)
                    {
                        return;
                    }

                    CharacterMainControl main = CharacterMainControl.Main;

                    float currentWater = main.CurrentWater;
                    float currentEnergy = main.CurrentEnergy;

                    if (!LevelManager.Instance.IsRaidMap)
                    {
                        // If either value is low, both are set: water 40 of 100 with full energy
                        // still writes both maximums.
                        if(currentWater < main.MaxWater || currentEnergy < main.MaxEnergy)
                        {
                            Debug.Log("max water and energy");

                            CharacterMainControl.Main.CurrentWater = CharacterMainControl.Main.MaxWater;
                            CharacterMainControl.Main.CurrentEnergy = CharacterMainControl.Main.MaxEnergy;
                        }
                    }
                        
                }
                catch (Exception ex)
                {
                    // The exception message is appended to the same log text.
                    Debug.Log("max water and energy" + ex.Message);
                }
        }
    }
}
