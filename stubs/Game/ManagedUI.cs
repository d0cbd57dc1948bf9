// Stand-in for the game's managed UI elements (Duckov.UI): ManagedUIElement with its open/close events, and LootView.
using System;
using ItemStatsSystem;
using UnityEngine;

namespace Duckov.UI
{
	public partial class ManagedUIElement : MonoBehaviour
	{
		public static event Action<ManagedUIElement> onOpen;

		public static event Action<ManagedUIElement> onClose;

		public virtual void Open()
		{
			onOpen?.Invoke(this);
		}

		public virtual void Close()
		{
			onClose?.Invoke(this);
		}
	}

	public partial class LootView : View
	{
		/// <summary>The inventory being looted.</summary>
		public Inventory TargetInventory { get; set; }

		/// <summary>The take-all button: moves every item of the looted inventory into the main character's.</summary>
		public void OnPickAllButtonClicked()
		{
			Inventory own = CharacterMainControl.Main.CharacterItem.Inventory;
			foreach (Item item in TargetInventory.Content.ToArray())
			{
				if (item != null)
				{
					own.AddItem(item);
				}
			}
		}
	}
}
