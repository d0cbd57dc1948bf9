/*
 * Patches the OnAfterDeserialize, OnEnable, Awake and Start methods of Item and every loaded
 * subclass, so ModBehaviour.EnsureForContext sees each item after deserialization and as it comes
 * alive. Each patch class builds its target list in Prepare by scanning all assemblies, then hands
 * that list to Harmony through TargetMethods. Prepare must run first, since TargetMethods returns
 * the field it fills. Returning false from Prepare when nothing matched makes Harmony skip the
 * class. The postfixes swallow every exception, so a failure inside the hook does not propagate
 * into the patched method.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using ItemStatsSystem;

namespace MoreTotem.Patches
{
    [HarmonyPatch]
    internal static class Item_OnAfterDeserialize_Patch
    {
        /// <summary>
        /// Filled by Prepare and read by TargetMethods; each Prepare call replaces it with a fresh
        /// list.
        /// </summary>
        private static System.Collections.Generic.List<System.Reflection.MethodBase> _targets;
        private static bool Prepare()
        {
            _targets = new System.Collections.Generic.List<System.Reflection.MethodBase>();
            try
            {
                var itemType = typeof(ItemStatsSystem.Item);
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (var asm in assemblies)
                {
                    System.Type[] types;
                    // GetTypes throws for assemblies whose types fail to load; such an assembly is
                    // skipped whole instead of ending the scan.
                    try { types = asm.GetTypes(); } catch { continue; }
                    foreach (var t in types)
                    {
                        try
                        {
                            if (t == null) continue;
                            // IsAssignableFrom admits Item itself as well as its subclasses.
                            if (!itemType.IsAssignableFrom(t)) continue;
                            // Private methods declared only on a base type are not returned for a
                            // subclass, because inherited private members are not visible to
                            // GetMethod.
                            var mi = t.GetMethod("OnAfterDeserialize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                            if (mi != null) _targets.Add(mi);
                        }
                        catch { }
                    }
                }
            }
            catch { }

            return _targets.Count > 0;
        }

        private static IEnumerable<System.Reflection.MethodBase> TargetMethods() => _targets;

        private static void Postfix(object __instance)
        {
            try
            {
                // The type check means the hook never reaches EnsureForContext with an instance
                // that is not an Item.
                if (__instance is ItemStatsSystem.Item item)
                {
                    ModBehaviour.EnsureForContext(__instance, item);
                }
            }
            catch { }
        }
    }

    [HarmonyPatch]
    internal static class Item_OnEnable_Awake_Start_Patch
    {
        private static System.Collections.Generic.List<System.Reflection.MethodBase> _targets;

        private static bool Prepare()
        {
            _targets = new System.Collections.Generic.List<System.Reflection.MethodBase>();
            try
            {
                var itemType = typeof(ItemStatsSystem.Item);
                // Each name is looked up separately, so one type can contribute up to three
                // targets.
                var names = new[] { "OnEnable", "Awake", "Start" };
                var assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
                foreach (var asm in assemblies)
                {
                    System.Type[] types;
                    try { types = asm.GetTypes(); } catch { continue; }
                    foreach (var t in types)
                    {
                        try
                        {
                            if (t == null) continue;
                            if (!itemType.IsAssignableFrom(t)) continue;
                            foreach (var n in names)
                            {
                                var mi = t.GetMethod(n, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                                if (mi != null) _targets.Add(mi);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }

            return _targets.Count > 0;
        }

        private static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods() => _targets;

        /// <summary>
        /// Runs after each of OnEnable, Awake and Start, so the same item can reach
        /// EnsureForContext several times.
        /// </summary>
        private static void Postfix(object __instance)
        {
            try
            {
                if (__instance is ItemStatsSystem.Item item)
                {
                    ModBehaviour.EnsureForContext(__instance, item);
                }
            }
            catch { }
        }
    }
}
