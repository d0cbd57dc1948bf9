// Stand-in for the game's death drop (LevelManager.OnMainCharacterDie) and its tag settings (Duckov.Utilities.GameplayDataSettings.Tags).
using System.Linq;
using System.Runtime.CompilerServices;
using Duckov.Utilities;
using ItemStatsSystem;

namespace Duckov.Utilities
{
	public static partial class GameplayDataSettings
	{
		public static partial class Tags
		{
			/// <summary>An item with this tag stays with the character on death.</summary>
			public static Tag DontDropOnDeadInSlot { get; } = Tag.Make("DontDropOnDeadInSlot");
		}
	}
}

public partial class LevelManager
{
	/// <summary>The game's handler for the main character's death: what is in the backpack and in the slots drops
	/// (leaves the character) unless it carries DontDropOnDeadInSlot.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnMainCharacterDie()
	{
		Item character = MainCharacter?.CharacterItem;
		if (character == null)
		{
			return;
		}
		Tag keep = GameplayDataSettings.Tags.DontDropOnDeadInSlot;
		if (character.Slots != null)
		{
			foreach (var slot in character.Slots)
			{
				if (slot.Content != null && !slot.Content.Tags.Contains(keep))
				{
					slot.Unplug();
				}
			}
		}
		if (character.Inventory != null)
		{
			foreach (Item item in character.Inventory.ToList())
			{
				if (!item.Tags.Contains(keep))
				{
					character.Inventory.RemoveItem(item);
				}
			}
		}
	}
}
