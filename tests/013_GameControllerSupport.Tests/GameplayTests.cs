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
		return _input.Calls.Skip(before).Where(c => c != "SetMoveInput(0,0)" && c != "SetTrigger(False,False,False)").ToArray();
	}

	private static View OpenView()
	{
		View view = new GameObject("Inventory").AddComponent<View>();
		view.Open();
		return view;
	}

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
			GamepadInputManager.OnGamepadConnected -= on;
			GamepadInputManager.OnGamepadDisconnected -= off;
		}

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
		Assert.Equal(new[] { "SetMoveInput(0,0)", "SetTrigger(False,False,False)", "SetRunInput(False)", "SetAdsInput(False)" }, _input.Calls.Skip(before));
		Assert.Equal(InputMode.UI, GamepadInputManager.CurrentMode);
		Assert.Empty(Frame());
		Assert.False(_input.RunInput || _input.AdsInput || _input.TriggerInput || _input.MoveInput != Vector2.zero);

		view.Close();
		Frame();
		Assert.Equal(InputMode.Gameplay, GamepadInputManager.CurrentMode);
		Assert.Equal(new Vector2(1f, 0f), _input.MoveInput);

		PauseMenu menu = new GameObject("PauseMenu").AddComponent<PauseMenu>();
		menu.Open();
		Frame();
		Assert.Equal(InputMode.UI, GamepadInputManager.CurrentMode);
		menu.Close();
		Frame();
		Assert.Equal(InputMode.Gameplay, GamepadInputManager.CurrentMode);
	}
}
