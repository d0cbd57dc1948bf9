using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using ItemStatsSystem;
using ItemStatsSystem.Items;
using MoreTotem.Diagnostics;
using MoreTotem.Services;
using UnityEngine;

namespace MoreTotem
{
    /// <summary>
    /// Mod entry: applies the patches, keeps the gem service over every live slot collection, and
    /// adds a gem slot to the main character's item on the hotkey.
    /// </summary>
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        private const string HarmonyId = "MoreTotem";
        private const string HotkeyPrefKey = "MoreTotem.Hotkey";
        private const string DefaultHotkeySpec = "LeftControl+LeftAlt+F8";
        private const string GemCountVar = "GemCount";
        private const string TotemCountVar = "TotemCount";

        private static Harmony _harmony;
        private static GemService _gems;
        // Collections already brought to their saved count; the service's cache callback forgets one
        // whenever it changes its slots, so the next context ensures it again.
        private static readonly HashSet<SlotCollection> _ensured = new HashSet<SlotCollection>();
        private static readonly HashSet<string> _traced = new HashSet<string>();

        private List<KeyCode> _hotkey;

        protected override void OnAfterSetup()
        {
            _ensured.Clear();
            _traced.Clear();
            _gems = new GemService(
                () => UnityEngine.Object.FindObjectsOfType<SlotCollection>(),
                (col, key) => _ensured.Remove(col),
                IsGemSlotProxy,
                TrySetOwnerGemCountOnOwner);

            _harmony = new Harmony(HarmonyId);
            _harmony.PatchAll(typeof(ModBehaviour).Assembly);

            _hotkey = HotkeyConfig.LoadFromPrefs(HotkeyPrefKey, DefaultHotkeySpec);
            HotkeyConfig.SaveToPrefs(HotkeyPrefKey, _hotkey);
            Debug.Log("[MoreTotem] Loaded, hotkey " + HotkeyConfig.ToHumanString(_hotkey));

            ApiProbe.DumpSummary();
        }

        protected override void OnBeforeDeactivate()
        {
            _harmony?.UnpatchAll(HarmonyId);
            _harmony = null;
            _gems = null;
        }

        private void Update()
        {
            // The whole combo is held and one of its keys went down this frame.
            if (_gems == null || _hotkey == null || _hotkey.Count == 0) return;
            if (!_hotkey.All(Input.GetKey) || !_hotkey.Any(Input.GetKeyDown)) return;

            CharacterMainControl main = CharacterMainControl.Main;
            Item item = main != null ? main.CharacterItem : null;
            SlotCollection target = item != null ? item.Slots : null;
            if (target == null) return;
            _gems.ChangeOnSelected(target, 1);
            Debug.Log($"[MoreTotem] Hotkey: {target.list.Count(IsGemSlotProxy)} gem slots on {GetTransformPathProxy(target.transform)}");
        }

        /// <summary>
        /// A gem slot has "gem" anywhere in its key, ignoring case.
        /// </summary>
        internal static bool IsGemSlotProxy(Slot slot)
        {
            return slot != null && slot.Key != null && slot.Key.IndexOf("gem", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The owner is the item holding the collection; it keeps the count among its variables.
        /// </summary>
        internal static void TrySetOwnerGemCountOnOwner(SlotCollection col, int count)
        {
            TrySetOwnerCount(col, GemCountVar, count);
        }

        // Non-public on purpose: GemOwnerSyncer finds it by reflection with Static | NonPublic.
        private static void TrySetWeaponTotemCountOnOwner(SlotCollection col, int count)
        {
            TrySetOwnerCount(col, TotemCountVar, count);
        }

        private static void TrySetOwnerCount(SlotCollection col, string variable, int count)
        {
            try
            {
                Item owner = col != null ? col.GetComponentInParent<Item>(true) : null;
                if (owner != null) owner.Variables.SetInt(variable, count);
            }
            catch { }
        }

        /// <summary>
        /// Names from the root down, joined by '/', as GemPrefs builds its path keys.
        /// </summary>
        internal static string GetTransformPathProxy(Transform t) => GemPrefs.BuildTransformPath(t);

        /// <summary>
        /// Re-applies the saved counts to every live slot collection, before characters or levels
        /// use them.
        /// </summary>
        internal static void EnsureTotemSlotsEarly()
        {
            if (_gems == null) return;
            int applied = _gems.ApplySavedForAll(int.MaxValue);
            if (applied > 0) Debug.Log($"[MoreTotem] Saved gem counts applied to {applied} collections");
        }

        /// <summary>
        /// Brings the item's slot collection up to its saved count once, and keeps its owner synced.
        /// The context (character, storage or the item itself) only tells where the item came from.
        /// </summary>
        internal static void EnsureForContext(object context, Item item)
        {
            try
            {
                SlotCollection col = item != null ? item.Slots : null;
                if (_gems == null || col == null || col.list == null || _ensured.Contains(col)) return;
                string key = GemPrefs.BuildKey(col);
                if (!string.IsNullOrEmpty(key) && GemPrefs.TryLoad(key, out int saved) && col.list.Count(IsGemSlotProxy) < saved)
                {
                    _gems.EnsureSlots(col, IsGemSlotProxy, saved);
                }
                _ensured.Add(col);
                GemOwnerSyncer.Attach(col);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[MoreTotem] EnsureForContext failed: " + ex.Message);
            }
        }

        internal static void TraceOnceFrom(string source)
        {
            if (source != null && _traced.Add(source)) Debug.Log("[MoreTotem] Ensure reached from " + source);
        }
    }
}
