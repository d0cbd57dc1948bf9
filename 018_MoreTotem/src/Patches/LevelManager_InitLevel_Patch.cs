/*
 * Adds a prefix to the InitLevel instance method of the first loaded LevelManager type, so
 * ModBehaviour.EnsureTotemSlotsEarly runs before each call.
 */
using HarmonyLib;
using System;
using System.Reflection;

namespace MoreTotem.Patches
{
    [HarmonyPatch]
    internal static class LevelManager_InitLevel_Patch
    {
        private static MethodBase TargetMethod()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = asm.GetType("LevelManager");
                if (t == null) continue;
                // Only instance methods are searched, so a static InitLevel would not match.
                var m = t.GetMethod("InitLevel", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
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
