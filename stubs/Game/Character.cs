// Stand-in for the game's level and character types (global namespace): LevelManager, CharacterMainControl, PlayerStorage.
using System;
using System.Collections.Generic;
using ItemStatsSystem;
using UnityEngine;

public partial class LevelManager : MonoBehaviour
{
	public static LevelManager Instance { get; set; }

	/// <summary>True once the game has set the level up.</summary>
	public static bool LevelInited { get; set; }

	public bool IsRaidMap { get; set; }

	public CharacterMainControl MainCharacter => CharacterMainControl.Main;

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
			LevelInited = false;
		}
	}
}

public partial class CharacterMainControl : MonoBehaviour
{
	public static CharacterMainControl Main { get; set; }

	public Item CharacterItem { get; set; }

	public float MaxWater { get; set; } = 100f;

	public float CurrentWater { get; set; } = 100f;

	public float MaxEnergy { get; set; } = 100f;

	public float CurrentEnergy { get; set; } = 100f;

	/// <summary>Stand-in: every text popped over the character, in order.</summary>
	public List<string> PoppedTexts { get; } = new List<string>();

	public void PopText(string text, float speed = -1f)
	{
		PoppedTexts.Add(text);
	}

	private void OnDestroy()
	{
		if (Main == this)
		{
			Main = null;
		}
	}
}

public partial class PlayerStorage : MonoBehaviour
{
	public class StorageCapacityCalculationHolder
	{
		public int capacity;
	}

	public static event Action<StorageCapacityCalculationHolder> OnRecalculateStorageCapacity;

	public static PlayerStorage Instance { get; private set; }

	public static Inventory Inventory { get; set; }

	public int BaseCapacity { get; set; } = 100;

	public int Capacity { get; private set; }

	private void Awake()
	{
		Instance = this;
	}

	/// <summary>The game's recalculation: listeners adjust the base capacity, and the result is kept.</summary>
	public void RecalculateStorageCapacity()
	{
		var holder = new StorageCapacityCalculationHolder { capacity = BaseCapacity };
		OnRecalculateStorageCapacity?.Invoke(holder);
		Capacity = holder.capacity;
	}
}
