// Stand-in for the game's health and item stats (global Health, ItemStatsSystem.Stat).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Health : MonoBehaviour
{
	public float MaxHealth { get; set; } = 100f;

	public float CurrentHealth { get; set; } = 100f;

	public bool IsDead => CurrentHealth <= 0f;
}

public partial class CharacterMainControl
{
	public Health Health { get; set; }
}

namespace ItemStatsSystem
{
	public partial class Stat
	{
		public Stat(string key, float baseValue)
		{
			Key = key;
			BaseValue = baseValue;
		}

		public string Key { get; }

		public float BaseValue { get; set; }

		public float Value => BaseValue;
	}

	public partial class Item
	{
		public List<Stat> Stats { get; set; } = new List<Stat>();

		/// <summary>The stat with that key, or null.</summary>
		public Stat GetStat(string key) => Stats?.FirstOrDefault(s => s != null && s.Key == key);
	}
}
