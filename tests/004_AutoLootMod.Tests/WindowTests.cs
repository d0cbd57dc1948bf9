/*
 * Drives the AutoLootMod settings window through GUI input hooks: SetInput hands a value to the
 * control drawn with a given label (index picks among controls sharing it), a step draws the next
 * frame, and drawnTexts holds the texts drawn in that frame. Each test starts a Game, optionally
 * fills the item catalogue, opens the window with its hotkey, then checks what the window shows
 * and what the config file holds. Reading the file back as AutoLootConfig means only saved changes
 * are visible, so tests click a save before asserting.
 */
using System;
using System.IO;
using System.Linq;
using AutoLootMod;
using ItemStatsSystem;
using Newtonsoft.Json;
using SodaCraft.Localizations;
using UnityEngine;
using Xunit;
using static Game;

public class WindowTests
{
	private static void Click(string name, int index = 0) => Set(name, true, index);

	/// <summary>
	/// The value is queued for the labelled control, and one step lets the window consume it in
	/// that frame.
	/// </summary>
	private static void Set(string name, object value, int index = 0)
	{
		GUI.SetInput(name, value, index);
		EngineLoop.Step();
	}

	private static bool Shows(string text) => GUI.drawnTexts.Contains(text);

	/// <summary>
	/// Reads the file, not the window's working copy, so unsaved edits do not show here.
	/// </summary>
	private static AutoLootConfig Saved(Game game) => JsonConvert.DeserializeObject<AutoLootConfig>(game.Config);

	/// <summary>Starts the game in English with this catalogue and saved config and opens the window (drawn from the next frame).</summary>
	private static Game Open(Func<Item[]> catalogue = null, string config = null)
	{
		// English makes the labels match the literal strings the tests look for.
		LocalizationManager.SetLanguage(SystemLanguage.English);
		var game = new Game(config);
		// A fresh catalogue gets one entry per prefab, keyed by its type ID; the Item Filter tab
		// lists from it.
		ItemAssetsCollection.Instance = new ItemAssetsCollection();
		ItemAssetsCollection.Instance.entries.AddRange((catalogue?.Invoke() ?? new Item[0]).Select(p => new ItemAssetsCollection.Entry { typeID = p.TypeID, prefab = p }));
		game.Press(KeyCode.F11);
		// The window draws from the frame after the key press, hence the second step.
		EngineLoop.Step();
		return game;
	}

	private static Item Prefab(int id, string name, int value, string tag, string caliber = null)
	{
		Item item = NewItem(id, value, tag);
		item.DisplayName = name;
		if (caliber != null)
		{
			item.Constants.SetString("Caliber", caliber);
		}
		return item;
	}

	[Fact]
	public void HotkeysOpenTheWindowOnceAndClosingWithChangesAsksToSave()
	{
		var game = Open();
		Assert.True(Shows("Auto Loot MOD Settings"));
		// F11 again with no changes closes at once and nothing is drawn.
		game.Press(KeyCode.F11);
		Assert.Empty(GUI.drawnTexts);
		// Ctrl+Alt+L opens the same window; only one AutoLootUI may exist afterwards.
		Input.SetKey(KeyCode.LeftControl, true);
		Input.SetKey(KeyCode.RightAlt, true);
		game.Press(KeyCode.L);
		Input.SetKey(KeyCode.LeftControl, false);
		Input.SetKey(KeyCode.RightAlt, false);
		Assert.True(Shows("Auto Loot MOD Settings"));
		Assert.Single(UnityEngine.Object.FindObjectsOfType<AutoLootUI>());

		Set("Pick up weapons", true);
		// With an unsaved change, closing asks first and the file stays unchanged until Save and
		// Close; one more frame removes the window.
		game.Press(KeyCode.F11);
		Assert.True(Shows("You have unsaved changes. Save them?"));
		Assert.False(Saved(game).AutoPickupWeapons);
		Click("Save and Close");
		EngineLoop.Step();
		Assert.True(Saved(game).AutoPickupWeapons);
		Assert.Empty(GUI.drawnTexts);
	}

	[Fact]
	public void BasicSettingsChangeTheConfigAndSaveWritesIt()
	{
		var game = Open();
		Set("Pick up weapons", true);
		Set("Enable Auto Loot", false);
		// The first "Input:" field is the minimum weapon value; index 2 is the armor one.
		Set("Input:", "500");
		Click("Save Config");
		Assert.True(Shows("Min weapon value: 500"));
		AutoLootConfig saved = Saved(game);
		Assert.True(saved.AutoPickupWeapons);
		Assert.False(saved.Enabled);
		Assert.Equal(500, saved.MinWeaponValue);
	}

