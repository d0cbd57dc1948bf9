/*
 * Exercises AutoLootMod through the Game helper: each Game resets the engine, starts the mod in
 * its own temporary folder with an optional saved JSON config, and Loot opens a box and runs
 * enough frames to pass the mod's delay. Tests then check where each item ended up (bag, box,
 * keyring slot, pet) and what the mod wrote to its config file on start and on toggling.
 */
using Duckov.MasterKeys;
using Duckov.Modding;
using ItemStatsSystem;
using UnityEngine;
using Xunit;
using static Game;

public class LootTests
{
	[Fact]
	public void StartWritesTheDefaultsOrHonoursTheSavedConfig()
	{
		// With no saved config the defaults are written, enum values by name.
		var fresh = new Game();
		Assert.Contains("\"FilterMode\": \"Loose\"", fresh.Config);
		Assert.Contains("\"ToggleKey\": \"F9\"", fresh.Config);

		// Strict mode with a whitelist of type 2: of two Medical items only type 2 is taken.
		var saved = new Game("{\"ToggleKey\":\"F5\",\"FilterMode\":\"Strict\",\"WhitelistedItemTypeIDs\":[2]}");
		Item wanted = NewItem(2, 10, "Medical"), other = NewItem(3, 10, "Medical");
		saved.Loot(wanted, other);
		Assert.Equal(saved.Bag, wanted.InInventory);
		Assert.NotEqual(saved.Bag, other.InInventory);
		// The saved toggle key F5 replaces F9; toggling saves the file and keeps the other saved
		// fields.
		saved.Press(KeyCode.F5);
		Assert.Contains("\"Enabled\": false", saved.Config);
		Assert.Contains("\"FilterMode\": \"Strict\"", saved.Config);
	}

	[Fact]
	public void AFilterModeSavedAsANumberLoadsAndIsSavedByName()
	{
		// A numeric 2 loads as Hybrid; pressing the toggle key forces a save that writes the name.
		var game = new Game("{\"FilterMode\":2}");
		game.Press(KeyCode.F9);
		Assert.Contains("\"FilterMode\": \"Hybrid\"", game.Config);
	}

	[Fact]
	public void ToggleKeySwitchesAutoLootOffAndOnAgain()
	{
		var game = new Game();
		game.Press(KeyCode.F9);
		Assert.Contains("\"Enabled\": false", game.Config);
		game.Press(KeyCode.F9);
		Assert.Contains("\"Enabled\": true", game.Config);
		Assert.Equal(new[] { "[自动拾取] 禁用", "[自动拾取] 启用" }, game.Player.PoppedTexts);
	}

	[Fact]
	public void OpeningABoxMovesWhatPassesTheFilterAfterHalfASecond()
	{
		var game = new Game();
		Item medkit = NewItem(10, 100, "Medical"), helmet = NewItem(11, 100, "Helmet"), pistol = NewItem(12, 100, "Gun");
		InteractableLootbox box = new GameObject("box").AddComponent<InteractableLootbox>();
		box.Inventory = NewInventory(32, medkit, helmet, pistol);
		box.StartLoot();
		// Twenty frames fall short of the delay; ten more pass it.
		EngineLoop.Run(20);
		Assert.Empty(game.Bag.Content);
		EngineLoop.Run(10);
		// Medical and Helmet items pass the default filter and the gun does not; the assertion
		// also pins the bag order.
		Assert.Equal(new[] { helmet, medkit }, game.Bag.Content);
		Assert.Equal(new[] { pistol }, box.Inventory.Content);
	}

	[Fact]
	public void AFullBagStopsThePassAndADisabledModMovesNothing()
	{
		// The bag has room for one item: b is taken and a stays in the box.
		var game = new Game(bagCapacity: 1);
		Item a = NewItem(10, 1, "Medical"), b = NewItem(11, 1, "Food");
		Inventory box = game.Loot(a, b);
		Assert.Equal(new[] { b }, game.Bag.Content);
		Assert.Equal(new[] { a }, box.Content);

		// A saved Enabled of false moves nothing.
		var off = new Game("{\"Enabled\":false}");
		Item c = NewItem(10, 1, "Medical");
		off.Loot(c);
		Assert.Empty(off.Bag.Content);
	}

