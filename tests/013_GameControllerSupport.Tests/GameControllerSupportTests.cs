/*
 * Tests the GameControllerSupport bootstrapper, its Harmony patches, its settings and its tooltip
 * price text. Activating the mod makes the bootstrapper load a core DLL from the test folder,
 * start its systems and patch ten methods. Patched lists the methods owned by the mod's Harmony
 * id, so each test can see what is patched after activation or unload. Dispose deactivates the mod
 * so the next test starts unpatched. Settings are compared as whole JSON strings and through their
 * PlayerPrefs keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Duckov.Modding;
using Duckov.UI;
using Duckov.Utilities;
using GameControllerSupport.Config;
using GameControllerSupport.Core;
using GameControllerSupport.UI;
using HarmonyLib;
using ItemStatsSystem;
using TMPro;
using UnityEngine;
using Xunit;

public sealed class GameControllerSupportTests : IDisposable
{
	/// <summary>Everything logged since the process began: the core's systems start once per process.</summary>
	private static readonly StringWriter ProcessLog = new StringWriter();

	/// <summary>
	/// Runs when the test assembly loads, before any test, so Console output from systems started
	/// by whichever test comes first is still captured. Synchronized serializes writes from several
	/// threads.
	/// </summary>
	[ModuleInitializer]
	internal static void CaptureConsole() => Console.SetOut(TextWriter.Synchronized(ProcessLog));

	private readonly List<string> _log = new List<string>();
	private ModBehaviour _mod;

	public GameControllerSupportTests()
	{
		EngineLoop.Reset();
		Application.logMessageReceived += (text, _, _) => _log.Add(text);
	}

	public void Dispose() => ModLoader.Deactivate(_mod);

	/// <summary>
	/// Names each method that has a patch owned by the mod's Harmony id as Type.Method, sorted so
	/// the list compares in a fixed order.
	/// </summary>
	private static string[] Patched() =>
		Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains("com.jalmebex.GameControllerSupport"))
			.Select(m => $"{m.DeclaringType.Name}.{m.Name}").OrderBy(n => n).ToArray();

	/// <summary>
	/// Serializes the whole settings object, so two results are equal only when every serialized
	/// field matches.
	/// </summary>
	private static string Settings() => JsonUtility.ToJson(GamepadSettingsManager.Instance.Settings);

	[Fact]
	public void StartUpLoadsTheCoreFromTheModFolderStartsItsSystemsAndPatchesTheTenTargets()
	{
		_mod = ModTest.Activate("GameControllerSupport");

		Assert.Contains("[Bootstrapper] Invoking CoreModEntry.Init()...", _log);
		// A missing MonoMod.Core.dll is logged, yet the load still goes on to succeed.
		Assert.Contains(_log, l => l.StartsWith("[Bootstrapper] Dependency not found: ") && l.EndsWith("MonoMod.Core.dll"));
		Assert.Contains("[Bootstrapper] GameControllerSupport loaded successfully!", _log);
		foreach (string system in new[] { "GamepadInputManager", "GamepadAimController", "GamepadGameplayBridge", "UIGamepadInputManager", "FocusManager", "ButtonIconManager" })
		{
			// Looked for in ProcessLog, not _log, because these systems write to Console and start
			// once per process.
			Assert.Contains($"[{system}] Initialized", ProcessLog.ToString());
		}
		Assert.Contains("[GamepadMouseEmulator] Initialized - Using UGUI EventSystem", ProcessLog.ToString());
		Assert.Contains("[GameControllerSupport] Patched 10 methods:", _log);
		Assert.Contains("[GameControllerSupport]   - SceneLoader.LoadScene", _log);
		Assert.Equal(new[]
		{
			"CharacterInputControl.Update", "InputManager.SetAimInputUsingMouse", "MainMenu.Awake", "SceneLoader.LoadScene",
			"Title.Start", "Title.StartTask", "UIPanel.Close", "UIPanel.Open", "View.OnClose", "View.OnOpen",
		}, Patched());
	}

	[Fact]
	public void WithoutTheCoreDllTheBootstrapperLogsItAndPatchesNothing()
	{
		string core = Path.Combine(AppContext.BaseDirectory, "GameControllerSupportCore.dll");
		// Moved aside for this test and moved back in finally, even if activation throws, so later
		// tests still find the core.
		File.Move(core, core + ".off");
		try
		{
			_mod = ModTest.Activate("GameControllerSupport");
		}
		finally
		{
			File.Move(core + ".off", core);
		}

		Assert.Contains("[Bootstrapper] Core DLL not found: " + core, _log);
		Assert.DoesNotContain(_log, l => l.Contains("Invoking CoreModEntry.Init()"));
		Assert.Empty(Patched());
	}

	[Fact]
	public void UnloadSavesTheSettingsAndRemovesThePatches()
	{
		_mod = ModTest.Activate("GameControllerSupport");
		Assert.Equal(10, Patched().Length);
		int saves = PlayerPrefs.SaveCount;

		ModLoader.Deactivate(_mod);

		// Unloading wrote PlayerPrefs at least once more and kept the current values.
		Assert.True(PlayerPrefs.SaveCount > saves);
		Assert.Equal(300f, PlayerPrefs.GetFloat("Gamepad_Sensitivity"));
		Assert.Equal(1, PlayerPrefs.GetInt("GamepadMouse_Enabled"));
		Assert.Empty(Patched());
		Assert.Contains("[GameControllerSupport] Game Controller Support Mod unloaded", _log);
	}

	[Fact]
	public void SettingsLoadTheirDefaultsClampAndSaveAndResetOrDeleteToTheSameDefaults()
	{
		_mod = ModTest.Activate("GameControllerSupport");
		GamepadSettingsManager manager = GamepadSettingsManager.Instance;
		manager.LoadAll();
		string fresh = Settings();

		Assert.Equal(300f, GamepadAimController.BaseSensitivity);
		Assert.Equal(150f, GamepadAimController.ADSSensitivity);
		Assert.Equal(800f, GamepadMouseEmulator.MouseSpeed);
		Assert.Equal(2f, GamepadMouseEmulator.ScrollSpeed);
		Assert.Equal(0.6f, manager.Settings.UINavigation.NavigationThreshold);

		int saves = PlayerPrefs.SaveCount;
		GamepadAimController.BaseSensitivity = 2000f;
		// 2000 is stored clamped to 1000, and exactly one save follows the change.
		Assert.Equal(1000f, PlayerPrefs.GetFloat("Gamepad_Sensitivity"));
		Assert.Equal(saves + 1, PlayerPrefs.SaveCount);

		GamepadMouseEmulator.EnableScrollEmulation = false;
		Assert.Equal(0, PlayerPrefs.GetInt("GamepadMouse_ScrollEnabled", -1));
		manager.LoadAll();
		// The scroll flag survives a reload from PlayerPrefs.
		Assert.False(GamepadMouseEmulator.EnableScrollEmulation);

		manager.ResetToDefaults();
		Assert.Equal(fresh, Settings());
		// Reset writes the defaults back to PlayerPrefs as well as to memory.
		Assert.Equal(2f, PlayerPrefs.GetFloat("GamepadMouse_ScrollSpeed"));

		GamepadMouseEmulator.MouseSpeed = 1500f;
		manager.DeleteAll();
		Assert.Equal(fresh, Settings());
		// DeleteAll drops the keys and puts the in-memory settings back to defaults, so a reload
		// afterwards also reads defaults.
		Assert.False(PlayerPrefs.HasKey("GamepadMouse_Speed"));
		manager.LoadAll();
		Assert.Equal(fresh, Settings());
	}

	[Fact]
	public void ItemTooltipsShowThePriceInOneReusedCloneThatGoesOnUnload()
	{
		_mod = ModTest.Activate("GameControllerSupport");
		TextMeshProUGUI template = GameplayDataSettings.UIStyle.TemplateTextUGUI;
		// The template is scaled to 2 so that the clone's scale of one shows the scale is reset
		// after copying.
		template.transform.localScale = new Vector3(2f, 2f, 2f);
		Item item = new GameObject("Item").AddComponent<Item>();
		item.Value = 250;
		ItemHoveringUI first = new GameObject("Tooltip").AddComponent<ItemHoveringUI>();
		ItemHoveringUI second = new GameObject("Tooltip2").AddComponent<ItemHoveringUI>();

		first.SetupItem(item);
		TextMeshProUGUI clone = first.LayoutParent.GetComponentInChildren<TextMeshProUGUI>();
		Assert.Equal("$250", clone.text);
		Assert.Equal(Vector3.one, clone.transform.localScale);
		Assert.NotSame(template, clone);

		second.SetupItem(item);
		// Only the template and one clone exist, so the second tooltip reuses the clone and moves
		// it out of the first tooltip's layout.
		Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().Length);
		Assert.Same(second.LayoutParent, clone.transform.parent);
		Assert.Equal(0, first.LayoutParent.childCount);

		_mod.enabled = false;
		first.SetupItem(item);
		// With the mod disabled, the hook adds no price text.
		Assert.Equal(0, first.LayoutParent.childCount);

		GameObject cloneObject = clone.gameObject;
		ModLoader.Deactivate(_mod);
		// Unity's == null is true for a destroyed object, so the clone is gone while the template
		// survives.
		Assert.True(cloneObject == null);
		Assert.Equal(0, second.LayoutParent.childCount);
		Assert.True(template != null);
	}
}
