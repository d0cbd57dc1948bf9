// Stand-in for the game's mod loader (Duckov.Modding): the mod base class and the part that activates and deactivates a mod DLL.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Duckov.Modding
{
	public partial class ModInfo
	{
		public string path;
		public string name;
	}

	public partial class ModBehaviour : MonoBehaviour
	{
		public ModInfo info;

		protected virtual void OnAfterSetup()
		{
		}

		protected virtual void OnBeforeDeactivate()
		{
		}

		internal void Setup(ModInfo modInfo)
		{
			info = modInfo;
			OnAfterSetup();
		}

		internal void BeforeDeactivate() => OnBeforeDeactivate();
	}

	/// <summary>The game's loader part: loads a mod DLL, creates its ModBehaviour on a new GameObject, and later removes it.</summary>
	public static partial class ModLoader
	{
		static ModLoader()
		{
			// As in the game's runtime, a reference resolves to an assembly already loaded under that name
			// (such as the 0Harmony a mod loads from its own resource).
			AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
				AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == new AssemblyName(e.Name).Name);
		}

		public static ModBehaviour Activate(string dllPath)
		{
			string fullPath = Path.GetFullPath(dllPath);
			Assembly assembly = Assembly.LoadFrom(fullPath);
			string ns = assembly.GetName().Name;
			Type[] candidates = assembly.GetTypes()
				.Where(t => t.Name == "ModBehaviour" && typeof(ModBehaviour).IsAssignableFrom(t) && !t.IsAbstract)
				.ToArray();
			Type type = candidates.FirstOrDefault(t => t.Namespace == ns) ?? candidates.FirstOrDefault()
				?? throw new InvalidOperationException($"No ModBehaviour in {fullPath}");
			var go = new GameObject(type.FullName);
			var mod = (ModBehaviour)go.AddComponent(type);
			mod.Setup(new ModInfo { path = Path.GetDirectoryName(fullPath), name = ns });
			return mod;
		}

		public static void Deactivate(ModBehaviour mod)
		{
			if (mod == null)
			{
				return;
			}
			mod.BeforeDeactivate();
			UnityEngine.Object.Destroy(mod.gameObject);
		}
	}
}
