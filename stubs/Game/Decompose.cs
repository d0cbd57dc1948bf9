// Stand-in for the game's decomposition data and costs (Duckov.Economy: DecomposeDatabase, DecomposeFormula, Cost).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Duckov.Economy
{
	[Serializable]
	public partial struct Cost
	{
		[Serializable]
		public partial struct ItemEntry
		{
			public int id;
			public long amount;
		}

		public long money;
		public ItemEntry[] items;

		public Cost(params (int id, long amount)[] items)
		{
			money = 0;
			this.items = Array.ConvertAll(items, i => new ItemEntry { id = i.id, amount = i.amount });
		}
	}

	/// <summary>What decomposing an item gives.</summary>
	[Serializable]
	public partial class DecomposeFormula
	{
		public int item;
		public bool valid;
		public Cost result;
	}

	public partial class DecomposeDatabase : ScriptableObject
	{
		public static DecomposeDatabase Instance { get; set; }

		private DecomposeFormula[] entries = Array.Empty<DecomposeFormula>();
		private Dictionary<int, DecomposeFormula> dic = new Dictionary<int, DecomposeFormula>();

		/// <summary>Rebuilds the look-up by item id from the entries.</summary>
		public void RebuildDictionary()
		{
			dic = new Dictionary<int, DecomposeFormula>();
			foreach (DecomposeFormula formula in entries ?? Array.Empty<DecomposeFormula>())
			{
				if (formula != null)
				{
					dic[formula.item] = formula;
				}
			}
		}

		/// <summary>The formula for that item from the look-up, or null.</summary>
		public DecomposeFormula GetFormula(int itemId) => dic.TryGetValue(itemId, out DecomposeFormula formula) ? formula : null;
	}
}
