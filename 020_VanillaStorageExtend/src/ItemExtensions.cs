/*
 * Reflection helpers that read or write a non-public instance field of Item by name. When no field
 * has that name, they log a warning and return false or null.
 */
using System.Reflection;
using ItemStatsSystem;
using ItemStatsSystem.Items;
using UnityEngine;

public static class ItemExtensions
{
    public static bool SetPrivateField(this Item item, string fieldName, object value)
    {
        // The lookup uses typeof(Item), not item.GetType(), so a private field declared only on a
        // subclass is not found.
        var field = typeof(Item).GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
        if (field != null)
        {
            field.SetValue(item, value);
            return true;
        }
        Debug.LogWarning($"[ItemExtensions] 未找到字段 '{fieldName}'，可能结构已变");
        return false;
    }

    // 可选：加一个获取私有字段的方法
    public static object GetPrivateField(this Item item, string fieldName)
    {
        var field = typeof(Item).GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
        if (field != null)
        {
            return field.GetValue(item);
        }
        Debug.LogWarning($"[ItemExtensions] 未找到字段 '{fieldName}'");
        return null;
    }
}
