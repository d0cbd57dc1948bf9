/*
 * Logs a reflection summary of game types picked by short name hints, to show which members exist
 * at runtime. DumpSummary walks every loaded assembly once per hint and writes up to twelve
 * properties, fields and ordinary methods of each matching type to the Unity log, then a
 * completion line; it keeps no state between calls.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace MoreTotem.Diagnostics
{
    internal static class ApiProbe
    {
        internal static void DumpSummary()
        {
            try
            {
                var asms = AppDomain.CurrentDomain.GetAssemblies();
                foreach (var hint in TypeHints)
                {
                    // Each assembly contributes at most its first match: a type whose simple name
                    // equals the hint, or whose full name ends in a dot plus the hint, so "Slot"
                    // matches "Game.Slot" but not "Game.ItemSlot".
                    var types = asms
                        .Select(a => a.GetTypes().FirstOrDefault(t => t.Name.Equals(hint, StringComparison.Ordinal) || (t.FullName != null && t.FullName.EndsWith("." + hint))))
                        .Where(t => t != null)
                        .Distinct()
                        .ToArray();
                    // Hints with no match log nothing, not even a header.
                    if (types.Length == 0) continue;

                    UnityEngine.Debug.Log($"[ApiProbe] === {hint} ===");
                    foreach (var t in types)
                    {
                        UnityEngine.Debug.Log($"[ApiProbe] Type: {t.FullName}");
                        var props = t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                        foreach (var p in props.Take(12)) UnityEngine.Debug.Log($"[ApiProbe]   P: {p.PropertyType.Name} {p.Name}");
                        var fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                        foreach (var f in fields.Take(12)) UnityEngine.Debug.Log($"[ApiProbe]   F: {f.FieldType.Name} {f.Name}");
                        // Property accessors, event accessors and operators carry special names
                        // and are dropped, so the twelve slots go to ordinary methods.
                        var methods = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                                       .Where(m => !m.IsSpecialName);
                        foreach (var m in methods.Take(12))
                            UnityEngine.Debug.Log($"[ApiProbe]   M: {m.ReturnType.Name} {m.Name}({string.Join(",", m.GetParameters().Select(x => x.ParameterType.Name + " " + x.Name))})");
                    }
                }
                UnityEngine.Debug.Log("[ApiProbe] DumpSummary done.");
            }
            catch (System.Exception ex)
            {
                // An exception from any assembly or type, such as one thrown by GetTypes, stops
                // the whole dump at that point and is reported as a single warning.
                UnityEngine.Debug.LogWarning($"[ApiProbe] DumpSummary failed: {ex.Message}");
            }
        }

        private static readonly string[] TypeHints = new string[] {
            // UI & inspect
            "ItemInspectPanel", "ItemInfoPanel", "UI_ItemInspectPanel",
            // Character & inventory
            "CharacterMainControl", "CharacterEquipmentController", "Inventory", "InventoryPanel", "Storage", "StoragePanel",
            // Slots
            "SlotCollection", "Slot", "Item"
        };
    }
}
