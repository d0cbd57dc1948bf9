// Stand-in for the game's character creation, level start and item load/wake steps (CharacterCreator, LevelManager.InitLevel, CharacterMainControl.SetItem, Item.OnAfterDeserialize, Item.Awake).
using System.Runtime.CompilerServices;
using ItemStatsSystem;
using ItemStatsSystem.Items;
using UnityEngine;

namespace ItemStatsSystem
{
	public partial class Item
	{
		/// <summary>After save data is read: every slot is linked to the item's slot collection again.</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnAfterDeserialize()
		{
			if (Slots == null)
			{
				return;
			}
			foreach (Slot slot in Slots.list)
			{
				slot?.Initialize(Slots);
			}
		}

		/// <summary>On waking, an item without a slot collection takes the one on its object or children.</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Awake()
		{
			if (Slots == null)
			{
				Slots = GetComponentInChildren<SlotCollection>(true);
			}
		}
	}
}

public partial class CharacterCreator : MonoBehaviour
{
	/// <summary>Makes a character object and gives it the character item.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public CharacterMainControl CreateCharacter(Item itemInstance)
	{
		var character = new GameObject("Character").AddComponent<CharacterMainControl>();
		character.SetItem(itemInstance);
		return character;
	}
}

public partial class LevelManager
{
	/// <summary>The game's level set-up; afterwards the level counts as inited.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void InitLevel()
	{
		LevelInited = true;
	}
}

public partial class CharacterMainControl
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SetItem(Item item)
	{
		CharacterItem = item;
	}
}
