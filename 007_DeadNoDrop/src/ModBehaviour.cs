/*
 * Keeps the main character's items on death by wrapping LevelManager's death handler with Harmony.
 * The mod behaviour first loads an embedded Harmony assembly. It then patches the
 * Harmony-annotated classes in this assembly and reads an on/off setting from a text file beside
 * the mod. Around each death, the prefix tags slot contents with the game's don't-drop-on-death
 * tag. When the setting is on, the prefix also lifts every inventory item out and tags it, and the
 * postfix puts those items back after the original handler has run.
 */
using Duckov;
using Duckov.Utilities;
using HarmonyLib;
using ItemStatsSystem;
using ItemStatsSystem.Items;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace DeadNoDrop
{
    public class HarmonyLoad
    {
        /// <summary>
        /// Reads the resource named after this namespace plus ".0Harmony.dll" fully into memory and
        /// loads the assembly from that byte array. A missing resource gives a null stream, so the
        /// copy is skipped and an empty array reaches Assembly.Load.
        /// </summary>
        public static Assembly Load0Harmony()
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string name = typeof(HarmonyLoad).Namespace;
            using (Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(name + ".0Harmony.dll"))
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    manifestResourceStream?.CopyTo(memoryStream);
                    return Assembly.Load(memoryStream.ToArray());
                }
            }
        }
    }
}

namespace DeadNoDrop
{
    public class LoadData
    {
        /// <summary>
        /// Only the first non-empty line decides the result. A value of 0 gives false, any value of
        /// 1 or more gives true, and a negative or non-numeric line gives defaultValue. For
        /// example, the lines "", "2", "0" return true.
        /// </summary>
        public static bool LoadDataFromFile(bool defaultValue)
        {
            string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (directoryName != null)
            {
                string path = Path.Combine(directoryName, "Data.txt");

                if (File.Exists(path))
                {
                    using (StreamReader streamReader = new StreamReader(path))
                    {
                        while (!streamReader.EndOfStream)
                        {
                            string line = streamReader.ReadLine();
                            if (!string.IsNullOrEmpty(line))
                            {
                                if (int.TryParse(line, out int data))
                                {
                                    if (data == 0)
                                    {
                                        return false;
                                    }
                                    else
                                    {
                                        if (data >= 1)
                                        {
                                            return true;
                                        }
                                    }
                                }
                                return defaultValue;
                            }
                        }
                    }
                    return defaultValue;
                }
                else
                {
                    // A missing file is created empty, so later runs find a file with no non-empty
                    // line and still fall back to the default.
                    File.Create(path).Close();
                    return defaultValue;
                }
                
            }
            return defaultValue;
        }
    }
}

namespace DeadNoDrop
{
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        private void OnEnable()
        {
            HarmonyLoad.Load0Harmony();
        }
        private void Start()
        {
            Harmony harmony = new Harmony("DeadNoDrop");
            harmony.PatchAll();
            // Defaults to keeping inventory items when Data.txt is missing, empty or not a number.
            // The prefix and postfix read this static flag at each death, so its value at that
            // moment applies.
            isSaveItem = LoadData.LoadDataFromFile(true);
        }
        public static bool isSaveItem;

        [HarmonyPatch(typeof(LevelManager), "OnMainCharacterDie")]
        public class NoDrop
        {
            /// <summary>
            /// The prefix returns void, so the original death handler always runs. Harmony hands
            /// __state from this prefix to the postfix for the same call.
            /// </summary>
            [HarmonyPrefix]
            private static void Prefix(LevelManager __instance, out List<Item> __state)
            {
                __state = new List<Item>();
                if (isSaveItem)
                {
                    // 遍历背包中的物品
                    foreach (var item in __instance.MainCharacter.CharacterItem.Inventory)
                    {
                        // The items are copied into a list first because removing from the
                        // inventory while enumerating it would change the collection being looped
                        // over.
                        __state.Add(item);
                    }

                    // Taking the items out means the original death handler runs while they are
                    // not in the inventory.
                    foreach (var item in __state)
                    {
                        //物品脱离Inventory
                        __instance.MainCharacter.CharacterItem.Inventory.RemoveItem(item);
                    }
                }

                try
                {
                    // 遍历槽位
                    foreach (var slot in __instance.MainCharacter.CharacterItem.Slots)
                    {
                        // Each slot has its own try, so an exception on one slot skips only that
                        // slot. The outer try also catches failures reading MainCharacter or its
                        // Slots.
                        try
                        {
                            //将槽位中的物品添加不会在死亡时掉落的标签
                            if (!slot.Content.Tags.Contains(GameplayDataSettings.Tags.DontDropOnDeadInSlot))
                            {
                                slot.Content.Tags.Add(GameplayDataSettings.Tags.DontDropOnDeadInSlot);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }

                // The removed items get the same slot tag. Nothing here removes it, so it stays on
                // them after the postfix puts them back.
                if (isSaveItem)
                {
                    try
                    {
                        // 遍历背包中的物品
                        foreach (var item in __state)
                        {
                            try
                            {
                                //将背包中的物品添加不会在死亡时掉落的标签
                                if (!item.Tags.Contains(GameplayDataSettings.Tags.DontDropOnDeadInSlot))
                                {
                                    item.Tags.Add(GameplayDataSettings.Tags.DontDropOnDeadInSlot);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            [HarmonyPostfix]
            private static void Postfix(LevelManager __instance, List<Item> __state)
            {
                // Adds back each item the prefix removed. When the prefix skipped removal, __state
                // is empty and nothing is added.
                if (isSaveItem)
                {
                    foreach (var item in __state)
                    {
                        //把物品恢复原样
                        __instance.MainCharacter.CharacterItem.Inventory.AddItem(item);
                    }
                }
            }
        }
    }
}
