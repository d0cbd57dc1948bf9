/*
 * Checks that, with IntelligentScrolling active, the bullet-type HUD's switch input reaches the
 * weapon switch only while its list is closed and no interactable is around.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class ScrollTests
{
	[Fact]
	public void WheelSwitchesWeaponOnlyWithTheListClosedAndNothingAround()
	{
		EngineLoop.Reset();
		var main = new GameObject("main").AddComponent<CharacterMainControl>();
		main.interactAction = main.gameObject.AddComponent<InteractAction>();
		var input = new InputManager { characterMainControl = main };
		new GameObject("level").AddComponent<LevelManager>().InputManager = input;
		var hud = new GameObject("hud").AddComponent<BulletTypeHUD>();
		// listOpen is private, so reflection opens and closes the list.
		FieldInfo listOpen = typeof(BulletTypeHUD).GetField("listOpen", BindingFlags.Instance | BindingFlags.NonPublic);
		ModTest.Activate("IntelligentScrolling");
		EngineLoop.Step();

		// This call sets SwitchWeaponInput to -1; the later calls pass 1, so a value still at -1
		// shows they were blocked.
		hud.OnSwitchInput(-1);
		Assert.Equal(-1, input.SwitchWeaponInput);

		listOpen.SetValue(hud, true);
		hud.OnSwitchInput(1);
		Assert.Equal(-1, input.SwitchWeaponInput);

		listOpen.SetValue(hud, false);
		main.interactAction.MasterInteractableAround = new GameObject("door").AddComponent<InteractableBase>();
		hud.OnSwitchInput(1);
		Assert.Equal(-1, input.SwitchWeaponInput);
	}
}
