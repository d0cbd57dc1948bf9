/*
 * Applies the assembly's Harmony patches when the mod is enabled and removes them, by the same id,
 * when it is disabled.
 */
using HarmonyLib;
using Duckov.Modding;

namespace InstantBuildingUpgrade
{
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        private Harmony harmony;

        private void OnEnable()
        {
            harmony = new Harmony("MivoVan.InstantBuildingUpgrade");
            harmony.PatchAll();
        }

        private void OnDisable()
        {
            // The null check covers a disable that arrives before any enable.
            harmony?.UnpatchAll("MivoVan.InstantBuildingUpgrade");
        }
    }
}
