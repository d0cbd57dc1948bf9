/*
 * Builds a main character with Helmet and Armor slots, armor plugged in and two items in the
 * backpack. It lets the DeadNoDrop mod start with a given Data.txt and then runs the level's death
 * handler. With keep on, the backpack keeps its items and every item gets the don't-drop tag. With
 * keep off, the backpack empties and only the slotted armor is tagged. DataFileRules checks how
 * the file's text becomes that setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Duckov.Utilities;
using HarmonyLib;
using ItemStatsSystem;
using ItemStatsSystem.Items;
using UnityEngine;
using Xunit;

public class DeadNoDropTests : IDisposable
{
	private static readonly string Data = Path.Combine(AppContext.BaseDirectory, "Data.txt");
	private readonly List<LogType> _logTypes = new List<LogType>();
	private readonly LevelManager _level;
	private readonly Item _character, _armor, _bandage, _ammo;

	public DeadNoDropTests()
	{
		EngineLoop.Reset();
		// Clears patches an earlier test left under the mod's id, so each death runs through one
		// set of patches.
		new Harmony("tests").UnpatchAll("DeadNoDrop");
		Application.logMessageReceived += (m, t, type) => _logTypes.Add(type);
		_level = new GameObject("level").AddComponent<LevelManager>();
		CharacterMainControl.Main = new GameObject("main").AddComponent<CharacterMainControl>();
		CharacterMainControl.Main.CharacterItem = _character = NewItem("character");
		_character.Inventory = _character.gameObject.AddComponent<Inventory>();
		_character.Slots = _character.gameObject.AddComponent<SlotCollection>();
		_character.Slots.Add(new Slot("Helmet"));
		_character.Slots.Add(new Slot("Armor"));
		_character.Slots.GetSlot("Armor").Plug(_armor = NewItem("armor"), out _);
		_character.Inventory.AddItem(_bandage = NewItem("bandage"));
		_character.Inventory.AddItem(_ammo = NewItem("ammo"));
	}

	/// <summary>
	/// Deletes the data file so the next test writes its own.
	/// </summary>
	public void Dispose() => File.Delete(Data);

	private static Item NewItem(string name) => new GameObject(name).AddComponent<Item>();

	private void DieWith(string data)
	{
		// Written before activation and the first frame, so the value is in place whenever the mod
		// reads it.
		File.WriteAllText(Data, data);
		ModTest.Activate("DeadNoDrop");
		EngineLoop.Step();
		_level.OnMainCharacterDie();
		// Harmony came from the DLL's own resource (OnEnable) without an exception.
		Assert.DoesNotContain(LogType.Exception, _logTypes);
	}

	/// <summary>
	/// True when the item carries the game's don't-drop-on-death tag.
	/// </summary>
	private static bool Kept(Item item) => item.Tags.Contains(GameplayDataSettings.Tags.DontDropOnDeadInSlot);

	[Fact]
	public void WithKeepOnTheBackpackAndTheSlotsStayTagged()
	{
		// The blank first line is skipped and 2 counts as keep on.
		DieWith("\n2\n");
		Assert.Equal(new[] { _bandage, _ammo }, _character.Inventory);
		Assert.Same(_armor, _character.Slots.GetSlot("Armor").Content);
		Assert.True(Kept(_armor) && Kept(_bandage) && Kept(_ammo));
	}

	[Fact]
	public void WithKeepOffOnlyTheSlotsAreKept()
	{
		DieWith("0");
		Assert.Empty(_character.Inventory);
		Assert.Null(_bandage.InInventory);
		Assert.Same(_armor, _character.Slots.GetSlot("Armor").Content);
		Assert.True(Kept(_armor));
		Assert.False(Kept(_bandage));
	}

	[Fact]
	public void DataFileRules()
	{
		File.Delete(Data);
		// With no file, the call creates it empty and returns the true passed in.
		Assert.True(DeadNoDrop.LoadData.LoadDataFromFile(true));
		Assert.Equal("", File.ReadAllText(Data));
		// With false passed in, an empty file, -1, 0 and text whose first line is not a number all
		// give false, while 1 gives true.
		foreach ((string text, bool expected) in new[] { ("", false), ("-1", false), ("x\n0", false), ("0", false), ("1", true) })
		{
			File.WriteAllText(Data, text);
			Assert.Equal(expected, DeadNoDrop.LoadData.LoadDataFromFile(false));
		}
		File.WriteAllText(Data, "abc");
		// Text that does not parse returns the value passed in, here true.
		Assert.True(DeadNoDrop.LoadData.LoadDataFromFile(true));
	}
}