	[Fact]
	public void AfterChangeTheNextKeyBecomesTheHotkey_EscapeCancels_TheOtherHotkeyIsRefused()
	{
		var game = Open();
		Click("Change");
		game.Press(KeyCode.F5);
		Assert.True(Shows("Toggle key: F5"));
		// The UI key's Change button is the second one; F5 is refused there because it is now the
		// toggle key, so the window keeps waiting.
		Click("Change", 1);
		game.Press(KeyCode.F5);
		Assert.True(Shows("UI key: F11"));
		Assert.True(Shows("Press any key..."));
		// Escape cancels the capture, so the later F6 is not taken as a hotkey.
		game.Press(KeyCode.Escape);
		game.Press(KeyCode.F6);
		Assert.True(Shows("UI key: F11"));
		Assert.False(Shows("Press any key..."));
	}

	[Fact]
	public void ItemFilterTabSearchesSortsPagesAndKeepsTheListsApart()
	{
		// 21 junk items plus three named ones give 24 across two pages, with the Rifle on the
		// second.
		var game = Open(() => Enumerable.Range(200, 21).Select(i => Prefab(i, "Junk" + i, 1, "Junk"))
			.Append(Prefab(101, "Bandage", 50, "Medical")).Append(Prefab(102, "Pistol", 300, "Gun")).Append(Prefab(103, "Rifle", 900, "Gun")).ToArray());
		Click("Item Filter");
		Assert.True(Shows("Total: 24") && Shows("Page 1/2"));
		Click(">");
		Assert.True(Shows("Rifle") && !Shows("Bandage"));
		// Search matches names, type IDs and tags: "pist" and "103" find one item each, "gun"
		// finds two.
		Set("Search:", "pist");
		Assert.True(Shows("Shown: 1") && Shows("Pistol"));
		Set("Search:", "103");
		Assert.True(Shows("Shown: 1") && Shows("Rifle"));
		Set("Search:", "gun");
		Assert.True(Shows("Shown: 2"));
		Set("Sort:", 2);
		Assert.True(GUI.drawnTexts.IndexOf("Rifle") < GUI.drawnTexts.IndexOf("Pistol"));
		Click("Clear");
		// Type 3 narrows the cleared list to the single Medical item.
		Set("Type:", 3);
		Assert.True(Shows("Shown: 1") && Shows("Bandage"));
		// Blacklisting a whitelisted item moves it, so the saved lists never share an ID.
		Click("W");
		EngineLoop.Step();
		Assert.True(Shows("Whitelist: 1"));
		Click("B");
		Click("Save Config");
		Assert.Empty(Saved(game).WhitelistedItemTypeIDs);
		Assert.Equal(new[] { 101 }, Saved(game).BlacklistedItemTypeIDs);
	}

	[Fact]
	public void AdvancedTabSetsModeRulesKeyringCalibersAndTags()
	{
		// Text fields get a value without a step; the following click's frame consumes it.
		var game = Open(() => new[] { Prefab(104, "9mm round", 5, "Bullet", "9mm") });
		Click("Advanced Settings");
		Set("Mode:", 0);
		Set("Whitelisted items ignore the other filters", false);
		Set("Store keys in the keyring", false);
		GUI.SetInput("Add caliber:", "7.62");
		Click("Add to blacklist");
		// After adding 7.62, clicking the scanned 9mm and then Remove, the saved blacklist holds
		// only 9mm.
		Click("9mm");
		Click("Remove");
		GUI.SetInput("Add tag:", "Gem");
		Click("Add");
		Click("Save Config");
		AutoLootConfig saved = Saved(game);
		Assert.Equal(AutoLootMod.FilterMode.Strict, saved.FilterMode);
		Assert.False(saved.WhitelistIgnoresOtherFilters);
		Assert.False(saved.AutoStoreKeysInKeyring);
		Assert.Equal(new[] { "9mm" }, saved.AmmoCaliberBlacklist);
		Assert.Equal(new[] { "Gem" }, saved.CustomPickupTags);
	}

