/*
 * Stores a hotkey in PlayerPrefs as KeyCode names joined by '+', reads it back, and can capture
 * the keys currently held. Every stored or loaded list passes through Normalize, which keeps at
 * most one non-modifier key first, followed by distinct modifiers, capped at three keys.
 * Ctrl+Alt+F8 is the fallback whenever nothing usable remains.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace MoreTotem.Services
{
    internal static class HotkeyConfig
    {
        internal static List<KeyCode> LoadFromPrefs(string prefKey, string defaultSpec)
        {
            try
            {
                var spec = PlayerPrefs.GetString(prefKey, defaultSpec);
                var parts = spec.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
                var keys = new List<KeyCode>();
                foreach (var p in parts)
                {
                    // Unknown names are skipped; a spec with no valid name falls back to the
                    // default.
                    if (Enum.TryParse<KeyCode>(p, out var kc)) keys.Add(kc);
                }
                if (keys.Count == 0) keys = GetDefault();
                return Normalize(keys);
            }
            catch { return GetDefault(); }
        }

        internal static void SaveToPrefs(string prefKey, List<KeyCode> hotkey)
        {
            try
            {
                var normalized = Normalize(hotkey);
                var spec = string.Join("+", normalized.Select(k => k.ToString()).ToArray());
                PlayerPrefs.SetString(prefKey, spec);
                PlayerPrefs.Save();
            }
            catch { }
        }

        internal static string ToHumanString(List<KeyCode> keys)
        {
            // A null or empty list returns a fixed placeholder string.
            if (keys == null || keys.Count == 0) return "(未设置)";
            return string.Join(" + ", keys.Select(k => k.ToString()).ToArray());
        }

        internal static List<KeyCode> CapturePressed(int maxCount)
        {
            var pressed = new List<KeyCode>();
            foreach (KeyCode kc in Enum.GetValues(typeof(KeyCode)))
            {
                // Skips values below Backspace, such as None, and every Mouse code, so only the
                // remaining key codes are polled.
                if (kc < KeyCode.Backspace) continue;
                var name = kc.ToString();
                if (name.StartsWith("Mouse")) continue;
                try
                {
                    if (Input.GetKey(kc)) pressed.Add(kc);
                }
                catch { }
            }
            // Nothing held gives an empty capture, not Normalize's default.
            if (pressed.Count > 0) pressed = Normalize(pressed);
            // After Normalize the list already holds at most three keys, so this cut only matters
            // when maxCount is below three.
            if (pressed.Count > maxCount) pressed = pressed.Take(maxCount).ToList();
            return pressed;
        }

        internal static List<KeyCode> GetDefault() => new List<KeyCode> { KeyCode.LeftControl, KeyCode.LeftAlt, KeyCode.F8 };

        private static bool IsModifier(KeyCode k) =>
            k == KeyCode.LeftControl || k == KeyCode.RightControl ||
            k == KeyCode.LeftAlt || k == KeyCode.RightAlt ||
            k == KeyCode.LeftShift || k == KeyCode.RightShift;

        private static List<KeyCode> Normalize(List<KeyCode> src)
        {
            // Example: LeftShift, A, B, LeftShift gives A, LeftShift, because only the first
            // non-modifier survives and modifiers are deduplicated. Modifiers follow the main key,
            // so with one main key and three modifiers the cap drops the last modifier.
            var nonMods = src.Where(k => !IsModifier(k)).ToList();
            var mods = src.Where(k => IsModifier(k)).Distinct().ToList();
            var outKeys = new List<KeyCode>();
            if (nonMods.Count > 0) outKeys.Add(nonMods[0]);
            outKeys.AddRange(mods);
            if (outKeys.Count == 0) outKeys = GetDefault();
            if (outKeys.Count > 3) outKeys = outKeys.Take(3).ToList();
            return outKeys;
        }
    }
}
