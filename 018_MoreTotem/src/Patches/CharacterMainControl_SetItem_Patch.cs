/*
 * Runs a prefix before CharacterMainControl.SetItem(Item) that passes the controller and the
 * incoming item to ModBehaviour.EnsureForContext, then calls ModBehaviour.TraceOnceFrom with a
 * label naming this hook.
 */
using HarmonyLib;
using System;
using System.Reflection;
using ItemStatsSystem;
using System.Linq;

namespace MoreTotem.Patches
{
    [HarmonyPatch]
    internal static class CharacterMainControl_SetItem_Patch
    {
        private static MethodBase TargetMethod()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = asm.GetType("CharacterMainControl", false);
                if (t == null) continue;
                // The match is by signature as well as name, so only an overload taking exactly
                // one Item parameter is patched.
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).FirstOrDefault(x => x.Name == "SetItem" && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType == typeof(Item));
                if (m != null) return m;
            }
            return null;
        }

        /// <summary>
        /// __0 is Harmony's name for the first argument, the item being set.
        /// </summary>
        private static void Prefix(object __instance, Item __0)
        {
            ModBehaviour.EnsureForContext(__instance, __0);
            ModBehaviour.TraceOnceFrom("CharacterMainControl.SetItem");
        }
    }
}
