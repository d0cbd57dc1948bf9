// Stand-in for the game's item catalogue (ItemStatsSystem.ItemAssetsCollection) with its dynamic entries, an item's icon, and clearing a slot collection.
using System.Collections.Generic;
using ItemStatsSystem.Items;
using UnityEngine;

namespace ItemStatsSystem
{
	public partial class ItemAssetsCollection : ScriptableObject
	{
		private static readonly Dictionary<int, Item> s_DynamicEntries = new Dictionary<int, Item>();

		static ItemAssetsCollection()
		{
			EngineLoop.OnReset += () => s_DynamicEntries.Clear();
		}

		/// <summary>The prefab registered for the type id, else the catalogue's entry, or null.</summary>
		public static Item GetPrefab(int typeID)
		{
			if (s_DynamicEntries.TryGetValue(typeID, out Item prefab) && prefab != null)
			{
				return prefab;
			}
			prefab = Instance?.entries.Find(e => e != null && e.typeID == typeID)?.prefab;
			return prefab != null ? prefab : null;
		}

		/// <summary>Registers the prefab under its TypeID; false when that id is taken by a live prefab.</summary>
		public static bool AddDynamicEntry(Item prefab)
		{
			if (prefab == null || GetPrefab(prefab.TypeID) != null)
			{
				return false;
			}
			s_DynamicEntries[prefab.TypeID] = prefab;
			return true;
		}
	}

	public partial class Item
	{
		private Sprite icon;

		public Sprite Icon
		{
			get => icon;
			set => icon = value;
		}
	}
}

namespace ItemStatsSystem.Items
{
	public partial class SlotCollection
	{
		public void Clear() => list.Clear();
	}
}
