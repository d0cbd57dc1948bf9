/*
 * Builds a food table by scanning item ids one by one, then serialises it. AnalyzeAllItems walks
 * ids from 1 to MAX_ITEM_ID, counts those with valid metadata and awaits CheckItemForFood for
 * each. CheckItemForFood instantiates the item, reads its FoodDrink values and any poison buff,
 * records a FoodData and destroys the instance. ExportToText and ExportToJson render the resulting
 * FoodDatabaseExport, and SaveToFile writes it under the game's data folder. The list and counter
 * are instance state that each scan resets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Cysharp.Threading.Tasks;
using Duckov.Buffs;
using Duckov.ItemUsage;
using ItemStatsSystem;
using UnityEngine;

namespace GameControllerSupportCore.Tools
{
    /// <summary>
    /// 食物数据
    /// </summary>
    [Serializable]
    public class FoodData
    {
        /// <summary>
        /// The fields are public because JsonUtility serialises only public or [SerializeField]
        /// fields of [Serializable] types.
        /// </summary>
        public int id;
        public string name;
        public float energyValue;
        public float waterValue;
        public float useDurability;
        public bool hasPoisonBuff;
        /// <summary>
        /// This holds the raw chance copied from AddBuff, and ToString formats it with P0, so 0.25
        /// prints as a whole percentage of 25.
        /// </summary>
        public float poisonChance;
        public string poisonBuffName;

        public override string ToString()
        {
            string result = $"[{id}] {name}\n";
            result += $"  能量: {energyValue}, 水分: {waterValue}";
            // Durability appears in the text only when it is positive, while zero or negative
            // values still go into the JSON.
            if (useDurability > 0)
                result += $", 耐久消耗: {useDurability}";
            
            if (hasPoisonBuff)
                result += $"\n  ⚠️ 中毒风险: {poisonChance:P0} ({poisonBuffName})";
            
            return result;
        }
    }

    /// <summary>
    /// 导出数据包
    /// </summary>
    [Serializable]
    public class FoodDatabaseExport
    {
        /// <summary>
        /// This counts every id with valid metadata, food or not, and foodCount is the subset that
        /// had a FoodDrink.
        /// </summary>
        public int totalItems;
        public int foodCount;
        public FoodData[] foods;
        public string exportTime;
    }

    /// <summary>
    /// 物品数据库分析器
    /// 通过扫描物品ID范围，提取食物相关信息
    /// </summary>
    public class ItemDatabaseAnalyzer
    {
        // 扫描范围（可根据游戏实际情况调整）
        private const int MAX_ITEM_ID = 100000;
        private const int CHECK_INTERVAL = 100; // 每检查100个物品输出一次日志

        private List<FoodData> foodList = new List<FoodData>();
        private int totalValidItems = 0;

        /// <summary>
        /// 分析所有物品，提取食物信息
        /// </summary>
        public async UniTask<FoodDatabaseExport> AnalyzeAllItems()
        {
            Debug.Log("[ItemDatabaseAnalyzer] 开始扫描物品数据库...");
            foodList.Clear();
            totalValidItems = 0;

            for (int id = 1; id <= MAX_ITEM_ID; id++)
            {
                try
                {
                    var meta = ItemAssetsCollection.GetMetaData(id);
                    // Metadata with a non-positive id is treated as no item and is neither counted
                    // nor instantiated.
                    if (meta.id > 0) // 跳过无效物品
                    {
                        totalValidItems++;

                        // 尝试实例化物品并检查FoodDrink组件
                        await CheckItemForFood(id, meta);

                        // 进度日志
                        if (totalValidItems % CHECK_INTERVAL == 0)
                        {
                            Debug.Log($"[ItemDatabaseAnalyzer] 进度: 已检查 {totalValidItems} 个物品, 找到 {foodList.Count} 个食物");
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // CheckItemForFood catches its own errors, so this catch mainly sees failures
                    // from the metadata lookup. Only ids that are multiples of 1000 are logged,
                    // and the rest are dropped silently.
                    if (id % 1000 == 0) // 只在每1000个物品时输出错误
                    {
                        Debug.LogWarning($"[ItemDatabaseAnalyzer] ID {id} 检查时出错: {ex.Message}");
                    }
                }

                // 每个CHECK_INTERVAL让出一点时间，避免阻塞主线程
                if (id % CHECK_INTERVAL == 0)
                {
                    // The yield is counted on ids regardless of validity, so the full range yields
                    // 1000 times and frames can render during the scan.
                    await UniTask.Yield();
                }
            }

            Debug.Log($"[ItemDatabaseAnalyzer] 扫描完成! 总物品数: {totalValidItems}, 食物数: {foodList.Count}");

            return new FoodDatabaseExport
            {
                totalItems = totalValidItems,
                foodCount = foodList.Count,
                foods = foodList.ToArray(),
                exportTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
        }

        /// <summary>
        /// 检查单个物品是否为食物
        /// </summary>
        private async UniTask CheckItemForFood(int id, ItemMetaData meta)
        {
            try
            {
                var item = await ItemAssetsCollection.InstantiateAsync(id);
                
                if (item != null)
                {
                    var foodDrink = item.GetComponent<FoodDrink>();
                    if (foodDrink != null)
                    {
                        var foodData = new FoodData
                        {
                            id = id,
                            name = meta.DisplayName,
                            energyValue = foodDrink.energyValue,
                            waterValue = foodDrink.waterValue,
                            useDurability = foodDrink.UseDurability
                        };

                        // 检查中毒Buff
                        var addBuff = item.GetComponent<AddBuff>();
                        // Only the first AddBuff component is checked, and only a buff with the
                        // Poison exclusive tag marks the food. Any other buff leaves the poison
                        // fields at their defaults.
                        if (addBuff != null && addBuff.buffPrefab != null)
                        {
                            var buff = addBuff.buffPrefab;
                            // ExclusiveTag 5 表示 Poison 类型
                            if (buff.ExclusiveTag == Buff.BuffExclusiveTags.Poison)
                            {
                                foodData.hasPoisonBuff = true;
                                foodData.poisonChance = addBuff.chance;
                                foodData.poisonBuffName = buff.DisplayName;
                            }
                        }

                        foodList.Add(foodData);
                        Debug.Log($"[ItemDatabaseAnalyzer] 发现食物: {foodData}");
                    }

                    // The instance is destroyed whether or not it was food, so scanned items do
                    // not pile up in the scene.
                    UnityEngine.Object.Destroy(item.gameObject);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"[ItemDatabaseAnalyzer] 检查物品 {id} ({meta.DisplayName}) 失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 导出为文本格式
        /// </summary>
        public static string ExportToText(FoodDatabaseExport export)
        {
            StringBuilder sb = new StringBuilder();
            // PadRight(60, '=') turns the one-character string into a 60-character separator line.
            sb.AppendLine("=".PadRight(60, '='));
            sb.AppendLine("游戏食物数据库");
            sb.AppendLine("=".PadRight(60, '='));
            sb.AppendLine($"导出时间: {export.exportTime}");
            sb.AppendLine($"总物品数: {export.totalItems}");
            sb.AppendLine($"食物数量: {export.foodCount}");
            sb.AppendLine("=".PadRight(60, '='));
            sb.AppendLine();

            // A null or empty foods array still produces the header and footer, just with no
            // entries.
            if (export.foods != null && export.foods.Length > 0)
            {
                foreach (var food in export.foods)
                {
                    sb.AppendLine(food.ToString());
                    sb.AppendLine();
                }
            }

            sb.AppendLine("=".PadRight(60, '='));
            sb.AppendLine("导出完成");
            sb.AppendLine("=".PadRight(60, '='));

            return sb.ToString();
        }

        /// <summary>
        /// 导出为JSON格式
        /// </summary>
        public static string ExportToJson(FoodDatabaseExport export)
        {
            // The output is pretty-printed, and the nested FoodData entries serialise because that
            // class is [Serializable].
            return JsonUtility.ToJson(export, true);
        }

        /// <summary>
        /// 保存到文件
        /// </summary>
        public static void SaveToFile(string content, string filename)
        {
            try
            {
                // Files go to Mods/GameControllerSupport under Application.dataPath, which is
                // created on first use. An existing file with the same name is overwritten.
                string path = Path.Combine(Application.dataPath, "Mods", "GameControllerSupport");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                string filePath = Path.Combine(path, filename);
                File.WriteAllText(filePath, content, Encoding.UTF8);
                Debug.Log($"[ItemDatabaseAnalyzer] 文件已保存: {filePath}");
            }
            catch (System.Exception ex)
            {
                // The failure is logged and passed on, so the caller reports a failed export.
                Debug.LogError($"[ItemDatabaseAnalyzer] 保存文件失败: {ex.Message}");
                throw;
            }
        }
    }
}
