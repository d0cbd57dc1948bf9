// Stand-in for the game's gun settings, master keys, pet and item catalogue: ItemSetting_Gun, MasterKeysManager, PetProxy, ItemAssetsCollection.
using System;
using System.Collections.Generic;
using System.Linq;
using ItemStatsSystem;
using UnityEngine;

/// <summary>The gun setting on a gun item; the item's own Inventory is its magazine.</summary>
public partial class ItemSetting_Gun : MonoBehaviour
{
	/// <summary>Moves the magazine's bullets into the inventory that holds the gun, as far as it has room.</summary>
	public void TakeOutAllBullets()
	{
		Item gun = GetComponent<Item>();
		if (gun == null || gun.Inventory == null || gun.InInventory == null)
		{
			return;
		}
		foreach (Item bullet in gun.Inventory.Content.Where(b => b != null).ToList())
		{
			gun.InInventory.AddItem(bullet);
		}
	}
}

public partial class PetProxy : MonoBehaviour
{
	public static PetProxy Instance { get; private set; }

	/// <summary>The pet's inventory, the same one the instance holds.</summary>
	public static Inventory PetInventory => Instance == null ? null : Instance.Inventory;

	public Inventory Inventory { get; set; }

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}

public partial class LevelManager
{
	public PetProxy PetProxy => global::PetProxy.Instance;
}

namespace Duckov.MasterKeys
{
	/// <summary>Key types registered with the master key.</summary>
	public partial class MasterKeysManager : MonoBehaviour
	{
		private static readonly HashSet<int> s_Active = new HashSet<int>();

		static MasterKeysManager()
		{
			EngineLoop.OnReset += s_Active.Clear;
		}

		public static bool IsActive(int id) => s_Active.Contains(id);

		/// <summary>Registers a key type; false when it already was.</summary>
		public static bool Activate(int id) => s_Active.Add(id);
	}
}

namespace ItemStatsSystem
{
	/// <summary>The game's catalogue of item types and their prefabs.</summary>
	public partial class ItemAssetsCollection
	{
		public static ItemAssetsCollection Instance { get; set; }

		public List<Entry> entries = new List<Entry>();

		public partial class Entry
		{
			public int typeID;
			public Item prefab;
		}
	}
}