	[Fact]
	public void AScannedCaliberIsBlacklistedWhenTheSavedConfigHasNoCaliberList()
	{
		// A saved null list still lets a scanned caliber be blacklisted; the window creates the
		// list.
		var game = Open(() => new[] { Prefab(104, "9mm round", 5, "Bullet", "9mm") }, "{\"AmmoCaliberBlacklist\":null}");
		Click("Advanced Settings");
		Click("9mm");
		Click("Save Config");
		Assert.Equal(new[] { "9mm" }, Saved(game).AmmoCaliberBlacklist);
	}

	[Fact]
	public void ExportImportClipboardResetAndDesktop_TheWindowKeepsTheConfigInForce()
	{
		var game = Open();
		Click("Advanced Settings");
		// The export is a copy of the saved file, written in the mod's folder.
		Click("Export Config");
		Assert.Equal(game.Config, File.ReadAllText(Path.Combine(game.Dir, "AutoLootConfig_Export.json")));

		File.WriteAllText(Path.Combine(game.Dir, "in.json"), "{\"MinWeaponValue\":700}");
		GUI.SetInput("Import file:", "in.json");
		// The file name resolves in the mod's folder, and the import is saved at once; the basic
		// tab then shows the new value.
		Click("Import Config");
		Assert.Equal(700, Saved(game).MinWeaponValue);
		Click("Basic Settings");
		Assert.True(Shows("Min weapon value: 700") && Shows("700"));
		Set("Pick up weapons", true);
		Click("Save Config");
		Assert.True(Saved(game).AutoPickupWeapons);

		Click("Advanced Settings");
		Click("Copy to Clipboard");
		Assert.Equal(game.Config, GUIUtility.systemCopyBuffer);
		// Clipboard import replaces the working config; Save and Close writes it.
		GUIUtility.systemCopyBuffer = "{\"MinArmorValue\":300}";
		Click("Import from Clipboard");
		Click("Save and Close");
		Assert.Equal(300, Saved(game).MinArmorValue);
		Click("Basic Settings");
		Assert.True(Shows("Min armor value: 300") && Shows("Pick up weapons"));

		Click("Advanced Settings");
		// Reset brings MinArmorValue back to 0, and the basic tab shows the reset values.
		Click("Reset to Defaults");
		Click("Save and Close");
		Assert.Equal(0, Saved(game).MinArmorValue);
		Click("Basic Settings");
		Assert.True(Shows("Min armor value: 0"));
		Set("Input:", "40", 2);
		Click("Save Config");
		Assert.Equal(40, Saved(game).MinArmorValue);

		string home = Environment.GetEnvironmentVariable("HOME");
		// HOME points at the temporary folder so the desktop export lands there; the finally block
		// restores it.
		Environment.SetEnvironmentVariable("HOME", game.Dir);
		try
		{
			Directory.CreateDirectory(Path.Combine(game.Dir, "Desktop"));
			Click("Advanced Settings");
			Click("Export to Desktop");
			string file = Assert.Single(Directory.GetFiles(Path.Combine(game.Dir, "Desktop"), "AutoLootConfig_*.json"));
			Assert.Equal(game.Config, File.ReadAllText(file));
		}
		finally
		{
			Environment.SetEnvironmentVariable("HOME", home);
		}
	}

	[Fact]
	public void TheGameLanguagePicksTheTextsAndAChangeSwitchesThem()
	{
		// Simplified Chinese picks the Chinese texts; each language change takes effect on the
		// next frame.
		LocalizationManager.SetLanguage(SystemLanguage.Chinese);
		var game = new Game();
		game.Press(KeyCode.F11);
		EngineLoop.Step();
		Assert.True(Shows("自动拾取 MOD 设置") && Shows("基本设置") && Shows("启用自动拾取"));
		LocalizationManager.SetLanguage(SystemLanguage.ChineseTraditional);
		EngineLoop.Step();
		// One label stays in the Simplified Chinese text after the switch to Traditional Chinese.
		Assert.True(Shows("自動拾取 MOD 設定") && Shows("基本設定") && Shows("启用自动拾取"));
		// Japanese has no texts of its own and falls back to English.
		LocalizationManager.SetLanguage(SystemLanguage.Japanese);
		EngineLoop.Step();
		Assert.True(Shows("Auto Loot MOD Settings") && Shows("Basic Settings") && Shows("Enable Auto Loot"));

		var bare = new Game();
		// Without the language files the title still comes out in English, but other labels show
		// their raw keys.
		Directory.Delete(Path.Combine(bare.Dir, "Localization"), true);
		bare.Press(KeyCode.F11);
		EngineLoop.Step();
		Assert.True(Shows("Auto Loot MOD Settings") && Shows("EnableAutoLoot"));
	}
}
