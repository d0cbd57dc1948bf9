using System.IO;
using System.Linq;
using Duckov.Modding;
using Duckov.Utilities;
using ItemStatsSystem;
using ItemStatsSystem.Items;
using UnityEngine;

/// <summary>A started mod in its own folder, a level with the main character and its bag, and item makers.</summary>
public class Game
{
	public readonly string Dir = Directory.CreateTempSubdirectory("autoloot").FullName;
	public ModBehaviour Mod;
	public CharacterMainControl Player;
	public Inventory Bag;

	public string ConfigFile => Path.Combine(Dir, "AutoLootModConfig.json");

	public string Config => File.ReadAllText(ConfigFile);

	/// <summary>Starts the mod with this saved config (or none), copying its language files beside it.</summary>
	public Game(string configJson = null, int bagCapacity = 32)
	{
		EngineLoop.Reset();
		if (configJson != null)
		{
			File.WriteAllText(ConfigFile, configJson);
		}
		string loc = Path.Combine(System.AppContext.BaseDirectory, "Localization");
		if (Directory.Exists(loc))
		{
			Directory.CreateDirectory(Path.Combine(Dir, "Localization"));
			foreach (string f in Directory.GetFiles(loc))
			{
				File.Copy(f, Path.Combine(Dir, "Localization", Path.GetFileName(f)));
			}
		}
		new GameObject("level").AddComponent<LevelManager>();
		Player = new GameObject("player").AddComponent<CharacterMainControl>();
		CharacterMainControl.Main = Player;
		Player.CharacterItem = NewItem(1);
		Bag = Player.CharacterItem.Inventory = NewInventory(bagCapacity);
		Mod = ModTest.Activate("AutoLootMod");
		Mod.info.path = Dir;
		EngineLoop.Step();
	}

	public static Item NewItem(int typeId, int value = 0, params string[] tags)
	{
		Item item = new GameObject("item" + typeId).AddComponent<Item>();
		item.TypeID = typeId;
		item.Value = value;
		item.Tags = new TagCollection(tags.Select(Tag.Make));
		return item;
	}

	public static Inventory NewInventory(int capacity, params Item[] items)
	{
		Inventory inv = new GameObject("inventory").AddComponent<Inventory>();
		inv.Capacity = capacity;
		foreach (Item i in items)
		{
			inv.AddItem(i);
		}
		return inv;
	}

	/// <summary>A keyring item (type 836) with this many empty slots.</summary>
	public static Item NewKeyring(int slots)
	{
		Item ring = NewItem(836);
		ring.Slots = ring.gameObject.AddComponent<SlotCollection>();
		for (int i = 0; i < slots; i++)
		{
			ring.Slots.Add(new Slot("key" + i));
		}
		return ring;
	}

	/// <summary>Opens a box holding these items and lets the mod's half-second delay pass.</summary>
	public Inventory Loot(params Item[] items) => Loot(NewInventory(32, items));

	public Inventory Loot(Inventory contents)
	{
		InteractableLootbox box = new GameObject("box").AddComponent<InteractableLootbox>();
		box.Inventory = contents;
		box.StartLoot();
		EngineLoop.Run(30);
		return contents;
	}

	public void Press(KeyCode key)
	{
		Input.PressKey(key);
		EngineLoop.Step();
	}
}
