/*
 * Plays the pad in a level and reads the InputManager's call log after each step. The fixture
 * activates the mod and builds a level whose CharacterInputControl drives the core each frame. It
 * also sets a main character and adds a gamepad. Frame drops the idle move and trigger calls so
 * only a frame's changes remain. An open View or the pause menu switches the core to UI mode,
 * which clears gameplay input. The tests cover connect events, mode switches, stick and trigger
 * thresholds, button actions, skill chords, the virtual mouse delta, the aim point and rumble
 * timing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Duckov.Modding;
using Duckov.UI;
using GameControllerSupport.Core;
using GameControllerSupport.Gameplay;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Gamepad play in a level: 013 starts the core, the game's CharacterInputControl drives it each frame.</summary>
public sealed class GameplayTests : IDisposable
{
	private readonly ModBehaviour _mod;
	private readonly InputManager _input;
	private readonly CharacterMainControl _player;
	private Gamepad _pad;

	public GameplayTests()
	{
		EngineLoop.Reset();
		_mod = ModTest.Activate("GameControllerSupport");
		LevelManager level = new GameObject("Level").AddComponent<LevelManager>();
		_input = level.InputManager = level.gameObject.AddComponent<InputManager>();
		level.gameObject.AddComponent<CharacterInputControl>();
		_player = CharacterMainControl.Main = new GameObject("Player").AddComponent<CharacterMainControl>();
		_pad = InputSystem.AddDevice<Gamepad>();
		EngineLoop.Step(); // the core's per-frame state left by an earlier test settles on the idle pad
	}

	public void Dispose() => ModLoader.Deactivate(_mod);

	/// <summary>Sets the pad, steps one frame and returns what the InputManager was given, without the idle move and trigger.</summary>
	private string[] Frame(Action setPad = null)
	{
		setPad?.Invoke();
		int before = _input.Calls.Count;
		EngineLoop.Step();
		// Skip(before) keeps just this frame's calls, so a pad held still returns an empty array.
		return _input.Calls.Skip(before).Where(c => c != "SetMoveInput(0,0)" && c != "SetTrigger(False,False,False)").ToArray();
	}

	private static View OpenView()
	{
		View view = new GameObject("Inventory").AddComponent<View>();
		view.Open();
		return view;
	}

	/// <summary>
	/// A distance tolerance of 1e-3 absorbs float error in the aim maths.
	/// </summary>
	private static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"{expected} != {actual}");

	[Fact]
	public void PadsBeingAddedOrRemovedRaiseConnectedOrDisconnectedOtherDevicesNothing()
	{
		var seen = new List<string>();
		Action on = () => seen.Add("connected"), off = () => seen.Add("disconnected");
		GamepadInputManager.OnGamepadConnected += on;
		GamepadInputManager.OnGamepadDisconnected += off;
		try
		{
			Mouse mouse = InputSystem.AddDevice<Mouse>();
			Gamepad second = InputSystem.AddDevice<Gamepad>();
			InputSystem.RemoveDevice(second);
			InputSystem.RemoveDevice(mouse);
		}
		finally
		{
			// The events are static, so unsubscribing in finally stops these handlers from firing
			// in later tests.
			GamepadInputManager.OnGamepadConnected -= on;
			GamepadInputManager.OnGamepadDisconnected -= off;
		}

		// Only the second gamepad raised events, once each way, and the mouse raised none.
		Assert.Equal(new[] { "connected", "disconnected" }, seen);
	}

	[Fact]
	public void AnOpenViewOrThePauseMenuSwitchesToUiAndClearsTheGameplayInput()
	{
		Frame(() =>
		{
			_pad.leftStick.SetValue(new Vector2(1f, 0f));
			_pad.leftStickButton.SetPressed(true);
			_pad.leftTrigger.SetValue(1f);
			_pad.rightTrigger.SetValue(1f);
		});
		Assert.True(_input.RunInput && _input.AdsInput && _input.TriggerInput && _input.MoveInput.x > 0.9f);

		View view = OpenView();
		int before = _input.Calls.Count;
		EngineLoop.Step();
		// Entering UI sends the clearing calls once, in this order, and the mode becomes UI.
		Assert.Equal(new[] { "SetMoveInput(0,0)", "SetTrigger(False,False,False)", "SetRunInput(False)", "SetAdsInput(False)" }, _input.Calls.Skip(before));
		Assert.Equal(InputMode.UI, GamepadInputManager.CurrentMode);
		// The frame after that sends nothing beyond the idle calls.
		Assert.Empty(Frame());
		Assert.False(_input.RunInput || _input.AdsInput || _input.TriggerInput || _input.MoveInput != Vector2.zero);

		view.Close();
		Frame();
		Assert.Equal(InputMode.Gameplay, GamepadInputManager.CurrentMode);
		// The stick still held when the view closes moves the character again at full value.
		Assert.Equal(new Vector2(1f, 0f), _input.MoveInput);

		PauseMenu menu = new GameObject("PauseMenu").AddComponent<PauseMenu>();
		menu.Open();
		Frame();
		// The pause menu switches modes the same way a view does.
		Assert.Equal(InputMode.UI, GamepadInputManager.CurrentMode);
		menu.Close();
		Frame();
		Assert.Equal(InputMode.Gameplay, GamepadInputManager.CurrentMode);
	}

	[Fact]
	public void RunAdsAndTheTriggerHeldThroughAViewAreSentAfterItAsOnAFreshPress()
	{
		Frame(() =>
		{
			_pad.leftStickButton.SetPressed(true);
			_pad.leftTrigger.SetValue(1f);
			_pad.rightTrigger.SetValue(1f);
		});
		View view = OpenView();
		Frame();
		view.Close();

		// Buttons held since before the view are sent after it closes as fresh presses: run, ADS,
		// and a trigger with its pressed flag set.
		Assert.Equal(new[] { "SetRunInput(True)", "SetAdsInput(True)", "SetTrigger(True,True,False)" }, Frame());
	}

	[Fact]
	public void TheLeftStickPastItsDeadZoneMovesAndHoldingL3RunsOnce()
	{
		// 0.575 is sent as 0.5, so the value is rescaled past the dead zone rather than passed
		// through. Holding L3 starts running.
		Assert.Equal(new[] { "SetMoveInput(0.5,0)", "SetRunInput(True)" },
			Frame(() => { _pad.leftStick.SetValue(new Vector2(0.575f, 0f)); _pad.leftStickButton.SetPressed(true); }));
		// Move repeats each frame while held, but run is sent only when it changes.
		Assert.Equal(new[] { "SetMoveInput(0.5,0)" }, Frame());
		// 0.1 lies inside the dead zone, so the move reads zero and is filtered as idle. Releasing
		// L3 sends the stop.
		Assert.Equal(new[] { "SetRunInput(False)" }, Frame(() => { _pad.leftStick.SetValue(new Vector2(0.1f, 0f)); _pad.leftStickButton.SetPressed(false); }));
		Assert.Equal(Vector2.zero, _input.MoveInput);
	}

	[Fact]
	public void LeftTriggerAimsDownSightsOnceAndRightTriggerFiresWithItsEdges()
	{
		// ADS is sent on changes only: on at 0.6, nothing while held, off at 0.4.
		Assert.Equal(new[] { "SetAdsInput(True)" }, Frame(() => _pad.leftTrigger.SetValue(0.6f)));
		Assert.Empty(Frame());
		Assert.Equal(new[] { "SetAdsInput(False)" }, Frame(() => _pad.leftTrigger.SetValue(0.4f)));

		// The trigger flags read as held, pressed this frame and released this frame. 0.2 presses,
		// the held frame clears the press flag, 0.05 releases, and the all-false state after that
		// is filtered as idle.
		Assert.Equal(new[] { "SetTrigger(True,True,False)" }, Frame(() => _pad.rightTrigger.SetValue(0.2f)));
		Assert.Equal(new[] { "SetTrigger(True,False,False)" }, Frame());
		Assert.Equal(new[] { "SetTrigger(False,False,True)" }, Frame(() => _pad.rightTrigger.SetValue(0.05f)));
		Assert.Empty(Frame());
	}

	[Fact]
	public void FaceButtonsBumpersDpadAndStartDoTheirActions()
	{
		// Four presses in one frame give these three InputManager calls in this order, plus one
		// reload request on the player.
		Assert.Equal(new[] { "ToggleNightVision()", "Dash()", "Interact()" }, Frame(() =>
		{
			_pad.buttonSouth.Press();
			_pad.buttonWest.Press();
			_pad.buttonNorth.Press();
			_pad.rightStickButton.Press();
		}));
		Assert.Equal(1, _player.ReloadRequests);
		Assert.True(_input.NightVision);
		Assert.Equal(new[] { "SetSwitchWeaponInput(-1)" }, Frame(() => _pad.leftShoulder.Press()));
		Assert.Equal(new[] { "SetSwitchWeaponInput(1)" }, Frame(() => _pad.rightShoulder.Press()));
		var dpad = new[] { new Vector2(0f, 1f), new Vector2(1f, 0f), new Vector2(0f, -1f), new Vector2(-1f, 0f) };
		// Each direction gets its own frame: up, right and down pick item agents 1 to 3, and left
		// switches the bullet type.
		Assert.Equal(new[] { "SwitchItemAgent(1)", "SwitchItemAgent(2)", "SwitchItemAgent(3)", "SetSwitchBulletTypeInput(1)" },
			dpad.SelectMany(d => Frame(() => _pad.dpad.SetValue(d))));
		_pad.dpad.SetValue(Vector2.zero);

		PauseMenu menu = new GameObject("PauseMenu").AddComponent<PauseMenu>();
		// Start, with a pause menu present, shows it and switches to UI mode.
		Frame(() => _pad.startButton.Press());
		Assert.True(menu.Shown);
		Assert.Equal(InputMode.UI, GamepadInputManager.CurrentMode);
	}

	[Fact]
	public void StartClosesAnOpenViewSelectTheMinimapAndStartTogglesThePauseMenuOncePerPress()
	{
		OpenView();
		Frame();
		Frame(() => _pad.startButton.Press());
		// Start closes the active view.
		Assert.Null(View.ActiveView);
		new GameObject("MiniMap").AddComponent<Duckov.MiniMaps.UI.MiniMapView>().Open();
		Frame();
		// Select closes the open minimap view.
		Frame(() => _pad.selectButton.Press());
		Assert.Null(View.ActiveView);

		PauseMenu menu = new GameObject("PauseMenu").AddComponent<PauseMenu>();
		Frame(() => _pad.startButton.Press());
		// The extra frame checks that the menu is still shown after the frame of the press.
		Frame();
		Assert.True(menu.Shown);
		Frame(() => _pad.startButton.Press());
		// A second press hides it and returns to gameplay mode.
		Assert.False(menu.Shown);
		Assert.Equal(InputMode.Gameplay, GamepadInputManager.CurrentMode);
	}

	[Fact]
	public void BumperAndAChargeASkillReleasingAReleasesItReleasingTheBumperCancels()
	{
		// Keeps only the skill calls, since the same frames may send other actions too.
		string[] Skill(Action set) => Frame(set).Where(c => c.Contains("Skill")).ToArray();

		// A bumper plus A starts the aim and holding sends nothing more. Releasing A releases the
		// skill, while releasing the bumper with A held cancels it instead.
		Assert.Equal(new[] { "StartCharacterSkillAim()" }, Skill(() => { _pad.leftShoulder.SetPressed(true); _pad.buttonSouth.SetPressed(true); }));
		Assert.Empty(Skill(null));
		Assert.Equal(new[] { "ReleaseCharacterSkill()" }, Skill(() => _pad.buttonSouth.SetPressed(false)));
		Assert.Equal(new[] { "StartCharacterSkillAim()" }, Skill(() => _pad.buttonSouth.SetPressed(true)));
		Assert.Equal(new[] { "CancleSkill()" }, Skill(() => _pad.leftShoulder.SetPressed(false)));
		_pad.buttonSouth.SetPressed(false);

		// The right bumper follows the same pattern for item skills.
		Assert.Equal(new[] { "StartItemSkillAim()" }, Skill(() => { _pad.rightShoulder.SetPressed(true); _pad.buttonSouth.SetPressed(true); }));
		Assert.Equal(new[] { "ReleaseItemSkill()" }, Skill(() => _pad.buttonSouth.SetPressed(false)));
		Assert.Equal(new[] { "StartItemSkillAim()" }, Skill(() => _pad.buttonSouth.SetPressed(true)));
		Assert.Equal(new[] { "CancleSkill()" }, Skill(() => _pad.rightShoulder.SetPressed(false)));
		// None of these chords produced a Dash call.
		Assert.DoesNotContain("Dash()", _input.Calls);
	}

	[Fact]
	public void TheRightStickAddsAVirtualMouseDeltaHeldInsideTheAimCircle()
	{
		// Clears the aim state that the static controller keeps between tests.
		GamepadAimController.ResetAim();
		Mouse mouse = InputSystem.AddDevice<Mouse>();
		_input.AimMousePosition = new Vector2(960f, 540f);
		// Steps one frame at a time and records the x delta given to the InputManager, rounded to
		// two places.
		float[] Deltas(int frames) => Enumerable.Range(0, frames).Select(_ => { EngineLoop.Step(); return MathF.Round(_input.AimMouseDelta.x, 2); }).ToArray();

		_pad.rightStick.SetValue(new Vector2(1f, 0f));
		// At base sensitivity 300 the first frame adds 300 px. The second is cut to 240, stopping
		// the offset at 540 px from the centre, and the third adds nothing.
		Assert.Equal(new[] { 300f, 240f, 0f }, Deltas(3));

		// The mouse takes the aim back to the centre; after 0.3 s without stick input the circle resyncs from there.
		_pad.rightStick.SetValue(Vector2.zero);
		mouse.delta.SetValue(new Vector2(-540f, 0f));
		EngineLoop.Step();
		mouse.delta.SetValue(Vector2.zero);
		EngineLoop.Run(16);
		_player.IsInAdsInput = true;
		_pad.rightStick.SetValue(new Vector2(1f, 0f));
		// With ADS held, the same full stick adds 150, the ADS sensitivity.
		Assert.Equal(new[] { 150f }, Deltas(1));

		mouse.delta.SetValue(new Vector2(5f, 0f));
		OpenView();
		EngineLoop.Step();
		// With a view open, the pad adds nothing and the mouse delta of 5 passes through
		// unchanged.
		Assert.Equal(new[] { 5f }, Deltas(1));
		View.ActiveView.Close();
		EngineLoop.Step();
		InputSystem.RemoveDevice(_pad);
		// With the pad removed, the mouse delta still passes through.
		Assert.Equal(new[] { 5f }, Deltas(1));
	}

	[Fact]
	public void TheAimPointTurnsWithTheStickMeetsTheGroundAndIsPulledToTheNearestLiveEnemy()
	{
		GameObject ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Ground") };
		// A flat 200 by 200 collider on the Ground layer for the aim ray to hit.
		ground.AddComponent<BoxCollider>().size = new Vector3(200f, 0f, 200f);
		// A live enemy, a teammate, a dead enemy and a farther enemy, each with a hitbox on the
		// DamageReceiver layer, so assist has to pick out the nearest live enemy.
		foreach ((string name, Vector3 at, Teams team, float health) in new[]
		{
			("Enemy", new Vector3(10f, 0f, 2f), Teams.scav, 100f), ("Mate", new Vector3(8f, 0f, 0f), Teams.player, 100f),
			("Dead", new Vector3(9f, 0f, 0.5f), Teams.scav, 0f), ("Far", new Vector3(20f, 0f, 0f), Teams.scav, 100f),
		})
		{
			CharacterMainControl other = new GameObject(name).AddComponent<CharacterMainControl>();
			other.transform.position = at;
			other.Team = team;
			other.Health = other.gameObject.AddComponent<Health>();
			other.Health.CurrentHealth = health;
			GameObject hitbox = new GameObject("Hitbox") { layer = LayerMask.NameToLayer("DamageReceiver") };
			hitbox.AddComponent<Collider>();
			hitbox.transform.SetParent(other.transform, false);
		}

		GamepadAimController.ResetAim();
		GamepadAimController.EnableAimAssist = false;
		EngineLoop.Step(0.3f); // 300 °/s for 0.3 s: a quarter turn to the right
		// With assist off, a quarter turn right puts the point 50 units along x.
		Near(new Vector3(50f, 0f, 0f), GamepadAimController.GetAimPoint(_player, new Vector2(1f, 0f)));

		GamepadAimController.ResetAim();
		GamepadAimController.EnableAimAssist = true;
		// With assist on, the point moves off the x axis toward the live scav at (10, 0, 2).
		Near(new Vector3(38f, 0f, 0.6f), GamepadAimController.GetAimPoint(_player, new Vector2(1f, 0f)));

		GamepadAimController.ResetAim();
		EngineLoop.Step(0.1f); // 30° down from 2 m up: the ray meets the ground 4 m on
		// 4 m along a ray pointing 30° down lies 4 × cos 30° = 3.4641 m ahead.
		Near(new Vector3(0f, 0.5f, 3.4641f), GamepadAimController.GetAimPoint(_player, new Vector2(0f, -1f)));

		GamepadAimController.ResetAim();
		Vector3 point = Vector3.zero;
		for (int i = 0; i < 8; i++)
		{
			EngineLoop.Step(0.1f); // 240° of stick up in all: the aim stops 1° short of straight up, still facing forward
			point = GamepadAimController.GetAimPoint(_player, new Vector2(0f, 1f));
		}
		// Being 1° short of vertical at 50 units gives a height of 50·cos 1° and a forward offset
		// of 50·sin 1°.
		Near(new Vector3(0f, 50f * MathF.Cos(MathF.PI / 180f), 50f * MathF.Sin(MathF.PI / 180f)), point);
	}

	[Fact]
	public void RumblesSetTheMotorsAndTheNextGameplayFrameAfterTheirTimeStopsThem()
	{
		GamepadGameplayBridge.TriggerHitVibration(25f);
		// A hit of 25 gives a low motor speed of 0.25 and a high of 0.35.
		Assert.Equal((0.25f, 0.35f), (_pad.lowFrequencyMotorSpeed, _pad.highFrequencyMotorSpeed));
		EngineLoop.Step(0.1f);
		Assert.Equal(0.25f, _pad.lowFrequencyMotorSpeed);
		EngineLoop.Step(0.1f);
		// The hit rumble is still on at 0.1 s and has stopped by 0.2 s.
		Assert.Equal((0f, 0f), (_pad.lowFrequencyMotorSpeed, _pad.highFrequencyMotorSpeed));

		GamepadGameplayBridge.TriggerShootVibration();
		Assert.Equal((0.3f, 0.5f), (_pad.lowFrequencyMotorSpeed, _pad.highFrequencyMotorSpeed));
		EngineLoop.Step(0.05f);
		Assert.Equal(0.3f, _pad.lowFrequencyMotorSpeed);
		EngineLoop.Step(0.1f);
		// The shoot rumble is still on at 0.05 s and has stopped by 0.15 s.
		Assert.Equal(0f, _pad.lowFrequencyMotorSpeed);

		GamepadGameplayBridge.TriggerDeathVibration();
		View view = OpenView();
		EngineLoop.Step(0.5f);
		// After 0.5 s with a view open the motors are still running, because only gameplay frames
		// stop them.
		Assert.Equal((0.8f, 1f), (_pad.lowFrequencyMotorSpeed, _pad.highFrequencyMotorSpeed));
		view.Close();
		EngineLoop.Step();
		// The first gameplay frame after the view closes stops them.
		Assert.Equal(0f, _pad.highFrequencyMotorSpeed);
	}
}
