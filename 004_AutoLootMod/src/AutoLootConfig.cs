/*
 * Holds the auto-loot mod's settings as one object for Newtonsoft.Json, with every default set by
 * a property initializer, so a JSON file that leaves out a property keeps that default.
 * KeyCodeConverter writes both hotkeys as KeyCode member names and parses them back ignoring case.
 * FilterModeConverter, a plain StringEnumConverter, writes FilterMode by name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace AutoLootMod
{
    [System.Serializable]
    public class AutoLootConfig
    {
        public bool Enabled { get; set; } = true;
        [JsonConverter(typeof(FilterModeConverter))]
        public FilterMode FilterMode { get; set; } = FilterMode.Loose;
        public bool SimplifiedMode { get; set; } = false; // 新增简化模式
        public int SimplifiedMaxValue { get; set; } = 10000; // 简化模式最大价值
        public int SimplifiedMinValue { get; set; } = 0;     // 简化模式最小价值
        
        // Whitelist behavior configuration
        public bool WhitelistIgnoresOtherFilters { get; set; } = true; // 白名单物品是否忽略其他过滤条件
        
        // UI 快捷键设置
        [JsonConverter(typeof(KeyCodeConverter))]
        public KeyCode ToggleKey { get; set; } = KeyCode.F9; // 主开关切换键
        
        /// <summary>
        /// Uses the same converter as ToggleKey, so an unreadable name in the file loads as F6 here
        /// too, not as the F11 initializer value.
        /// </summary>
        [JsonConverter(typeof(KeyCodeConverter))]
        public KeyCode UIKey { get; set; } = KeyCode.F11; // UI显示切换键
        
        // UI 缩放设置
        public float UIScale { get; set; } = 1.0f; // UI缩放比例
        
        public bool AutoPickupAmmo { get; set; } = true;
        public bool AutoPickupMedical { get; set; } = true;
        public bool AutoPickupArmor { get; set; } = true;
        public bool AutoPickupWeapons { get; set; } = false; // 武器类物品（枪械、近战武器等）
        public bool AutoPickupConsumables { get; set; } = true;
        public bool AutoPickupValuableItems { get; set; } = true;
        public bool AutoPickupQuestItems { get; set; } = false; // 任务物品设置
        public bool AutoPickupUnregisteredKeys { get; set; } = true; // 未注册的钥匙
        public bool AutoPickupConsumableKeys { get; set; } = true; // 消耗性钥匙 (如密码卡等一次性使用的钥匙)
        public bool AutoStoreKeysInKeyring { get; set; } = true; // 是否将获得的钥匙放入钥匙环
        public bool AutoPickupBlueprints { get; set; } = true; // 是否拾取所有蓝图物品
        public bool AutoPickupMoney { get; set; } = true; // 是否拾取所有货币
        
        public int MinWeaponValue { get; set; } = 0; // 武器类物品最小价值
        public int MinArmorValue { get; set; } = 0; // 护甲类最小价值
        public int MinValuableItemValue { get; set; } = 0; // 贵重物品最小价值
        
        public int MaxItemValue { get; set; } = 10000; // 最大物品价值限制
        
        // Whitelist and blacklist
        public List<int> WhitelistedItemTypeIDs { get; set; } = new List<int>();
        /// <summary>
        /// This list and the whitelist above start empty, so a file without these keys leaves empty
        /// lists rather than null; an explicit null in the JSON still sets null.
        /// </summary>
        public List<int> BlacklistedItemTypeIDs { get; set; } = new List<int>();
        
        // Ammo settings
        public int MinAmmoQuality { get; set; } = 0;
        
        // Ammo caliber blacklist (weapon caliber types to exclude from ammo pickup)
        public List<string> AmmoCaliberBlacklist { get; set; } = new List<string>();
        
        // Maximum value limit
        public bool EnableMaxValueLimit { get; set; } = false;
        
        // Custom pickup list by tags
        public List<string> CustomPickupTags { get; set; } = new List<string>();
        
        public bool EnableDebugLog { get; set; } = false;
        
        // Weapon unloading configuration
        public bool UnloadGunsWithTargetAmmo { get; set; } = true; // 如果是玩家当前主手枪械，且弹药是目标物品使用的弹药类型，则将枪里的子弹全部卸载到目标弹药里。
    }
    
    /// <summary>
    /// KeyCode转换器，支持Newtonsoft.Json序列化KeyCode
    /// </summary>
    public class KeyCodeConverter : JsonConverter<KeyCode>
    {
        public override KeyCode ReadJson(JsonReader reader, System.Type objectType, KeyCode existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Reader.Value is cast straight to string. A JSON null becomes null, which TryParse
            // rejects, while a numeric token is boxed as a long, so the cast throws
            // InvalidCastException.
            var stringValue = (string)reader.Value;
            // Case is ignored, so "f9" reads as F9. A digit string is also accepted by
            // Enum.TryParse and yields that numeric KeyCode.
            if (System.Enum.TryParse<KeyCode>(stringValue, true, out var result))
            {
                return result;
            }
            // Any text that fails to parse becomes F6 for every KeyCode property, whatever that
            // property's initializer says.
            return KeyCode.F6; // 默认值
        }

        public override void WriteJson(JsonWriter writer, KeyCode value, JsonSerializer serializer)
        {
            // Writes the member name, so F9 is saved as "F9", which ReadJson parses back.
            writer.WriteValue(value.ToString());
        }
    }
    
    /// <summary>
    /// FilterMode转换器：按名称保存，读取时接受名称或数字
    /// </summary>
    public class FilterModeConverter : Newtonsoft.Json.Converters.StringEnumConverter
    {
    }
    
    /// <summary>
    /// Members carry implicit values Strict = 0, Loose = 1 and Hybrid = 2. A numeric FilterMode in
    /// the JSON maps by these, so reordering the members changes what stored numbers mean.
    /// </summary>
    public enum FilterMode
    {
        Strict,
        Loose,
        Hybrid
    }
}
