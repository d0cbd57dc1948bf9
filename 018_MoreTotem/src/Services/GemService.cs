/*
 * Grows and shrinks the gem slots of SlotCollection objects and keeps those counts in step with
 * GemPrefs. The owner supplies four delegates: one that lists every collection, one that
 * invalidates a cache after slots change, one that recognizes gem slots, and one that receives a
 * collection's resulting gem count. ChangeOnSelected applies a user delta and saves the result.
 * ApplySavedForAll restores saved counts across all collections. Both rely on EnsureSlots, which
 * adds copies of a template slot, or unplugs and removes trailing slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ItemStatsSystem;
using ItemStatsSystem.Items;
using UnityEngine;

namespace MoreTotem.Services
{
    internal sealed class GemService
    {
        private readonly Func<SlotCollection[]> _getAllSlotCollections;
        private readonly Action<SlotCollection, string> _invalidateCache; // passes key
        private readonly Func<Slot, bool> _isGemSlot;
        /// <summary>
        /// Called with a collection and the gem count it is treated as having after a pass or a
        /// change.
        /// </summary>
        private readonly Action<SlotCollection, int> _trySetOwnerGemCount;

        public GemService(Func<SlotCollection[]> getAllSlotCollections,
                          Action<SlotCollection, string> invalidateCache,
                          Func<Slot, bool> isGemSlot,
                          Action<SlotCollection, int> trySetOwnerGemCount)
        {
            _getAllSlotCollections = getAllSlotCollections;
            _invalidateCache = invalidateCache;
            _isGemSlot = isGemSlot;
            _trySetOwnerGemCount = trySetOwnerGemCount;
        }

        /// <summary>
        /// maxPerPass caps how many collections are grown in one call. Collections with no saved
        /// value, or already at or above it, still get their count reported and do not count toward
        /// the cap. Once the cap is reached, the remaining collections are left untouched. Returns
        /// the number of collections grown.
        /// </summary>
        public int ApplySavedForAll(int maxPerPass)
        {
            int applied = 0;
            try
            {
                var all = _getAllSlotCollections();
                foreach (var col in all)
                {
                    if (col == null || col.list == null) continue;
                    var currentCount = 0;
                    // If the predicate throws, the count stays at 0, and that 0 is what gets
                    // compared with the saved value.
                    try { currentCount = col.list.Count(_isGemSlot); } catch { }
                    var key = GemPrefs.BuildKey(col);
                    if (!string.IsNullOrEmpty(key) && GemPrefs.TryLoad(key, out var savedGems))
                    {
                        // EnsureSlots returns 0 when no template is found to grow from.
                        if (currentCount < savedGems && EnsureSlots(col, _isGemSlot, savedGems) > 0)
                        {
                            // Saved 5 with 3 current gem slots: EnsureSlots adds 2, the owner is
                            // told 5, and this collection counts toward maxPerPass.
                            _trySetOwnerGemCount(col, savedGems);
                            applied++;
                            if (applied >= maxPerPass) break;
                        }
                        else
                        {
                            // The current count is at or above the saved one, or could not grow, so
                            // the owner gets the actual count and extra slots are kept.
                            _trySetOwnerGemCount(col, currentCount);
                        }
                    }
                    else
                    {
                        _trySetOwnerGemCount(col, currentCount);
                    }
                }
            }
            catch { }
            return applied;
        }

        /// <summary>
        /// desired is clamped at 0, so a delta of -3 on 2 slots gives 0 and removes both. The
        /// result is whatever EnsureSlots returned: 1 on any change and 0 otherwise, not the number
        /// of slots added.
        /// </summary>
        public int ChangeOnSelected(SlotCollection target, int delta)
        {
            if (target == null || target.list == null) return 0;
            var currentCount = target.list.Count(_isGemSlot);
            var desired = Math.Max(0, currentCount + delta);
            int added = EnsureSlots(target, _isGemSlot, desired);
            // No template to grow from: nothing changed, so nothing is saved or reported.
            if (added == 0 && desired != currentCount) return 0;

            // When desired equals the current count, for example a delta of 0 or a decrease with
            // no slots, execution still reaches here, and the unchanged count is saved and
            // reported.
            var key = GemPrefs.BuildKey(target);
            if (!string.IsNullOrEmpty(key))
            {
                GemPrefs.Save(key, desired);
                string prefix = null;
                try
                {
                    // The prefix is read after resizing, so it comes from the first remaining gem
                    // slot; when every slot was removed, no prefix is saved.
                    var firstExisting = target.list.FirstOrDefault(_isGemSlot);
                    if (firstExisting != null) prefix = GemPrefs.ExtractKeyPrefix(firstExisting.Key);
                }
                catch { }
                if (!string.IsNullOrEmpty(prefix)) GemPrefs.SaveKeyPrefix(key, prefix);
            }

            _trySetOwnerGemCount(target, desired);
            return added;
        }

        /// <summary>
        /// Returns 1 after adding or removing slots to reach desired, and 0 when the count already
        /// matches or when growth finds no template. The predicate decides which slots count here,
        /// while template searches always use the gem-slot delegate.
        /// </summary>
        public int EnsureSlots(SlotCollection col, Func<Slot, bool> predicate, int desired)
        {
            if (col == null || col.list == null) return 0;
            var existing = col.list.Where(predicate).ToList();
            int current = existing.Count;
            if (current == desired) return 0;

            Slot template = null;
            // An existing matching slot is preferred as the template; failing that, the first gem
            // slot in this collection, then the first in any collection.
            if (current > 0)
            {
                template = existing[0];
            }
            else if (desired > 0)
            {
                template = FindGemTemplateIn(col) ?? FindGemTemplateGlobal();
            }

            // Shrinking to 0 needs no template, so a missing template only blocks growth.
            if (desired > 0 && template == null)
            {
                return 0;
            }

            var key = GemPrefs.BuildKey(col);
            string keyPrefix = null;

            // The prefix comes from the value saved for this collection, then from the template
            // key minus its trailing digits, then falls back to "gem".
            if (!string.IsNullOrEmpty(key)) GemPrefs.TryLoadKeyPrefix(key, out keyPrefix);
            if (string.IsNullOrEmpty(keyPrefix)) keyPrefix = template != null ? GemPrefs.ExtractKeyPrefix(template.Key) : null;
            if (string.IsNullOrEmpty(keyPrefix)) keyPrefix = "gem";

            if (current < desired)
            {
                int toAdd = desired - current;
                Slot lastAdded = null;
                for (int i = 0; i < toAdd; i++)
                {
                    // Recomputed on each pass over existing, which gains every new slot, so keys
                    // keep rising: with gem and gem1 present, two additions get gem2 and then
                    // gem3.
                    var newKey = NextIncrementalKey(existing.Select(s => s.Key), keyPrefix);
                    // Icon and tag filters are copied from the template, so new slots accept the
                    // same items.
                    var newSlot = new Slot(newKey) { SlotIcon = template != null ? template.SlotIcon : null };
                    if (template != null)
                    {
                        if (template.requireTags != null) newSlot.requireTags.AddRange(template.requireTags);
                        if (template.excludeTags != null) newSlot.excludeTags.AddRange(template.excludeTags);
                    }
                    newSlot.Initialize(col);
                    try
                    {
                        // Hooks the collection's change handler, then copies each handler found in
                        // the template's private onSlotContentChanged field, which is read by
                        // reflection.
                        if (col.OnSlotContentChanged != null) newSlot.onSlotContentChanged += col.OnSlotContentChanged;

                        if (template != null)
                        {
                            var fi = typeof(Slot).GetField("onSlotContentChanged", BindingFlags.Instance | BindingFlags.NonPublic);
                            if (fi != null)
                            {
                                var val = fi.GetValue(template) as Action<Slot>;
                                if (val != null)
                                {
                                    foreach (var d in val.GetInvocationList())
                                    {
                                        var a = d as Action<Slot>;
                                        if (a != null) newSlot.onSlotContentChanged += a;
                                    }
                                }
                            }
                        }
                    }
                    catch { }

                    col.Add(newSlot);
                    existing.Add(newSlot);
                    lastAdded = newSlot;
                }

                if (lastAdded != null)
                {
                    // The change event fires once, for the last new slot, not once per added slot.
                    try { lastAdded.ForceInvokeSlotContentChangedEvent(); } catch { }
                }

                // Stores the prefix used, so the next call for this collection picks it first.
                try { if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(keyPrefix)) GemPrefs.SaveKeyPrefix(key, keyPrefix); } catch { }
            }
            else
            {
                int toRemove = current - desired;
                for (int i = 0; i < toRemove; i++)
                {
                    // Removes from the end of existing, so the most recently added slots go first;
                    // existing itself is not shortened.
                    var s = existing[existing.Count - 1 - i];
                    try { s.Unplug(); } catch { }
                    try { col.Remove(s); } catch { }
                }

                // The last surviving slot fires the change event; when every slot was removed,
                // none fires.
                var newLast = existing.Count > toRemove ? existing[existing.Count - 1 - toRemove] : null;
                if (newLast != null)
                {
                    try { newLast.ForceInvokeSlotContentChangedEvent(); } catch { }
                }
            }

            // Because existing is not trimmed, shrinking to 0 passes the key of a slot that was
            // just removed.
            _invalidateCache(col, existing.FirstOrDefault()?.Key);
            return 1;
        }

        private Slot FindGemTemplateIn(SlotCollection col)
        {
            try
            {
                if (col != null && col.list != null)
                {
                    return col.list.FirstOrDefault(s => _isGemSlot(s));
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Collections are checked in the order the delegate lists them, and the first gem slot
        /// found anywhere is returned.
        /// </summary>
        private Slot FindGemTemplateGlobal()
        {
            try
            {
                var all = _getAllSlotCollections();
                foreach (var col in all)
                {
                    if (col == null || col.list == null) continue;
                    var s = col.list.FirstOrDefault(x => _isGemSlot(x));
                    if (s != null) return s;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns the prefix followed by one more than the highest trailing number among keys that
        /// start with the prefix. A key with no digits counts as 0, and a digit run too long for
        /// int also parses as 0. For prefix gem, keys gem and gem3 give gem4, and no matching keys
        /// give the bare prefix.
        /// </summary>
        private static string NextIncrementalKey(IEnumerable<string> existingKeys, string prefix)
        {
            var maxSuffix = -1;
            foreach (var k in existingKeys)
            {
                if (string.IsNullOrEmpty(k)) continue;
                if (!k.StartsWith(prefix)) continue;
                var rest = k.Length - 1;
                var digits = 0;
                while (rest >= 0 && char.IsDigit(k[rest]))
                {
                    rest--;
                    digits++;
                }
                int val = -1;
                if (digits > 0) int.TryParse(k.Substring(k.Length - digits), out val);
                if (digits == 0) val = 0;
                if (val > maxSuffix) maxSuffix = val;
            }
            var next = maxSuffix + 1;
            return next == 0 ? prefix : string.Format("{0}{1}", prefix, next);
        }
    }
}
