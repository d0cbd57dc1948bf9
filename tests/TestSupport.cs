// Shared by every test project: activates a mod through the game's loader, from the test's output folder.
using System;
using System.IO;
using Duckov.Modding;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class ModTest
{
	public static ModBehaviour Activate(string assemblyName) =>
		ModLoader.Activate(Path.Combine(AppContext.BaseDirectory, assemblyName + ".dll"));
}
