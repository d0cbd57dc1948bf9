/*
 * Tests MoreTotem, which adds gem slots to items by type ID. A hotkey clones an item's first slot
 * and saves the new count in PlayerPrefs. Saved counts are then applied to items reached through
 * level setup, character creation, SetItem, deserialization, storage and waking. Each test seeds
 * PlayerPrefs, activates the mod and checks slot keys, GemCount and TotemCount, and log lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Duckov.Modding;
using Duckov.Utilities;
using ItemStatsSystem;
using ItemStatsSystem.Items;
using UnityEngine;
using Xunit;

public class MoreTotemTests : IDisposable
{
	private readonly List<string> _logs = new List<string>();
	private ModBehaviour _mod;

	public MoreTotemTests()
	{
		EngineLoop.Reset();
		Application.logMessageReceived += (text, stack, type) => _logs.Add(text);
	}

	public void Dispose() => ModLoader.Deactivate(_mod);

	private void Activate() => _mod = ModTest.Activate("MoreTotem");

	/// <summary>
	/// PlayerPrefs key holding the saved gem count for one type ID.
	/// </summary>
	private static string GemsKey(int typeId) => "MoreTotem.Gems.ItemStatsSystem.Item#" + typeId;

	/// <summary>An item whose slot collection sits on a child object named "Slots".</summary>
	private static Item MakeItem(int typeId, params string[] slotKeys)
	{
		var item = new GameObject("Item" + typeId).AddComponent<Item>();
		item.TypeID = typeId;
		var slots = new GameObject("Slots");
		slots.transform.SetParent(item.transform);
		item.Slots = slots.AddComponent<SlotCollection>();
		foreach (string key in slotKeys)
		{
			item.Slots.Add(new Slot(key));
		}
		return item;
	}

	private static string[] Keys(Item item) => item.Slots.list.Select(s => s.Key).ToArray();

	[Fact]
	public void HotkeyAddsAGemSlotClonedFromTheFirstAndSavesTheCount()
	{
		Item item = MakeItem(1255, "gem", "helmet");
		Slot gem = item.Slots.list[0];
		gem.SlotIcon = new Sprite();
		gem.requireTags.Add(Tag.Make("Gem"));
		gem.excludeTags.Add(Tag.Make("Cursed"));
		int heard = 0;
		gem.onSlotContentChanged += s => heard++;
		CharacterMainControl.Main = new GameObject("Player").AddComponent<CharacterMainControl>();
		CharacterMainControl.Main.CharacterItem = item;
		Activate();

		// Ctrl is held alone for a frame; then Alt is added, F8 is pressed and two frames run.
		Input.SetKey(KeyCode.LeftControl, true);
		EngineLoop.Step();
		Input.SetKey(KeyCode.LeftAlt, true);
		Input.PressKey(KeyCode.F8);
		EngineLoop.Step();
		EngineLoop.Step();

		// gem1 is appended after helmet and copies the first slot's icon and tags into the same
		// collection; the first slot's listener fires once, and the saved count is 2.
		Assert.Equal(new[] { "gem", "helmet", "gem1" }, Keys(item));
		Slot added = item.Slots.GetSlot("gem1");
		Assert.Same(gem.SlotIcon, added.SlotIcon);
		Assert.Equal(gem.requireTags, added.requireTags);
		Assert.Equal(gem.excludeTags, added.excludeTags);
		Assert.Same(item.Slots, added.Collection);
		Assert.Equal(1, heard);
		Assert.Equal(2, PlayerPrefs.GetInt(GemsKey(1255)));
		Assert.Equal("gem", PlayerPrefs.GetString("MoreTotem.GemKeyPrefix.ItemStatsSystem.Item#1255"));
		Assert.Equal(2, item.Variables.GetInt("GemCount"));
	}

	[Theory]
	[InlineData("LevelManager.InitLevel")]
	[InlineData("CharacterCreator.CreateCharacter")]
	public void SavedCountsGrowEveryMatchingCollectionBeforeLevelOrCharacterSetUp(string trigger)
	{
		// Type 7 saved at 3: one grows to gem, gem1, gem2; more keeps its 4 and is not trimmed;
		// type 8 keeps its single slot, yet its GemCount is still set, to 1.
		PlayerPrefs.SetInt(GemsKey(7), 3);
		Item one = MakeItem(7, "gem");
		Item more = MakeItem(7, "gem", "gem1", "gem2", "gem3");
		Item other = MakeItem(8, "gem");
		Activate();

		if (trigger == "LevelManager.InitLevel")
		{
			new GameObject("Level").AddComponent<LevelManager>().InitLevel();
		}
		else
		{
			new GameObject("Creator").AddComponent<CharacterCreator>().CreateCharacter(null);
		}

		Assert.Equal(new[] { "gem", "gem1", "gem2" }, Keys(one));
		Assert.Equal(4, more.Slots.Count);
		Assert.Single(Keys(other));
		Assert.Equal(3, one.Variables.GetInt("GemCount"));
		Assert.Equal(4, more.Variables.GetInt("GemCount"));
		Assert.Equal(1, other.Variables.GetInt("GemCount"));
	}

	[Fact]
	public void ItemsComingInBySetItemLoadWakeOrStorageReachTheirSavedCountTracedOnce()
	{
		PlayerPrefs.SetInt(GemsKey(5), 2);
		Activate();

		// Each of the four routes below must bring its item to gem and gem1 for the saved count of
		// 2.
		Item bySetItem = MakeItem(5, "gem");
		new GameObject("Player").AddComponent<CharacterMainControl>().SetItem(bySetItem);
		Item byLoad = MakeItem(5, "gem");
		byLoad.OnAfterDeserialize();
		var stash = new GameObject("Stash").AddComponent<Inventory>();
		Item byStorage = MakeItem(5, "gem");
		stash.AddItem(byStorage);
		stash.AddItem(MakeItem(6, "gem"));
		var sleeping = new GameObject("Sleeping");
		sleeping.SetActive(false);
		Item byWaking = sleeping.AddComponent<Item>();
		byWaking.TypeID = 5;
		// This collection sits on the item's own object rather than on a Slots child, and the item
		// is added while the object is inactive.
		sleeping.AddComponent<SlotCollection>().Add(new Slot("gem"));
		sleeping.SetActive(true);

		foreach (Item item in new[] { bySetItem, byLoad, byStorage, byWaking })
		{
			Assert.Equal(new[] { "gem", "gem1" }, Keys(item));
		}
		// The stash receives two items, yet the storage route is traced once, as is the SetItem
		// route.
		Assert.Single(_logs, l => l == "[MoreTotem] Ensure reached from CharacterMainControl.SetItem");
		Assert.Single(_logs, l => l == "[MoreTotem] Ensure reached from StorageLike.Inventory");
	}

	/// <summary>Storage-like types whose add methods have no body, loaded with this assembly.</summary>
	public interface IGemStorage { void AddItem(Item item); }

	/// <summary>
	/// Put has no body either and must be passed over.
	/// </summary>
	public abstract class GemLocker { public abstract void Put(Item item); }

	[Fact]
	public void StorageMethodsWithoutABodyArePassedOverAndTheStoragePatchStillApplies()
	{
		PlayerPrefs.SetInt(GemsKey(5), 2);
		Activate();
		Item item = MakeItem(5, "gem");
		new GameObject("Stash").AddComponent<Inventory>().AddItem(item);
		Assert.Equal(new[] { "gem", "gem1" }, Keys(item));
	}

	[Fact]
	public void AnItemIsEnsuredOnceUntilTheServiceChangesItsSlots()
	{
		PlayerPrefs.SetInt(GemsKey(5), 2);
		Activate();
		Item item = MakeItem(5, "gem");
		var player = new GameObject("Player").AddComponent<CharacterMainControl>();
		player.SetItem(item);
		// Once the item is marked as ensured, removing gem1 and calling SetItem again does not
		// restore the slot.
		item.Slots.Remove(item.Slots.GetSlot("gem1"));
		player.SetItem(item);
		Assert.Single(Keys(item));

		// InitLevel grows the item and clears the mark, so after gem1 is removed again the next
		// SetItem restores it.
		new GameObject("Level").AddComponent<LevelManager>().InitLevel();
		item.Slots.Remove(item.Slots.GetSlot("gem1"));
		player.SetItem(item);
		Assert.Equal(new[] { "gem", "gem1" }, Keys(item));
	}

	[Fact]
	public void ASlotContentChangeTellsTheOwnerItsGemAndTotemCounts()
	{
		Activate();
		Item item = MakeItem(9, "gem", "totem", "slot2");
		// slot2 counts as a totem through its display name, giving 1 gem and 2 totems.
		item.Slots.GetSlot("slot2").DisplayName = "Weapon Totem";
		new GameObject("Player").AddComponent<CharacterMainControl>().SetItem(item);
		_logs.Clear();
		// Zeroing GemCount and clearing the log means both values and the one line below come only
		// from the sync that Plug sets off.
		item.Variables.SetInt("GemCount", 0);

		Assert.True(item.Slots.GetSlot("totem").Plug(new GameObject("Stone").AddComponent<Item>(), out _));

		Assert.Equal(1, item.Variables.GetInt("GemCount"));
		Assert.Equal(2, item.Variables.GetInt("TotemCount"));
		Assert.Equal("[MoreTotem] OwnerSyncer synced owner gem=1 totem=2 on Item9/Slots", Assert.Single(_logs));
	}

	/// <summary>
	/// The shown form puts the main key before modifiers (LeftShift+F9 shows as F9 + LeftShift); an
	/// unparseable value falls back to the default, which is saved back.
	/// </summary>
	[Theory]
	[InlineData("F8+LeftControl+LeftAlt", "F8 + LeftControl + LeftAlt", "F8+LeftControl+LeftAlt")]
	[InlineData("LeftShift+F9", "F9 + LeftShift", "F9+LeftShift")]
	[InlineData("Ctrl+Nope", "F8 + LeftControl + LeftAlt", "F8+LeftControl+LeftAlt")]
	public void SavedHotkeyLoadsBackAndShowsOrFallsBackToTheDefault(string saved, string shown, string savedBack)
	{
		PlayerPrefs.SetString("MoreTotem.Hotkey", saved);
		Activate();

		Assert.Contains("[MoreTotem] Loaded, hotkey " + shown, _logs);
		Assert.Equal(savedBack, PlayerPrefs.GetString("MoreTotem.Hotkey"));
	}

	[Fact]
	public void StartDumpsTheMembersOfGameTypesMatchingTheHints()
	{
		Activate();

		Assert.Contains("[ApiProbe] === Item ===", _logs);
		Assert.Contains("[ApiProbe] Type: ItemStatsSystem.Item", _logs);
		Assert.Contains("[ApiProbe]   P: Int32 TypeID", _logs);
		Assert.Contains("[ApiProbe] Type: ItemStatsSystem.Items.SlotCollection", _logs);
		// ItemInspectPanel never shows in the dump, and the summary line is logged last.
		Assert.DoesNotContain(_logs, l => l.Contains("ItemInspectPanel"));
		Assert.Equal("[ApiProbe] DumpSummary done.", _logs.Last());
	}

	[Fact]
	public void DeactivationRemovesThePatches()
	{
		PlayerPrefs.SetInt(GemsKey(5), 2);
		Activate();
		// After deactivation neither SetItem nor InitLevel adds a slot, though type 5 is saved at
		// 2.
		ModLoader.Deactivate(_mod);

		Item item = MakeItem(5, "gem");
		new GameObject("Player").AddComponent<CharacterMainControl>().SetItem(item);
		new GameObject("Level").AddComponent<LevelManager>().InitLevel();

		Assert.Single(Keys(item));
	}
}
