// Stand-in for the game's crafting data (Duckov.Economy): crafting formulas and the formula collection with its cached read-only list.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Duckov.Economy
{
	public partial class CraftingFormula
	{
		public string id;
		public bool unlockByDefault;
		public Cost cost;
		public ItemEntry result;
		public string requirePerk;
		public string[] tags;
		public bool hideInIndex;
		public bool lockInDemo;

		public partial struct ItemEntry
		{
			public int id;
			public int amount;
		}
	}

	public partial class CraftingFormulaCollection : ScriptableObject
	{
		private static CraftingFormulaCollection s_Instance;

		private List<CraftingFormula> list = new List<CraftingFormula>();
		private ReadOnlyCollection<CraftingFormula> _entries_ReadOnly;

		/// <summary>The game's collection, made on first use (again after it is destroyed).</summary>
		public static CraftingFormulaCollection Instance =>
			s_Instance != null ? s_Instance : s_Instance = CreateInstance<CraftingFormulaCollection>();

		/// <summary>The formulas, as a read-only list built once and kept until the cache is cleared.</summary>
		public ReadOnlyCollection<CraftingFormula> Entries => _entries_ReadOnly ??= new List<CraftingFormula>(list).AsReadOnly();
	}
}
