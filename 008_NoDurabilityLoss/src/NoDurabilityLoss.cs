/*
 * Loads an embedded copy of Harmony from the mod's resources when the mod is enabled, then applies
 * this assembly's Harmony patches on Start. The patch zeroes an item's DurabilityLoss variable
 * around both its getter and its setter.
 */
using Duckov.Modding;
using HarmonyLib;
using ItemStatsSystem;
using System;
using System.IO;
using System.Reflection;

namespace NoDurabilityLoss
{
    public class HarmonyLoad
    {
        public static Assembly Load0Harmony()
        {
            Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            string nameSpace = typeof(HarmonyLoad).Namespace;
            // The resource name is the namespace plus ".0Harmony.dll", so the embedded file must
            // keep that name.
            using (Stream stream = executingAssembly.GetManifestResourceStream(nameSpace + ".0Harmony.dll"))
            {
                using (MemoryStream memory = new System.IO.MemoryStream())
                {
                    stream?.CopyTo(memory);
                    return System.Reflection.Assembly.Load(memory.ToArray());
                }
            }
        }
    }

    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        void OnEnable()
        {
            // OnEnable runs before Start, so Harmony is loaded before Start creates a Harmony
            // instance.
            HarmonyLoad.Load0Harmony();
        }
        void Start()
        {
            var harmony = new Harmony("NoDurabilityLoss");
            harmony.PatchAll();
        }
        [HarmonyPatch(typeof(Item), "set_DurabilityLoss")]
        [HarmonyPatch(typeof(Item), "get_DurabilityLoss")]
        public class NoMoreDurabilityLoss
        {
            [HarmonyPrefix]
            static void Prefix(Item __instance)
            {
                __instance.Variables.SetFloat("DurabilityLoss", 0f, true);
            }

            [HarmonyPostfix]
            static void Postfix(Item __instance)
            {
                // Zeroing again after the accessor overwrites any value the setter just stored.
                __instance.Variables.SetFloat("DurabilityLoss", 0f, true);
            }
        }
    }
}
