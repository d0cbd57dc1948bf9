// Stand-in for the game's item catalogue and item-use behaviours the controller core reads (ItemStatsSystem, Duckov.ItemUsage, Duckov.Buffs).
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace ItemStatsSystem
{
	public partial struct ItemMetaData
	{
		public int id;

		public string DisplayName { get; set; }
	}

	/// <summary>The catalogue of item prefabs by type id; instances are clones of the prefab.</summary>
	public partial class ItemAssetsCollection
	{
		/// <summary>An unknown id gives empty metadata (id 0).</summary>
		public static ItemMetaData GetMetaData(int typeID)
		{
			Item prefab = GetPrefab(typeID);
			return prefab == null ? default : new ItemMetaData { id = typeID, DisplayName = prefab.DisplayName };
		}

		public static UniTask<Item> InstantiateAsync(int typeID)
		{
			Item prefab = GetPrefab(typeID);
			return UniTask.FromResult(prefab == null ? null : Object.Instantiate(prefab));
		}
	}
}

namespace Duckov.Buffs
{
	public partial class Buff : MonoBehaviour
	{
		public enum BuffExclusiveTags
		{
			NotExclusive = 0,
			Poison = 5,
		}

		public BuffExclusiveTags ExclusiveTag { get; set; }

		public string DisplayName { get; set; }
	}
}

namespace Duckov.ItemUsage
{
	/// <summary>Eating or drinking the item restores energy and water.</summary>
	public partial class FoodDrink : MonoBehaviour
	{
		public float energyValue;
		public float waterValue;
		public float UseDurability;
	}

	/// <summary>Using the item applies the buff with the given chance.</summary>
	public partial class AddBuff : MonoBehaviour
	{
		public Duckov.Buffs.Buff buffPrefab;
		public float chance = 1f;
	}
}
