/*
 * Loads MonoMod and Harmony assemblies from the mod's own folder when the behaviour wakes, then
 * loads a core assembly and calls its public static Init by reflection. OnDestroy calls Deinit on
 * the same type, and the stored entry type is the only link between the two. While enabled, it
 * also listens for item hover setup and places one reused text element showing the item's total
 * raw value into the hover layout.
 */
using System;
using System.IO;
using System.Reflection;
using Duckov.Modding;
using UnityEngine;

namespace GameControllerSupport
{
	/// <summary>
	/// Bootstrapper ModBehaviour that loads the core DLL at runtime
	/// </summary>
	public class ModBehaviour : Duckov.Modding.ModBehaviour
	{
		private Assembly? _coreAssembly;
		/// <summary>
		/// Stays null whenever Awake stops early or throws, which makes OnDestroy skip Deinit.
		/// </summary>
		private Type? _coreEntryType;
		
		private TMPro.TextMeshProUGUI? _text = null;
		/// <summary>
		/// Created on first access by cloning the game's template text. The same instance is then
		/// reparented on every hover instead of being recreated.
		/// </summary>
		private TMPro.TextMeshProUGUI Text
		{
			get
			{
				if (_text == null)
				{
					_text = UnityEngine.Object.Instantiate(Duckov.Utilities.GameplayDataSettings.UIStyle.TemplateTextUGUI);
				}
				return _text;
			}
		}

		void Awake()
		{
			try
			{
				Debug.Log("[Bootstrapper] Starting DLL loading...");
				
				// Get the directory where this Bootstrapper DLL is located
				string? modDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
				Debug.Log("[Bootstrapper] Mod directory: " + modDirectory);

				// MonoMod dependencies first (load in correct order)
				LoadDependency(modDirectory, "MonoMod.Backports.dll");
				LoadDependency(modDirectory, "MonoMod.ILHelpers.dll");
				LoadDependency(modDirectory, "MonoMod.Utils.dll");
				LoadDependency(modDirectory, "MonoMod.Core.dll");
				LoadDependency(modDirectory, "MonoMod.Iced.dll");
				LoadDependency(modDirectory, "MonoMod.RuntimeDetour.dll");
				LoadDependency(modDirectory, "0Harmony.dll");

				
				// Then load the core library
				string corePath = Path.Combine(modDirectory, "GameControllerSupportCore.dll");
				// A missing core file ends Awake without an exception, leaving _coreEntryType
				// null.
				if (!File.Exists(corePath))
				{
					Debug.LogError("[Bootstrapper] Core DLL not found: " + corePath);
					return;
				}
				
				Debug.Log("[Bootstrapper] Loading core DLL: " + corePath);
				_coreAssembly = Assembly.LoadFrom(corePath);
				
				// Find and invoke the entry point
				_coreEntryType = _coreAssembly.GetType("GameControllerSupport.CoreModEntry");
				if (_coreEntryType == null)
				{
					Debug.LogError("[Bootstrapper] CoreModEntry type not found!");
					return;
				}
				
				// Invoke with no arguments needs a parameterless Init. A mismatch or an ambiguous
				// overload throws, and the outer catch logs it.
				MethodInfo? initMethod = _coreEntryType.GetMethod("Init", BindingFlags.Public | BindingFlags.Static);
				if (initMethod == null)
				{
					Debug.LogError("[Bootstrapper] Init method not found!");
					return;
				}
				
				Debug.Log("[Bootstrapper] Invoking CoreModEntry.Init()...");
				initMethod.Invoke(null, null);
				
				Debug.Log("[Bootstrapper] GameControllerSupport loaded successfully!");
			}
			catch (Exception e)
			{
				Debug.LogError($"[Bootstrapper] Failed to load: {e}");
			}
		}
		
		void OnDestroy()
		{
			// The text was instantiated here, so its GameObject is destroyed here too.
			if(_text!=null)
				UnityEngine.Object.Destroy(_text.gameObject);
			try
			{
				if (_coreEntryType != null)
				{
					MethodInfo? deinitMethod = _coreEntryType.GetMethod("Deinit", BindingFlags.Public | BindingFlags.Static);
					// A missing Deinit is silently skipped.
					deinitMethod?.Invoke(null, null);
				}
			}
			catch (Exception e)
			{
				Debug.LogError($"[Bootstrapper] Failed to deinit: {e}");
			}
		}

        void OnEnable()
        {
            // Paired with the unsubscribe in OnDisable, so the handler never runs while this
            // behaviour is disabled.
            Duckov.UI.ItemHoveringUI.onSetupItem += OnSetupItemHoveringUI;
        }


        void OnDisable()
        {
            Duckov.UI.ItemHoveringUI.onSetupItem -= OnSetupItemHoveringUI;
        }

        private void OnSetupItemHoveringUI(Duckov.UI.ItemHoveringUI uiInstance, ItemStatsSystem.Item item)
        {
            Text.transform.SetParent(uiInstance.LayoutParent);
			Text.transform.localScale = Vector3.one;
			// The first "$" is a literal, so a value of 150 displays as "$150".
			Text.text = $"${item.GetTotalRawValue()}";
        }

        /// <summary>
        /// A missing file only warns and a failed load logs just the message, so neither stops the
        /// remaining loads.
        /// </summary>
        private void LoadDependency(string directory, string dllName)
		{
			string path = Path.Combine(directory, dllName);
			if (!File.Exists(path))
			{
				Debug.LogWarning("[Bootstrapper] Dependency not found: " + path);
				return;
			}

			try
			{
				Assembly.LoadFrom(path);
				Debug.Log("[Bootstrapper] Loaded: " + dllName);
			}
			catch (Exception e)
			{
				Debug.LogError($"[Bootstrapper] Failed to load {dllName}: {e.Message}");
			}
		}
	}
}
