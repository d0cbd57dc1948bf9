/*
 * Adds a crafting formula at runtime through the formula collection singleton. It reads the
 * private list by reflection, appends a CraftingFormula built from the arguments, and then sets
 * the private _entries_ReadOnly field to null. A null tags argument becomes the single tag
 * WorkBenchAdvanced. By default the formula is unlocked, not hidden in the index and not locked in
 * the demo.
 */
using Duckov.Economy;
using System.Collections.Generic;
using System.Reflection;

namespace vanillaStorageExtend
{
    public static class TelnelorDuckovTools
    {
        public static void AddCraftingFormula(string formulaId, long money, (int itemId, long amount)[] costItems, int resultItemId, int resultItemAmount, string[] tags = null, string requirePerk = "", bool unlockByDefault = true, bool hideInIndex = false, bool lockInDemo = false)
        {
            // 获取配方集合实例
            var collection = CraftingFormulaCollection.Instance;

            // 反射获取私有 list 字段
            var listField = typeof(CraftingFormulaCollection).GetField("list", BindingFlags.Instance | BindingFlags.NonPublic);
            // The new formula is appended to this same list object, so it sits alongside the
            // collection's existing formulas.
            var list = (List<CraftingFormula>)listField.GetValue(collection);

            // 创建新配方
            CraftingFormula newFormula = new CraftingFormula
            {
                id = formulaId,
                unlockByDefault = unlockByDefault,
                cost = new Cost
                {
                    money = money,
                    items = new Cost.ItemEntry[costItems.Length]
                },
                result = new CraftingFormula.ItemEntry
                {
                    id = resultItemId,
                    amount = resultItemAmount
                },
                requirePerk = requirePerk,
                tags = tags ?? new[] { "WorkBenchAdvanced" },
                hideInIndex = hideInIndex,
                lockInDemo = lockInDemo
            };

            // 填充消耗物品
            for (int i = 0; i < costItems.Length; i++)
            {
                // Each (itemId, amount) tuple becomes one Cost.ItemEntry at the same index; e.g.
                // seven tuples fill the seven-element items array allocated above.
                newFormula.cost.items[i] = new Duckov.Economy.Cost.ItemEntry
                {
                    id = costItems[i].itemId,
                    amount = costItems[i].amount
                };
            }

            // 添加到列表
            list.Add(newFormula);

            // 清空 _entries 缓存，让游戏下次重建
            var entriesField = typeof(CraftingFormulaCollection).GetField("_entries_ReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);
            entriesField.SetValue(collection, null);
        }
    }
}
