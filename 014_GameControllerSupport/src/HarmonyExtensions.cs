using HarmonyLib;

namespace GameControllerSupport
{
    /// <summary>
    /// Lib.Harmony 2.4.3 has no Harmony.UnpatchSelf; this gives Deinit that call. It removes only
    /// the patches made under this instance's ID.
    /// </summary>
    internal static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
