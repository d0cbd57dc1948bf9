// Stand-in for the game's gameplay input (global namespace): InputManager's weapon switch, and the ammo-type HUD.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class InputManager
{
	public CharacterMainControl characterMainControl;

	/// <summary>The last weapon-switch direction given.</summary>
	public int SwitchWeaponInput { get; private set; }

	public void SetSwitchWeaponInput(int dir)
	{
		SwitchWeaponInput = dir;
		Record($"SetSwitchWeaponInput({dir})");
	}
}

public partial class BulletTypeHUD : MonoBehaviour
{
	private bool listOpen;

	private int selectedIndex;

	/// <summary>The scroll wheel's input: with the ammo list open it moves the selection.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnSwitchInput(int dir)
	{
		if (listOpen)
		{
			selectedIndex += dir;
		}
	}
}
