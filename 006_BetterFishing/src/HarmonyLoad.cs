/*
 * Loads the 0Harmony.dll embedded under this class's namespace straight from its bytes, so it
 * needs no separate file on disk.
 */
using System;
using System.IO;
using System.Reflection;

namespace BetterFishing;

public class HarmonyLoad
{
    public static Assembly Load0Harmony()
    {
        Assembly executingAssembly = Assembly.GetExecutingAssembly();
        string? nameSpace = typeof(HarmonyLoad).Namespace;

        using Stream? dataStream = executingAssembly.GetManifestResourceStream(nameSpace + ".0Harmony.dll");
        using MemoryStream ms = new MemoryStream();
        // A missing resource gives a null stream and leaves the buffer empty.
        dataStream?.CopyTo(ms);
        return Assembly.Load(ms.ToArray());
    }
}