	[Theory]
	[InlineData("{'BlacklistedItemTypeIDs':[5],'WhitelistedItemTypeIDs':[5]}", "Medical", 10, 0, "", false)]
	[InlineData("{'WhitelistedItemTypeIDs':[5]}", "Gun", 10, 0, "", true)]
	[InlineData("{'WhitelistedItemTypeIDs':[5],'WhitelistIgnoresOtherFilters':false}", "Gun", 10, 0, "", false)]
	[InlineData("{'WhitelistedItemTypeIDs':[6],'FilterMode':'Hybrid'}", "Medical", 10, 0, "", false)]
	[InlineData("{'WhitelistedItemTypeIDs':[6],'FilterMode':'Loose'}", "Medical", 10, 0, "", true)]
	[InlineData("{'SimplifiedMode':true,'SimplifiedMinValue':100,'SimplifiedMaxValue':200}", "Gun", 400, 0, "", true)]
	[InlineData("{'SimplifiedMode':true,'SimplifiedMinValue':100,'SimplifiedMaxValue':200}", "Medical", 402, 0, "", false)]
	[InlineData("{'EnableMaxValueLimit':true,'MaxItemValue':100}", "Medical", 202, 0, "", false)]
	[InlineData("{'AutoPickupValuableItems':false,'AmmoCaliberBlacklist':['9mm']}", "Bullet", 10, 0, "9mm", false)]
	[InlineData("{'AutoPickupValuableItems':false,'AmmoCaliberBlacklist':['9mm']}", "Bullet", 10, 0, "5.56", true)]
	[InlineData("{'AutoPickupValuableItems':false,'AmmoCaliberBlacklist':null}", "Bullet", 10, 0, "9mm", true)]
	[InlineData("{'AutoPickupValuableItems':false,'MinAmmoQuality':3}", "Bullet", 10, 2, "", false)]
	[InlineData("{'AutoPickupWeapons':true,'MinWeaponValue':100}", "Gun", 198, 0, "", false)]
	[InlineData("{'AutoPickupWeapons':true,'MinWeaponValue':100}", "Gun", 200, 0, "", true)]
	[InlineData("{'MinArmorValue':100}", "Armor", 198, 0, "", false)]
	[InlineData("{'AutoPickupValuableItems':false}", "Gem", 10, 0, "", false)]
	[InlineData("{'AutoPickupValuableItems':false,'CustomPickupTags':['Gem']}", "Gem", 10, 0, "", true)]
	public void FilterRules(string config, string tag, int value, int quality, string caliber, bool taken)
	{
		// Single quotes keep the JSON readable inside attributes and are swapped for double quotes
		// here.
		var game = new Game(config.Replace('\'', '"'));
		Item item = NewItem(5, value, tag);
		item.Quality = quality;
		// The caliber constant is set on every row; an empty one matches no blacklist entry.
		item.Constants.SetString("Caliber", caliber);
		game.Loot(item);
		Assert.Equal(taken, item.InInventory == game.Bag);
	}

	[Fact]
	public void KeysGoToTheFirstFreeKeyringSlotThenThePetsThenTheBag_UnlessRegisteredOrOwned()
	{
		var game = new Game();
		// The keyring in the bag and the pet's keyring each have one free slot.
		Item ring = NewKeyring(1), petRing = NewKeyring(1);
		game.Bag.AddItem(ring);
		PetProxy pet = new GameObject("pet").AddComponent<PetProxy>();
		pet.Inventory = NewInventory(8, petRing);
		// Type 24 is already in player storage and type 23 is registered as a master key, so keys
		// of those types must stay in the box.
		PlayerStorage.Inventory = NewInventory(8, NewItem(24));
		MasterKeysManager.Activate(23);
		Item k1 = NewItem(20, 0, "Key"), k2 = NewItem(21, 0, "Key"), k3 = NewItem(22, 0, "Key");
		Item registered = NewItem(23, 0, "Key"), stored = NewItem(24, 0, "Key");
		// The keys are listed in reverse; k1 takes the bag's keyring slot, k2 the pet's, and k3
		// finds no free slot and goes into the bag.
		Inventory box = game.Loot(stored, registered, k3, k2, k1);
		Assert.Equal(k1, ring.Slots[0].Content);
		Assert.Equal(k2, petRing.Slots[0].Content);
		Assert.Equal(game.Bag, k3.InInventory);
		Assert.Equal(new[] { stored, registered }, box.Content);

		// A second key of type 20 is already owned through the keyring, so it is left behind.
		Item again = NewItem(20, 0, "Key");
		game.Loot(again);
		Assert.NotEqual(game.Bag, again.InInventory);
	}

