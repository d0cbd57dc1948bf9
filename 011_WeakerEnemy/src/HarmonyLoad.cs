/*
 * Loads the 0Harmony.dll embedded as a resource in this assembly into memory and returns it as a
 * loaded assembly.
 */
using System.IO;
using System.Reflection;

namespace WeakerEnemy;

public class HarmonyLoad
{
    public static Assembly Load0Harmony()
    {
        var assembly = Assembly.GetExecutingAssembly();
        // Embedded resource names are namespace-prefixed, giving WeakerEnemy.0Harmony.dll.
        var dllFullName = typeof(HarmonyLoad).Namespace + ".0Harmony.dll";
        using (var stream = assembly.GetManifestResourceStream(dllFullName))
        {
            using (var ms = new MemoryStream())
            {
                stream?.CopyTo(ms);
                return Assembly.Load(ms.ToArray());
            }
        }
    }
}
