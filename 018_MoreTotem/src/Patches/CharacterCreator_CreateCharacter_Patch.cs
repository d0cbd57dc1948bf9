/*
 * Hooks a Harmony prefix onto CreateCharacter of the first loaded CharacterCreator type, so
 * ModBehaviour.EnsureTotemSlotsEarly runs before each call.
 */
using HarmonyLib;
using System;
using System.Reflection;

namespace MoreTotem.Patches
{
    [HarmonyPatch]
    internal static class CharacterCreator_CreateCharacter_Patch
    {
        /// <summary>
        /// Assemblies are scanned in load order, and CreateCharacter is matched whether it is
        /// static or instance; null is returned when no assembly defines both.
        /// </summary>
        private static MethodBase TargetMethod()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = asm.GetType("CharacterCreator");
                if (t == null) continue;
                var m = t.GetMethod("CreateCharacter", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
                if (m != null) return m;
            }
            return null;
        }

        private static void Prefix()
        {
            ModBehaviour.EnsureTotemSlotsEarly();
        }
    }
}
