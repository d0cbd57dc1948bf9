using UnityEngine;

namespace GameControllerSupport.UI
{
    /// <summary>
    /// Button prompt icons. Only start-up is part of the mod so far; no icon is drawn yet.
    /// </summary>
    public static class ButtonIconManager
    {
        private static bool isInitialized = false;

        public static void Initialize()
        {
            if (isInitialized) return;

            isInitialized = true;
            Debug.Log("[ButtonIconManager] Initialized");
        }
    }
}
