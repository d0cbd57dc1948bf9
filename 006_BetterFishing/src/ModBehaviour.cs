using System.Collections.Generic;
using HarmonyLib;

namespace BetterFishing;

public class ModBehaviour : Duckov.Modding.ModBehaviour
{
    public static Dictionary<string, float>? data;

    private void OnEnable()
    {
        HarmonyLoad.Load0Harmony();
    }

    private void Start()
    {
        Harmony harmony = new Harmony("BetterFishing");
        harmony.PatchAll();
        data = LoadData.LoadDataFromFile();
    }
}
