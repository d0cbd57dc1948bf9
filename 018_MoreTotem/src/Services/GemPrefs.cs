/*
 * Persists per-item gem slot counts and slot-key prefixes in Unity PlayerPrefs, and derives the
 * identity strings those entries are stored under. BuildKey turns an item, or a slot collection
 * through its parent item or its transform path, into a key. Sanitize then maps that key to a
 * suffix under one of two fixed prefixes. Every read and write swallows exceptions, so a failure
 * shows up as a false from a TryLoad method or as a save that quietly does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using ItemStatsSystem;
using ItemStatsSystem.Items;

namespace MoreTotem.Services
{
    internal static class GemPrefs
    {
        private const string PrefKeyGemPrefix = "MoreTotem.Gems.";
        private const string PrefKeyKeyPrefix = "MoreTotem.GemKeyPrefix.";

        internal static bool TryLoad(string itemTypeKey, out int gems)
        {
            // -1 marks "no value"; Mathf.Max clamps a stored negative to 0, so whenever the key
            // exists the method returns true with a count of at least 0.
            gems = -1;
            try
            {
                var key = PrefKeyGemPrefix + Sanitize(itemTypeKey);
                if (PlayerPrefs.HasKey(key))
                {
                    gems = Mathf.Max(0, PlayerPrefs.GetInt(key, -1));
                    return gems >= 0;
                }
            }
            catch { }
            return false;
        }

        internal static void Save(string itemTypeKey, int gems)
        {
            try
            {
                var key = PrefKeyGemPrefix + Sanitize(itemTypeKey);
                PlayerPrefs.SetInt(key, gems);
                // PlayerPrefs.Save writes to disk at once instead of waiting for application exit.
                PlayerPrefs.Save();
            }
            catch { }
        }

        internal static bool TryLoadKeyPrefix(string itemTypeKey, out string prefix)
        {
            prefix = null;
            try
            {
                var key = PrefKeyKeyPrefix + Sanitize(itemTypeKey);
                if (PlayerPrefs.HasKey(key))
                {
                    prefix = PlayerPrefs.GetString(key, null);
                    // An empty stored string counts as absent; SaveKeyPrefix never writes one.
                    if (!string.IsNullOrEmpty(prefix)) return true;
                }
            }
            catch { }
            return false;
        }

        internal static void SaveKeyPrefix(string itemTypeKey, string prefix)
        {
            try
            {
                if (string.IsNullOrEmpty(prefix)) return;
                var key = PrefKeyKeyPrefix + Sanitize(itemTypeKey);
                PlayerPrefs.SetString(key, prefix);
                PlayerPrefs.Save();
            }
            catch { }
        }

        internal static string BuildKey(Item item)
        {
            try
            {
                var t = item?.GetType();
                if (t == null) return string.Empty;

                // Names are tried in this order, property before field for each name, and the
                // first non-null value wins: type Foo.Totem with Id 42 gives "Foo.Totem#42". With
                // no match, only the type name is returned, so every item of that type shares one
                // entry.
                var candidates = new[] { "ID", "Id", "UniqueId", "UniqueID", "Guid", "GUID", "Hash", "TypeID", "TypeId" };
                foreach (var name in candidates)
                {
                    var prop = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                    if (prop != null)
                    {
                        var v = prop.GetValue(item);
                        if (v != null) return (t.FullName ?? t.Name) + "#" + v.ToString();
                    }
                    var f = t.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                    if (f != null)
                    {
                        var v = f.GetValue(item);
                        if (v != null) return (t.FullName ?? t.Name) + "#" + v.ToString();
                    }
                }

                return t.FullName ?? t.Name;
            }
            catch
            {
                var t = item?.GetType();
                return t?.FullName ?? string.Empty;
            }
        }

        internal static string BuildKey(SlotCollection col)
        {
            try
            {
                // The true argument makes the search include inactive objects; when there is no
                // parent Item, or the lookup throws, a "GO:" transform path is used instead.
                var item = col.GetComponentInParent<Item>(true);
                if (item != null) return BuildKey(item);
            }
            catch { }

            try
            {
                return ("GO:" + BuildTransformPath(col.transform));
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// Walks up to the root and joins the names root-first, for example Root/Panel/Slots; names
        /// need not be unique, so two objects with the same path share a key.
        /// </summary>
        internal static string BuildTransformPath(Transform t)
        {
            if (t == null) return "<null>";
            var stack = new List<string>();
            while (t != null)
            {
                stack.Add(t.name);
                t = t.parent;
            }
            stack.Reverse();
            return string.Join("/", stack);
        }

        /// <summary>
        /// Strips trailing digits: "gem12" gives "gem", "slot" stays "slot", and an all-digit key
        /// such as "7" yields an empty string. Null or empty input gives "gem".
        /// </summary>
        internal static string ExtractKeyPrefix(string key)
        {
            if (string.IsNullOrEmpty(key)) return "gem";
            var end = key.Length - 1;
            while (end >= 0 && char.IsDigit(key[end])) end--;
            return key.Substring(0, end + 1);
        }

        private static string Sanitize(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return string.Empty;
            var chs = raw.ToCharArray();
            for (int i = 0; i < chs.Length; i++)
            {
                var c = chs[i];
                // Only letters, digits and . _ - # are kept; anything else, such as / or a space,
                // becomes _, so "GO:A/B" is stored as "GO_A_B".
                if (!char.IsLetterOrDigit(c) && c != '.' && c != '_' && c != '-' && c != '#') chs[i] = '_';
            }
            return new string(chs);
        }
    }
}
