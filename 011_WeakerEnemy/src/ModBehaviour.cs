using HarmonyLib;

namespace WeakerEnemy;

public class ModBehaviour : Duckov.Modding.ModBehaviour
{
    public static float strength;

    private void OnEnable()
    {
        HarmonyLoad.Load0Harmony();
    }

    private void Start()
    {
        var harmony = new Harmony("WeakerEnemy");
        harmony.PatchAll();
        // 1 leaves enemies as they are.
        strength = LoadData.LoadDataFromFile(1f);
    }
}
