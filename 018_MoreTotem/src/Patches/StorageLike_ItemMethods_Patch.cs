/*
 * Attaches one Harmony prefix to instance methods of container-like game types that receive an
 * Item, so the mod hears about items being added or placed. TargetMethods scans all loaded
 * assemblies and keeps methods on types whose name contains a storage hint, whose own name exactly
 * equals an add or put hint, and that take an Item-compatible parameter; Harmony then patches each
 * result with Prefix. Prefix finds the first Item argument and passes it, with the container
 * instance, to ModBehaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using ItemStatsSystem;
using UnityEngine;

namespace MoreTotem.Patches
{
    // Generalized for any "storage-like" container (Stash, Warehouse, Inventory, etc.)
    [HarmonyPatch]
    internal static class StorageLike_ItemMethods_Patch
    {
        // Dynamically target candidate types and methods by name
        private static IEnumerable<MethodBase> TargetMethods()
        {
            var result = new List<MethodBase>();
            try
            {
                var itemType = typeof(Item);
                var asms = AppDomain.CurrentDomain.GetAssemblies();
                foreach (var asm in asms)
                {
                    Type[] types;
                    // Assemblies whose types cannot be loaded are skipped rather than ending the
                    // scan.
                    try { types = asm.GetTypes(); } catch { continue; }

                    foreach (var t in types)
                    {
                        // The full name is matched, so the namespace counts too: every type under
                        // a namespace such as "Game.Inventory" passes the hint test.
                        var tn = t.FullName ?? t.Name ?? string.Empty;
                        if (string.IsNullOrEmpty(tn)) continue;
                        // Only storage-like types
                        if (!TypeNameHints.Any(h => tn.IndexOf(h, StringComparison.OrdinalIgnoreCase) >= 0)) continue;

                        // Static methods are left out, so each patched method has an instance to
                        // hand on.
                        var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                        MethodInfo[] methods;
                        try { methods = t.GetMethods(flags); } catch { continue; }

                        foreach (var m in methods)
                        {
                            var mn = m.Name;
                            // Names must match exactly, so "AddItems" or "add" are not targeted.
                            if (!MethodNameHints.Any(h => string.Equals(mn, h, StringComparison.Ordinal))) continue;
                            ParameterInfo[] pars;
                            try { pars = m.GetParameters(); } catch { continue; }
                            if (pars == null || pars.Length == 0) continue;

                            // A parameter of type Item or any subclass qualifies; a parameter
                            // typed as object does not.
                            var hasItemParam = pars.Any(p => itemType.IsAssignableFrom(p.ParameterType));
                            if (!hasItemParam) continue;

                            // Avoid property setters if any
                            if (mn.StartsWith("set_", StringComparison.Ordinal)) continue;
                            if (m.IsSpecialName) continue;
                            // Abstract and interface methods have no body to patch.
                            if (m.IsAbstract) continue;

                            result.Add(m);
                        }
                    }
                }
            }
            catch
            {
                // ignore and return what was collected
            }
            // Duplicate entries are removed before Harmony patches the list.
            return result.Distinct();
        }

        // Unified prefix: find an Item argument and hand it to the mod together with the instance
        private static void Prefix(object __instance, object[] __args)
        {
            // Any exception is swallowed, so a failure in the mod's handling never reaches the
            // caller and the original method still runs after the prefix.
            try
            {
                Item arg = null;
                if (__args != null)
                {
                    foreach (var a in __args)
                    {
                        // Only the first argument whose runtime value is an Item is used; null
                        // arguments are passed over.
                        if (a is Item it) { arg = it; break; }
                    }
                }
                if (arg != null)
                {
                    ModBehaviour.EnsureForContext(__instance, arg);
                    ModBehaviour.TraceOnceFrom("StorageLike." + __instance?.GetType()?.Name);
                }
            }
            catch { }
        }

        private static readonly string[] TypeNameHints = new string[] {
            "Stash", "Warehouse", "Storage", "Container", "Inventory", "Bank", "Chest", "Depot", "Locker"
        };
        private static readonly string[] MethodNameHints = new string[] {
            "AddItem", "InsertItem", "PutItem", "PlaceItem", "SetItem", "SetSlot", "Set", "Add", "Insert", "Put", "Place"
        };
    }
}
