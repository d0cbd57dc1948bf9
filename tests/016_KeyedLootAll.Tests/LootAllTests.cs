/*
 * Tests KeyedLootAll: while the loot view is open, Space moves every item from the view's target
 * inventory into the main character's inventory. At other times Space changes nothing.
 */
using System;
using Duckov.Modding;
using Duckov.UI;
using ItemStatsSystem;
using UnityEngine;
using Xunit;

public class LootAllTests : IDisposable
{
	private readonly Inventory _own;
	private readonly Inventory _box;
	private readonly LootView _view;
	private readonly ModBehaviour _mod;

	public LootAllTests()
	{
		EngineLoop.Reset();
		var character = new GameObject("character").AddComponent<Item>();
		// _own belongs to the main character's item, which is where looted items must land.
		character.Inventory = _own = character.gameObject.AddComponent<Inventory>();
		CharacterMainControl.Main = new GameObject("main").AddComponent<CharacterMainControl>();
		CharacterMainControl.Main.CharacterItem = character;
		_box = new GameObject("box").AddComponent<Inventory>();
		_box.AddItem(new GameObject("ammo").AddComponent<Item>());
		_box.AddItem(new GameObject("medkit").AddComponent<Item>());
		_view = new GameObject("loot").AddComponent<LootView>();
		_view.TargetInventory = _box;
		_mod = ModTest.Activate("KeyedLootAll");
	}

	public void Dispose() => ModLoader.Deactivate(_mod);

	private static void PressSpace()
	{
		Input.PressKey(KeyCode.Space);
		EngineLoop.Step();
	}

	[Fact]
	public void SpaceTakesEverythingFromAnOpenLootView()
	{
		// The view is not open yet, so this press leaves both items in the box.
		PressSpace();
		Assert.Equal(2, _box.GetItemCount());

		_view.Open();
		PressSpace();
		Assert.True(_box.IsEmpty());
		Assert.Equal(2, _own.GetItemCount());
	}

	[Fact]
	public void AfterTheViewClosesOrForOtherElementsSpaceDoesNothing()
	{
		_view.Open();
		_view.Close();
		PressSpace();
		// An open element that is not the loot view does not make Space take anything.
		new GameObject("menu").AddComponent<ManagedUIElement>().Open();
		PressSpace();
		Assert.Equal(2, _box.GetItemCount());
		// By this point the test also expects the mod's component to be disabled.
		Assert.False(_mod.enabled);
	}
}
