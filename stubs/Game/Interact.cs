// Stand-in for the game's interactables (global namespace): InteractableBase, InteractableLootbox, the character's interact action.
using System;
using ItemStatsSystem;
using UnityEngine;

public partial class InteractableBase : MonoBehaviour
{
}

public partial class InteractableLootbox : InteractableBase
{
	public static event Action<InteractableLootbox> OnStartLoot;

	public static event Action<InteractableLootbox> OnStopLoot;

	/// <summary>Time spent inspecting the box's items since looting started.</summary>
	private float inspectTimer;

	public Inventory Inventory { get; set; }

	public void StartLoot()
	{
		inspectTimer = 0f;
		OnStartLoot?.Invoke(this);
	}

	public void StopLoot()
	{
		OnStopLoot?.Invoke(this);
	}
}

public partial class InteractAction : MonoBehaviour
{
	/// <summary>The interactable the character can use where it stands, if any.</summary>
	public InteractableBase MasterInteractableAround { get; set; }
}

public partial class CharacterMainControl
{
	public InteractAction interactAction;
}
