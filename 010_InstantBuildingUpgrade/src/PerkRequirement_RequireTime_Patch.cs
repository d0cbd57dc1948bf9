/*
 * Makes every perk requirement report a fixed one-second required time in place of its own value.
 */
using Duckov.PerkTrees;
using HarmonyLib;
using System;

namespace InstantBuildingUpgrade
{
    /// <summary>
    /// Targets the RequireTime property's getter through its accessor name.
    /// </summary>
    [HarmonyPatch(typeof(PerkRequirement), "get_RequireTime")]
    public static class PerkRequirement_RequireTime_Patch
    {
        static bool Prefix(ref TimeSpan __result)
        {
            // 设为1秒
            __result = TimeSpan.FromTicks(TimeSpan.TicksPerSecond); // 1秒

            return false; // 跳过原方法
        }
    }
}
