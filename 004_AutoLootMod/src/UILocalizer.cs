/*
 * Loads per-language string tables for the mod's interface from JSON files in a Localization
 * folder under the mod path, and falls back to small built-in tables when a file is missing or
 * cannot be read. The active language is read by reflection from the game's localization manager
 * and mapped to one of three codes. The constructor's order matters: tables are loaded first, then
 * the language is detected, then a handler is attached to the game's language event. When that
 * event fires, the language is detected again and OnLanguageChanged is raised so the UI can
 * redraw. Get looks up a key in the active table, then in zh-CN, and finally returns the key
 * itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

namespace AutoLootMod
{
    /// <summary>
    /// UI国际化管理器
    /// </summary>
    public class UILocalizer
    {
        // 翻译字典
        private Dictionary<string, Dictionary<string, string>> translations;
        
        // 当前语言
        private string currentLanguage;
        
        // MOD路径
        private string modPath;
        
        // 语言变化事件
        public event System.Action OnLanguageChanged;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="modPath">MOD路径</param>
        public UILocalizer(string modPath)
        {
            // InitializeTranslations builds the Localization folder path from modPath, so this
            // field must be set first.
            this.modPath = modPath;
            // Tables are loaded before the language is chosen, so Get works as soon as the
            // constructor returns.
            InitializeTranslations();
            DetectGameLanguage();
            
            // 订阅游戏语言变化事件
            SubscribeToLanguageChanges();
        }
        
        /// <summary>
        /// 析构函数
        /// </summary>
        ~UILocalizer()
        {
            // 取消订阅游戏语言变化事件
            UnsubscribeFromLanguageChanges();
        }
        
        /// <summary>
        /// 订阅游戏语言变化事件
        /// </summary>
        private void SubscribeToLanguageChanges()
        {
            try
            {
                // With an assembly-qualified name, GetType returns null when the assembly or type
                // is absent, and then no handler is attached and nothing is logged.
                Type localizationManagerType = Type.GetType("SodaCraft.Localizations.LocalizationManager, SodaLocalization");
                if (localizationManagerType != null)
                {
                    // 尝试订阅OnSetLanguage事件
                    EventInfo eventInfo = localizationManagerType.GetEvent("OnSetLanguage", BindingFlags.Public | BindingFlags.Static);
                    if (eventInfo != null)
                    {
                        // CreateDelegate binds this instance to OnGameLanguageChanged, whose
                        // SystemLanguage parameter matches the event's delegate signature.
                        Delegate eventHandler = Delegate.CreateDelegate(
                            eventInfo.EventHandlerType,
                            this,
                            typeof(UILocalizer).GetMethod("OnGameLanguageChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                        );
                        // The event is static, so the target passed here is null.
                        eventInfo.AddEventHandler(null, eventHandler);
                        UnityEngine.Debug.Log("[AutoLootMod] 已订阅游戏语言变化事件");
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed subscription is only logged, and the language stays at whatever
                // DetectGameLanguage chose during construction.
                UnityEngine.Debug.LogWarning($"[AutoLootMod] 订阅语言变化事件失败: {ex.Message}");
            }
        }
        
        /// <summary>
        /// 取消订阅游戏语言变化事件
        /// </summary>
        internal void UnsubscribeFromLanguageChanges()
        {
            // This also runs from the finalizer, so every failure is swallowed. An exception thrown
            // there would otherwise escape on the finalizer thread.
            try
            {
                Type localizationManagerType = Type.GetType("SodaCraft.Localizations.LocalizationManager, SodaLocalization");
                if (localizationManagerType != null)
                {
                    EventInfo eventInfo = localizationManagerType.GetEvent("OnSetLanguage", BindingFlags.Public | BindingFlags.Static);
                    if (eventInfo != null)
                    {
                        // This is a new delegate, but it has the same target and method as the one
                        // that was added, so it compares equal and RemoveEventHandler can find and
                        // remove it.
                        Delegate eventHandler = Delegate.CreateDelegate(
                            eventInfo.EventHandlerType,
                            this,
                            typeof(UILocalizer).GetMethod("OnGameLanguageChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                        );
                        eventInfo.RemoveEventHandler(null, eventHandler);
                    }
                }
            }
            catch { }
        }
        
        /// <summary>
        /// 游戏语言变化回调
        /// </summary>
        private void OnGameLanguageChanged(SystemLanguage systemLanguage)
        {
            UnityEngine.Debug.Log($"[AutoLootMod] 检测到游戏语言变化: {systemLanguage}");
            // The language is detected again before the event is raised, so subscribers that call
            // Get in their handlers already see the new language.
            DetectGameLanguage();
            OnLanguageChanged?.Invoke();
        }
        
        /// <summary>
        /// 检测游戏语言
        /// </summary>
        private void DetectGameLanguage()
        {
            try
            {
                // 1. 从游戏SodaLocalization.LocalizationManager获取当前游戏语言
                Type localizationManagerType = Type.GetType("SodaCraft.Localizations.LocalizationManager, SodaLocalization");
                if (localizationManagerType != null)
                {
                    // 获取CurrentLanguage属性
                    PropertyInfo currentLanguageProperty = localizationManagerType.GetProperty("CurrentLanguage", BindingFlags.Public | BindingFlags.Static);
                    if (currentLanguageProperty != null)
                    {
                        object currentLanguageValue = currentLanguageProperty.GetValue(null);
                        // ToString on the enum value gives its member name, which the switch below
                        // matches. A null value throws here, and the catch block then falls back
                        // to en-US.
                        string gameLanguage = currentLanguageValue.ToString();
                        
                        UnityEngine.Debug.Log($"[AutoLootMod] 检测到游戏语言: {gameLanguage}");
                        
                        // 语言映射
                        switch (gameLanguage)
                        {
                            // For example, "ChineseSimplified" maps to "zh-CN", and both Chinese
                            // names share this branch.
                            case "Chinese":
                            case "ChineseSimplified":
                                currentLanguage = "zh-CN";
                                break;
                            case "ChineseTraditional":
                                currentLanguage = "zh-TW";
                                break;
                            // Every name not listed above, such as "Japanese", maps to en-US.
                            case "English":
                            default:
                                currentLanguage = "en-US";
                                break;
                        }
                        
                        UnityEngine.Debug.Log($"[AutoLootMod] UI语言设置为: {currentLanguage}");
                        // Returning here skips the warning and the default assignment below, which
                        // only run when the type or property is not found.
                        return;
                    }
                }
                
                // 2. 如果获取失败，使用默认英语
                UnityEngine.Debug.LogWarning("[AutoLootMod] 无法检测游戏语言，使用默认英语");
                // The en-US default is applied in both the reflection-miss path and the exception
                // path, so currentLanguage is always set when the constructor finishes.
                currentLanguage = "en-US";
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"[AutoLootMod] 语言检测失败: {ex.Message}");
                currentLanguage = "en-US";
            }
        }

        /// <summary>
        /// 初始化翻译字典
        /// </summary>
        private void InitializeTranslations()
        {
            translations = new Dictionary<string, Dictionary<string, string>>();
            
            // 加载所有支持的语言文件
            string localizationDir = System.IO.Path.Combine(modPath, "Localization");
            
            // These are the three codes the language switch can produce, and the only ones
            // LoadBuiltInTranslations recognises.
            string[] supportedLanguages = { "zh-CN", "en-US", "zh-TW" };
            
            foreach (string lang in supportedLanguages)
            {
                string filePath = System.IO.Path.Combine(localizationDir, lang + ".json");
                
                try
                {
                    if (File.Exists(filePath))
                    {
                        string json = File.ReadAllText(filePath);
                        // A file that parses to null, or to an empty object, fails the check
                        // below. That language then gets no table at all, not even the built-in
                        // one, and Get falls back for it.
                        Dictionary<string, string> langData = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                        
                        if (langData != null && langData.Count > 0)
                        {
                            // A table loaded from a file fully replaces any built-in table for
                            // that language. The two are never merged.
                            translations[lang] = langData;
                            UnityEngine.Debug.Log($"[AutoLootMod] 成功加载 {lang} 翻译文件，共 {langData.Count} 条");
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning($"[AutoLootMod] 翻译文件不存在: {filePath}，使用内置翻译");
                        // The built-in tables hold only six window and button keys, so every other
                        // key falls through to zh-CN or to the key itself.
                        LoadBuiltInTranslations(lang);
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError($"[AutoLootMod] 加载 {lang} 翻译文件失败: {ex.Message}，使用内置翻译");
                    // An exception from reading or parsing also triggers the built-in table, so a
                    // malformed file behaves like a missing one.
                    LoadBuiltInTranslations(lang);
                }
            }
        }

        /// <summary>
        /// 加载内置基础翻译（备用方案）
        /// </summary>
        private void LoadBuiltInTranslations(string lang)
        {
            if (lang == "zh-CN")
            {
                translations["zh-CN"] = new Dictionary<string, string>
                {
                    { "WindowTitle", "自动拾取 MOD 设置" },
                    { "TabBasicSettings", "基本设置" },
                    { "TabItemFilter", "物品过滤" },
                    { "TabAdvancedSettings", "高级设置" },
                    { "BtnSaveConfig", "保存配置" },
                    { "BtnClose", "关闭" }
                };
            }
            else if (lang == "en-US")
            {
                translations["en-US"] = new Dictionary<string, string>
                {
                    { "WindowTitle", "Auto Loot MOD Settings" },
                    { "TabBasicSettings", "Basic Settings" },
                    { "TabItemFilter", "Item Filter" },
                    { "TabAdvancedSettings", "Advanced Settings" },
                    { "BtnSaveConfig", "Save Config" },
                    { "BtnClose", "Close" }
                };
            }
            else if (lang == "zh-TW")
            {
                translations["zh-TW"] = new Dictionary<string, string>
                {
                    { "WindowTitle", "自動拾取 MOD 設定" },
                    { "TabBasicSettings", "基本設定" },
                    { "TabItemFilter", "物品過濾" },
                    { "TabAdvancedSettings", "高級設定" },
                    { "BtnSaveConfig", "保存配置" },
                    { "BtnClose", "關閉" }
                };
            }
        }

        /// <summary>
        /// 翻译文本
        /// </summary>
        /// <param name="key">翻译键值</param>
        /// <param name="args">格式化参数</param>
        /// <returns>翻译后的文本</returns>
        public string Get(string key, params object[] args)
        {
            try
            {
                // A FormatException from string.Format, for example a text with "{1}" but only one
                // argument, is swallowed here, and the lookup continues with the zh-CN fallback.
                if (translations.ContainsKey(currentLanguage) && 
                    translations[currentLanguage].ContainsKey(key))
                {
                    string text = translations[currentLanguage][key];
                    
                    if (args != null && args.Length > 0)
                    {
                        return string.Format(text, args);
                    }
                    
                    return text;
                }
            }
            catch
            {
            }
            
            // 回退到中文
            if (currentLanguage != "zh-CN" && 
                translations.ContainsKey("zh-CN") && 
                translations["zh-CN"].ContainsKey(key))
            {
                // For example, with en-US active and "BtnClose" missing from the en-US table but
                // present in zh-CN, this returns "关闭". Formatting here is outside any try, so a
                // format error in this branch propagates to the caller.
                string text = translations["zh-CN"][key];
                
                if (args != null && args.Length > 0)
                {
                    return string.Format(text, args);
                }
                
                return text;
            }
            
            // When no table holds the key, the raw key is returned. For example,
            // Get("WindowTitle") returns "WindowTitle", so a missing entry shows up as its key in
            // the UI.
            return key;
        }
    }
}
