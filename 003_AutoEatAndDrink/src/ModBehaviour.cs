/*
 * Once per second, checks the main character's energy and water. When either is below its
 * threshold, it picks one inventory item to consume, applies the item's values, uses up one unit
 * and shows a popup. OnEnable fills the Lang message table and may override the three static
 * settings from a config.ini file. The nested helper methods index Lang and read those settings,
 * so OnEnable must have run before they log or show text. The Update timer calls CheckPlayerStats,
 * which calls TryEat and then TryDrink. Both of those get each item's values from
 * GetFoodDrinkValues.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Reflection;
using UnityEngine;



namespace AutoEatAndDrink
{
    /// <summary>
    /// All state is static except the check timer, so settings loaded by one instance are seen by
    /// the helper for every caller.
    /// </summary>
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        /// <summary>
        /// Energy below this starts TryEat. In TryDrink it also raises the penalty factor for
        /// drinks that cost energy from 0.8 to 2.0.
        /// </summary>
        static float EnergyThreshold = 40f;
        /// <summary>
        /// Water below this starts TryDrink. In TryEat it raises the penalty factor for foods that
        /// cost water from 0.8 to 2.0.
        /// </summary>
        static float ThirstThreshold = 40f;
        /// <summary>
        /// An item whose Value is strictly greater than this is skipped and logged. An item worth
        /// exactly this amount can still be used.
        /// </summary>
        static float MaxItemValue = 1000f;


        public static class AutoEatDrinkHelper
        {


            /// <summary>
            /// A FoodDrink component takes priority over everything else. Without one, the values
            /// are the sum of the Restore and Change stats. For example, EnergyRestore 30 plus
            /// ThirstChange -10 gives energy 30 and water -10. A null item gives 0 and 0.
            /// </summary>
            private static void GetFoodDrinkValues(
            ItemStatsSystem.Item item,
            out float energy,
            out float water)
            {
                energy = 0f;
                water = 0f;

                // 1️⃣ 带 FoodDrink 组件（Cipher、食堂）
                var fd = item != null ? item.GetComponent<Duckov.ItemUsage.FoodDrink>() : null;
                // Returning here means an item's stats are ignored whenever it has a FoodDrink
                // component.
                if (fd != null)
                {
                    energy = fd.energyValue;
                    water = fd.waterValue;
                    return;
                }

                // 2️⃣ Stat 系统（罐头 / 咖啡 / 格林达）
                var energyRestore = item != null ? item.GetStat("EnergyRestore") : null;
                var waterRestore = item != null ? item.GetStat("ThirstRestore") : null;

                var energyChange = item != null ? item.GetStat("EnergyChange") : null;
                var waterChange = item != null ? item.GetStat("ThirstChange") : null;

                // A stat the item lacks adds nothing, so an item with none of the four stats
                // scores 0 and 0.
                if (energyRestore != null)
                    energy += energyRestore.Value;

                if (waterRestore != null)
                    water += waterRestore.Value;

                if (energyChange != null)
                    energy += energyChange.Value;

                if (waterChange != null)
                    water += waterChange.Value;
            }


            /// <summary>
            /// Scores every Food-tagged item and consumes the best one. A stackable item loses one
            /// from its StackCount; any other item is removed from the inventory. Returns false
            /// when nothing qualifies.
            /// </summary>
            public static bool TryEat(CharacterMainControl player)
            {
                var inv = player != null ? player.CharacterItem?.Inventory : null;
                // A null player, missing inventory or empty inventory ends the method before any
                // scoring.
                if (inv == null || inv.IsEmpty())
                    return false;

                ItemStatsSystem.Item bestFood = null;
                float bestScore = float.NegativeInfinity;
                float energyGain = 0f, waterGain = 0f;

                // The threshold and the water level are read once, so every candidate is scored
                // against the same state.
                float precomputedThreshold = ModBehaviour.ThirstThreshold; // 预计算阈值
                float currentWater = player.CurrentWater;

                foreach (var item in inv)
                {
                    if (item == null) continue;
                    if (!item.Tags.Contains("Food")) continue;

                    // The price check runs before the values are read, so an expensive item is
                    // logged even if it restores no energy.
                    if (item.Value > ModBehaviour.MaxItemValue)
                    {
                        Debug.Log(string.Format(Lang["SkipExpensive"], item.DisplayName, item.Value));
                        continue;
                    }

                    // Only items that restore positive energy go on to be scored.
                    GetFoodDrinkValues(item, out float eat, out float drink);

                    if (eat <= 0f)
                        continue;

                    // 如果食物能回能量 或 会带来水分变化（失水/加水）才算有效
                    if (Mathf.Approximately(eat, 0f) && Mathf.Approximately(drink, 0f)) continue;

                    // ===============================
                    // 🔥 核心差异：喝剧烈失水
                    // ===============================
                    // precomputedThreshold 使用预先缓存的值
                    float thirstFactor = currentWater < precomputedThreshold ? 2.0f : 0.8f;

                    // Only a water loss is penalized; a food that also adds water gets no bonus.
                    // Example: energy 30 and water -10 with low water gives 10 × 2.0 = 20, for a
                    // score of 10. With water at or above the threshold the penalty is 8, for a
                    // score of 22.
                    float thirstPenalty =
                        drink < 0f
                            ? -drink * thirstFactor
                            : 0f;

                    float score =
                        eat
                        - thirstPenalty
                        ;

                    // Strict comparison means that on a tie, the item found first in the inventory
                    // wins.
                    if (score > bestScore)
                    {
                        bestScore = score;
                        bestFood = item;

                        energyGain = eat;
                        waterGain = drink;
                    }

                }

                // No positive-energy item within the price limit was found.
                if (bestFood == null)
                    return false;

                // 应用
                player.CurrentEnergy = Mathf.Clamp(
                    player.CurrentEnergy + energyGain,
                    0f,
                    player.MaxEnergy);

                // Both stats are clamped to between 0 and their maximum, so a food that drains
                // water can bring it down to 0 at the lowest.
                player.CurrentWater = Mathf.Clamp(
                    player.CurrentWater + waterGain,
                    0f,
                    player.MaxWater);


                // 扣除物品
                if (bestFood.Stackable)
                    bestFood.StackCount -= 1;
                else
                    inv.RemoveItem(bestFood);


                // =============================
                // 显示
                // =============================
                string energyText = energyGain.ToString(
                    "+0;-0;0",
                    CultureInfo.InvariantCulture);

                // The "+0;-0;0" format rounds to a whole number with an explicit sign. For
                // example, 29.6 shows as "+30", -5 as "-5" and 0 as "0".
                string text = string.Format(
                    CultureInfo.InvariantCulture,
                    Lang["Eat"],
                    bestFood.DisplayName,
                    energyText);

                // The popup always appears on CharacterMainControl.Main, whatever player was
                // passed in.
                CharacterMainControl.Main.PopText(text);

                Debug.Log(
                    $"[AutoEatAndDrink] 吃掉 {bestFood.DisplayName}, 能量{energyGain:+0;-0;0}, 水分{waterGain:+0;-0;0}"
                );


                return true;
            }


            /// <summary>
            /// Mirrors TryEat with the roles swapped. It picks among Drink-tagged items with
            /// positive water and subtracts a penalty only for energy loss.
            /// </summary>
            public static bool TryDrink(CharacterMainControl player)
            {
                var inv = player != null ? player.CharacterItem?.Inventory : null;

                if (inv == null || inv.IsEmpty())
                    return false;

                ItemStatsSystem.Item bestDrink = null;
                float bestScore = float.NegativeInfinity;

                float energyGain = 0f;
                float waterGain = 0f;

                // Because CheckPlayerStats runs TryEat first, this energy already includes
                // anything eaten in the same check.
                float precomputedEnergyThreshold = ModBehaviour.EnergyThreshold; // 运行时更新
                float currentEnergy = player.CurrentEnergy;

                foreach (var item in inv)
                {

                    if (item == null) continue;
                    if (!item.Tags.Contains("Drink")) continue;

                    if (item.Value > ModBehaviour.MaxItemValue)
                    {
                        Debug.Log(string.Format(Lang["SkipExpensive"], item.DisplayName, item.Value));
                        continue;
                    }

                    GetFoodDrinkValues(item, out float energy, out float drink);

                    // 水都没有的，跳过
                    if (drink <= 0f)
                        continue;

                    // 判断是否带来变化（水变化或能量变化）
                    if (Mathf.Approximately(energy, 0f) && Mathf.Approximately(drink, 0f)) continue;

                    // ===============================
                    // 🔥 核心差异：能量流失惩罚
                    // ===============================
                    // precomputedEnergyThreshold 使用预先缓存的值
                    float energyFactor =
                        currentEnergy < precomputedEnergyThreshold
                        ? 2.0f
                        : 0.8f;

                    // Example: water 20 and energy -5 while energy is below its threshold gives 5
                    // × 2.0 = 10, for a score of 10. Otherwise the score is 20 - 4 = 16.
                    float energyPenalty =
                        energy < 0f
                        ? -energy * energyFactor
                        : 0f;

                    float score =
                        drink
                        - energyPenalty
                        ;

                    if (score > bestScore)
                    {
                        bestScore = score;

                        bestDrink = item;

                        energyGain = energy;
                        waterGain = drink;
                    }

                }

                if (bestDrink == null)
                    return false;

                // 应用
                player.CurrentWater = Mathf.Clamp(
                    player.CurrentWater + waterGain,
                    0f,
                    player.MaxWater);

                // Each stat is clamped on its own, so the order of these two updates does not
                // change the result.
                player.CurrentEnergy = Mathf.Clamp(
                    player.CurrentEnergy + energyGain,
                    0f,
                    player.MaxEnergy);

                // 扣除物品
                if (bestDrink.Stackable)
                    bestDrink.StackCount -= 1;
                else
                    inv.RemoveItem(bestDrink);


                // =============================
                // 显示
                // =============================
                string waterText = waterGain.ToString(
                    "+0;-0;0",
                    CultureInfo.InvariantCulture);

                string text = string.Format(
                    CultureInfo.InvariantCulture,
                    Lang["Drink"],
                    bestDrink.DisplayName,
                    waterText);

                // Shows the rounded water change using the "Drink" template chosen in OnEnable.
                CharacterMainControl.Main.PopText(text);

                Debug.Log(
                    $"[AutoEatAndDrink] 喝掉 {bestDrink.DisplayName}, 水分{waterGain:+0;-0;0}, 能量{energyGain:+0;-0;0}"
                );


                return true;
            }
        }




        // =============================
        // Awake：模组启动时
        // =============================
        static bool isChinese = false;
        /// <summary>
        /// Filled by OnEnable. Indexing a key before then throws, and any exception raised while
        /// formatting a message propagates to the caller.
        /// </summary>
        static Dictionary<string, string> Lang = new Dictionary<string, string>();

        /// <summary>
        /// Only logs. Language and config setup happen in OnEnable.
        /// </summary>
        void Awake()
        {


            Debug.Log("[AutoEatAndDrink] Loaded!");
        }



        /// <summary>
        /// Builds the message table, then reads the optional config. The config step runs second
        /// because its log lines index Lang.
        /// </summary>
        void OnEnable()
        {
            // 初始化语言表（基于 Application.systemLanguage）
            try
            {
                // Simplified, Traditional and generic Chinese all select the Chinese strings;
                // every other language gets English.
                isChinese = Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseTraditional;
                if (isChinese)
                {
                    Lang["Loaded"] = "[自动吃喝] 已加载！";
                    Lang["Enabled"] = "[自动吃喝] 已启用";
                    Lang["ConfigLoaded"] = "[自动吃喝] 配置加载完毕: 能量={0}, 口渴={1}";
                    Lang["ConfigMissing"] = "[自动吃喝] 未找到配置文件，将使用默认值。路径: {0}";
                    Lang["Error"] = "[自动吃喝] 读取配置时出错: {0}";
                    Lang["Drink"] = "自动饮用 {0}，水分{1}";
                    Lang["Eat"] = "自动食用 {0}，能量{1}";
                    Lang["SkipExpensive"] = "[自动吃喝] 跳过昂贵物品: {0} (价值 {1})";
                    Lang["LangLoad"]= "[自动吃喝]多语言加载成功";
                }
                else
                {
                    Lang["Loaded"] = "[AutoEatAndDrink] Loaded!";
                    Lang["Enabled"] = "[AutoEatAndDrink] Enabled";
                    Lang["ConfigLoaded"] = "[AutoEatAndDrink] Config loaded: Energy={0}, Thirst={1}";
                    Lang["ConfigMissing"] = "[AutoEatAndDrink] Config file not found, using defaults. Path: {0}";
                    Lang["Error"] = "[AutoEatAndDrink] Error reading config: {0}";
                    Lang["Drink"] = "Auto drank {0}, Water {1}";
                    Lang["Eat"] = "Auto ate {0}, Energy {1}";
                    Lang["SkipExpensive"] = "[AutoEatAndDrink] Skipped expensive item: {0} (Value {1})";
                    Lang["LangLoad"]= "[AutoEatAndDrink] Multilingual loading successful";

                }
                Debug.Log(Lang["LangLoad"]);
            }
            catch (Exception ex)
            {
                Debug.Log("[AutoEatAndDrink] Language init error: " + ex.Message);
            }

            try
            {
                // The config file is looked for in the same folder as the mod's assembly.
                string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string configPath = Path.Combine(dir, "config.ini");
                
                if (File.Exists(configPath))
                {
                    string[] lines = File.ReadAllLines(configPath);

                    foreach (string line in lines)
                    {
                        
                        // The key must start at the very beginning of the line, in any letter
                        // case. A leading space stops it from matching, and a later matching line
                        // overrides an earlier one.
                        if (line.StartsWith("EnergyThreshold=", StringComparison.OrdinalIgnoreCase))
                        {
                            // Split('=')[1] takes only the text between the first and second '='.
                            // If TryParse fails, the threshold keeps its current value.
                            if (float.TryParse(line.Split('=')[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float energy)) EnergyThreshold = energy;
                        }

                        if (line.StartsWith("ThirstThreshold=", StringComparison.OrdinalIgnoreCase))
                        {
                            // Parsing uses the invariant culture, so a decimal value must use '.'
                            // (for example 35.5).
                            if (float.TryParse(line.Split('=')[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float thirst)) ThirstThreshold = thirst;
                        }

                        if (line.StartsWith("MaxItemValue=", StringComparison.OrdinalIgnoreCase))
                        {
                            // The new value applies to the next check, because TryEat and TryDrink
                            // read the static field each time they run.
                            if (float.TryParse(line.Split('=')[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float maxValue)) MaxItemValue = maxValue;
                        }
                    }

                    // Only the two thresholds are printed; MaxItemValue is not part of this
                    // message.
                    Debug.Log(string.Format(Lang["ConfigLoaded"], EnergyThreshold, ThirstThreshold));
                }
                else
                {
                    Debug.Log(string.Format(Lang["ConfigMissing"], configPath));
                }
            }
            catch(Exception ex)
            {
                // The whole exception, including its type and stack trace, is formatted into the
                // message, not just its text.
                Debug.Log(string.Format(Lang["Error"], ex));
            }


            Debug.Log(string.Format(Lang["Enabled"]));
            // Calling Update here only adds one frame's deltaTime to the timer. A check runs now
            // only if the timer already reaches the interval.
            Update();
        }


        void OnDisable()
        {
            Debug.Log("[AutoEatAndDrink] Disabled");
       }



        void OnDestroy()
        {
            Debug.Log("[AutoEatAndDrink] Unloaded");
        }

        // =============================
        // Update：轮询检查
        // =============================
        private float checkTimer = 0f;
        /// <summary>
        /// One second, measured in scaled game time through Time.deltaTime.
        /// </summary>
        private const float CheckInterval = 1f;

        /// <summary>
        /// The timer is reset to zero rather than reduced by the interval, so time beyond one
        /// second is dropped. For example, a 1.3 s frame starts the next wait from 0.
        /// </summary>
        void Update()
        {
            checkTimer += Time.deltaTime;

            if (checkTimer < CheckInterval)
                return;

            checkTimer = 0f;

            CheckPlayerStats();
        }

        // =============================
        // 核心逻辑
        // =============================
        void CheckPlayerStats()
        {
            var main = CharacterMainControl.Main;

            // No checks run while there is no main character, no health component, or the
            // character is dead.
            if (main == null || main.Health == null || main.Health.IsDead)
                return;

            float energy = main.CurrentEnergy;
            float water = main.CurrentWater;

            // These two logs are written on every check, about once per second.
            Debug.Log($"[AutoEatAndDrink] 当前能量: {energy}, 水分: {water}");
            Debug.Log($"[AutoEatAndDrink] 当前阈值: {EnergyThreshold}, 水分: {ThirstThreshold}, 金钱: {MaxItemValue}");
            // Both branches can run in one check. The water test below uses the water value read
            // before eating, even if the food changed it.
            if (energy < EnergyThreshold)
            {
                AutoEatDrinkHelper.TryEat(CharacterMainControl.Main);
            }

            if (water < ThirstThreshold)
            {
                AutoEatDrinkHelper.TryDrink(CharacterMainControl.Main);

            }

        }

    }

}
