/*
 * Loads every JSON file in a "lang" folder beside the mod's assembly into flat key-to-text tables,
 * keyed by the lowercased file name, and answers text lookups for the current language. A lazily
 * created singleton loads everything once in its constructor, picks a starting language from the
 * game's localization manager and subscribes to its language-change event, so later switches
 * follow. Nested JSON objects become dotted keys, and GetText falls back from the current language
 * to "en" and then to the key itself.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SodaCraft.Localizations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using SystemLanguage = UnityEngine.SystemLanguage;

namespace Zafkiel.Utils
{
    public class I18nManager
    {
        /// <summary>
        /// Callers lowercase these codes, so "zh-CN" is looked up as "zh-cn", matching a file named
        /// zh-CN.json. Languages missing from this map fall back to "en".
        /// </summary>
        public static readonly Dictionary<SystemLanguage, string> LangCodeMap = new Dictionary<SystemLanguage, string>
        {
            { SystemLanguage.English, "en" },
            { SystemLanguage.Spanish, "es" },
            { SystemLanguage.French, "fr" },
            { SystemLanguage.German, "de" },
            { SystemLanguage.Russian, "ru" },
            { SystemLanguage.Portuguese, "pt" },
            { SystemLanguage.Japanese, "ja" },
            { SystemLanguage.Korean, "ko" },
            { SystemLanguage.Italian, "it" },
            { SystemLanguage.Turkish, "tr" },
            { SystemLanguage.Polish, "pl" },
            { SystemLanguage.Chinese, "zh-CN" }, // Simplified
            { SystemLanguage.ChineseSimplified, "zh-CN" },
            { SystemLanguage.ChineseTraditional, "zh-CN" }
        };

        private static I18nManager _instance;
        public static I18nManager Instance => _instance ?? (_instance = new I18nManager());

        /// <summary>
        /// The constructor always overwrites this through SetLanguage, so this initializer is never
        /// the value seen after construction.
        /// </summary>
        public string CurrentLanguage { get; private set; } = "zh-cn"; // Default fallback

        /// <summary>
        /// Outer keys are lowercased file names; inner keys are dotted JSON paths.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _languages = new Dictionary<string, Dictionary<string, string>>();

        private I18nManager()
        {
            // Loading must come first because SetLanguage only accepts codes already in _languages
            // and would otherwise force "en".
            LoadAllLanguages();
            // This branch starts in the game's current language; the other starts in English.
            // Both follow later changes.
            if (LocalizationManager.Initialized)
            {
                TrySetCurrentLang(LocalizationManager.CurrentLanguage);
            }
            else
            {
                SetLanguage("en");
            }
            LocalizationManager.OnSetLanguage += TrySetCurrentLang;
        }

        private void TrySetCurrentLang(SystemLanguage lang)
        {
            // Example: ChineseSimplified gives "zh-CN", then "zh-cn"; a language absent from the
            // map, such as Dutch, gives "en".
            if (LangCodeMap.TryGetValue(lang, out var code))
                SetLanguage(code.ToLower());
            else SetLanguage("en");
        }

        private void LoadAllLanguages()
        {
            try
            {
                string dllLocation = Assembly.GetExecutingAssembly().Location;
                string dllDir = Path.GetDirectoryName(dllLocation);
                string langDir = Path.Combine(dllDir, "lang");

                if (!Directory.Exists(langDir))
                {
                    Debug.LogWarning("[KurumiMod] lang folder not found: " + langDir);
                    return;
                }

                var files = Directory.GetFiles(langDir, "*.json");
                foreach (var file in files)
                {
                    // Two files whose names differ only by case share one lowercased key, so the
                    // later one replaces the earlier.
                    string langCode = Path.GetFileNameWithoutExtension(file);
                    string jsonText = File.ReadAllText(file);

                    Dictionary<string, string> flatDict = FlattenJson(jsonText);
                    // FlattenJson never returns null; a parse failure or a file with no scalar
                    // values yields an empty table, and that file is skipped.
                    if (flatDict != null && flatDict.Count > 0)
                    {
                        _languages[langCode.ToLower()] = flatDict;
                        Debug.Log($"[KurumiMod] Loaded language '{langCode}' with {flatDict.Count} entries.");
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here ends the loop, but languages stored before it stay loaded.
                Debug.LogError("[KurumiMod] Failed to load languages: " + ex);
            }
        }

        private Dictionary<string, string> FlattenJson(string jsonText)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                JObject jObject = JObject.Parse(jsonText);
                // The empty prefix keeps top-level keys bare, with no leading dot.
                FlattenJObject(jObject, "", result);
            }
            catch (Exception ex)
            {
                Debug.LogError("[KurumiMod] Failed to flatten JSON: " + ex);
            }
            return result;
        }

        private void FlattenJObject(JObject jObject, string prefix, Dictionary<string, string> result)
        {
            foreach (JProperty prop in jObject.Properties())
            {
                // Example: {"menu":{"start":"Go"}} stores "menu.start" with the value "Go".
                string key = string.IsNullOrEmpty(prefix) ? prop.Name : $"{prefix}.{prop.Name}";

                if (prop.Value is JObject nestedObj)
                {
                    FlattenJObject(nestedObj, key, result);
                }
                else if (prop.Value is JValue val && val.Value != null)
                {
                    result[key] = val.Value.ToString();
                }
            }
        }


        /// <summary>
        /// When neither the current language nor "en" has the key, the key itself is returned.
        /// </summary>
        public string GetText(string key)
        {
            if (_languages.TryGetValue(CurrentLanguage, out var dict))
            {
                if (dict.TryGetValue(key, out var value))
                    return value;
            }

            if (_languages.TryGetValue("en", out var enDict))
            {
                if (enDict.TryGetValue(key, out var val))
                    return val;
            }

            return key;
        }

        public void SetLanguage(string langCode)
        {
            // The match is case-sensitive against lowercased keys, so "EN" would miss and fall
            // back to "en".
            if (_languages.ContainsKey(langCode))
            {
                CurrentLanguage = langCode;
                Debug.Log("[KurumiMod] Language switched to: " + langCode);
            }
            else
            {
                Debug.LogWarning("[KurumiMod] Language code not found: " + langCode);
                // This is set even when no "en" file was loaded, in which case GetText returns
                // keys unchanged.
                CurrentLanguage = "en";
            }
        }

        public string[] GetAvailableLanguages()
        {
            // The order follows the dictionary's key order and is not sorted.
            string[] langs = new string[_languages.Keys.Count];
            _languages.Keys.CopyTo(langs, 0);
            return langs;
        }
    }
}