	[Fact]
	public void GunsHoldingWantedAmmoAreUnloadedAndTheBulletsTaken()
	{
		// By default the gun stays in the box, but the bullet inside it passes the filter and is
		// unloaded into the bag.
		var game = new Game();
		Item gun = NewItem(30, 100, "Gun"), bullet = NewItem(31, 10, "Bullet");
		gun.gameObject.AddComponent<ItemSetting_Gun>();
		gun.Inventory = NewInventory(1, bullet);
		Inventory box = game.Loot(gun);
		Assert.Equal(game.Bag, bullet.InInventory);
		Assert.True(gun.Inventory.IsEmpty());
		Assert.Equal(box, gun.InInventory);

		// With weapons allowed, the bullet is unloaded first and the emptied gun follows it into
		// the bag.
		var weapons = new Game("{\"AutoPickupWeapons\":true}");
		Item gun2 = NewItem(30, 100, "Gun"), bullet2 = NewItem(31, 10, "Bullet");
		gun2.gameObject.AddComponent<ItemSetting_Gun>();
		gun2.Inventory = NewInventory(1, bullet2);
		weapons.Loot(gun2);
		Assert.Equal(new[] { bullet2, gun2 }, weapons.Bag.Content);
		Assert.True(gun2.Inventory.IsEmpty());
	}

	[Fact]
	public void AGunIsNotUnloadedIntoABoxWithoutRoom()
	{
		// The box is full with the gun, so nothing is unloaded and the bullet stays in the gun's
		// inventory.
		var game = new Game();
		Item gun = NewItem(30, 100, "Gun"), bullet = NewItem(31, 10, "Bullet");
		gun.gameObject.AddComponent<ItemSetting_Gun>();
		gun.Inventory = NewInventory(1, bullet);
		game.Loot(NewInventory(1, gun));
		Assert.Equal(gun.Inventory, bullet.InInventory);
	}

	[Fact]
	public void StacksFillPartialStacksInTheBagFirst()
	{
		// The 10 found rounds top the held stack up from 25 to 30, and the remaining 5 go in as a
		// separate entry.
		var game = new Game();
		Item held = NewItem(40, 1, "Bullet"), found = NewItem(40, 1, "Bullet");
		held.MaxStackCount = found.MaxStackCount = 30;
		held.StackCount = 25;
		found.StackCount = 10;
		game.Bag.AddItem(held);
		game.Loot(found);
		Assert.Equal(new[] { held, found }, game.Bag.Content);
		Assert.Equal(30, held.StackCount);
		Assert.Equal(5, found.StackCount);
	}

	[Fact]
	public void ThePlayersOwnInventoriesAreNeverLooted()
	{
		// The backpack in the character's slot, the pet's inventory and player storage are opened
		// like boxes, yet none of their items may move.
		var game = new Game();
		Item backpack = NewItem(50);
		backpack.Inventory = NewInventory(8, NewItem(51, 1, "Medical"));
		game.Player.CharacterItem.Slots = game.Player.CharacterItem.gameObject.AddComponent<ItemStatsSystem.Items.SlotCollection>();
		game.Player.CharacterItem.Slots.Add(new ItemStatsSystem.Items.Slot("back"));
		game.Player.CharacterItem.Slots[0].Plug(backpack, out _);
		PetProxy pet = new GameObject("pet").AddComponent<PetProxy>();
		pet.Inventory = NewInventory(8, NewItem(52, 1, "Medical"));
		PlayerStorage.Inventory = NewInventory(8, NewItem(53, 1, "Medical"));
		game.Loot(backpack.Inventory);
		game.Loot(pet.Inventory);
		game.Loot(PlayerStorage.Inventory);
		Assert.Empty(game.Bag.Content);
	}

	[Fact]
	public void AfterDeactivationABoxOpeningMovesNothing()
	{
		// Once deactivated, the mod must not react to a box opening.
		var game = new Game();
		ModLoader.Deactivate(game.Mod);
		Item medkit = NewItem(10, 1, "Medical");
		game.Loot(medkit);
		Assert.Empty(game.Bag.Content);
	}
}
