// Stand-in for the game's player input types (global namespace): InputManager keeps what it is given, CharacterInputControl feeds it each frame.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ItemStatsSystem;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>The character's input sink: each call is kept as state and in the call log.</summary>
public partial class InputManager : MonoBehaviour
{
	private Vector2 _aimMousePosCache;

	/// <summary>Stand-in: every call, in order, e.g. "Dash()", "SwitchItemAgent(2)".</summary>
	public List<string> Calls { get; } = new List<string>();

	public Vector2 MoveInput { get; private set; }
	public bool RunInput { get; private set; }
	public bool AdsInput { get; private set; }
	public bool TriggerInput { get; private set; }
	public bool NightVision { get; private set; }
	public Vector2 AimMouseDelta { get; private set; }

	/// <summary>The aim point on screen, which the mouse delta moves.</summary>
	public Vector2 AimMousePosition
	{
		get => _aimMousePosCache;
		set => _aimMousePosCache = value;
	}

	private void Record(string call) => Calls.Add(call);

	public void SetMoveInput(Vector2 dir)
	{
		MoveInput = dir;
		Record($"SetMoveInput({dir.x:0.###},{dir.y:0.###})");
	}

	public void SetRunInput(bool run)
	{
		RunInput = run;
		Record($"SetRunInput({run})");
	}

	public void SetAdsInput(bool ads)
	{
		AdsInput = ads;
		Record($"SetAdsInput({ads})");
	}

	public void SetTrigger(bool trigger, bool triggerDown, bool triggerUp)
	{
		TriggerInput = trigger;
		Record($"SetTrigger({trigger},{triggerDown},{triggerUp})");
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SetAimInputUsingMouse(Vector2 mouseDelta)
	{
		AimMouseDelta = mouseDelta;
		_aimMousePosCache += mouseDelta;
	}

	public void ToggleNightVision()
	{
		NightVision = !NightVision;
		Record("ToggleNightVision()");
	}

	public void Dash() => Record("Dash()");

	public void Interact() => Record("Interact()");

	public void SwitchItemAgent(int index) => Record($"SwitchItemAgent({index})");

	public void SetSwitchBulletTypeInput(int dir) => Record($"SetSwitchBulletTypeInput({dir})");

	public void StartCharacterSkillAim() => Record("StartCharacterSkillAim()");

	public void ReleaseCharacterSkill() => Record("ReleaseCharacterSkill()");

	public void StartItemSkillAim() => Record("StartItemSkillAim()");

	public void ReleaseItemSkill() => Record("ReleaseItemSkill()");

	public void CancleSkill() => Record("CancleSkill()");
}

/// <summary>Reads the player's devices each frame and hands the mouse movement to the level's InputManager.</summary>
public partial class CharacterInputControl : MonoBehaviour
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void Update()
	{
		InputManager inputManager = LevelManager.Instance != null ? LevelManager.Instance.InputManager : null;
		if (inputManager != null)
		{
			inputManager.SetAimInputUsingMouse(Mouse.current != null ? Mouse.current.delta.ReadValue() : Vector2.zero);
		}
	}
}

public partial class LevelManager
{
	public InputManager InputManager { get; set; }
}

public enum Teams
{
	player,
	scav,
}

public partial class CharacterMainControl
{
	public bool IsInAdsInput { get; set; }

	public Teams Team { get; set; }

	/// <summary>Stand-in: how many reloads were asked for.</summary>
	public int ReloadRequests { get; private set; }

	public bool TryToReload(Item preferedBulletToLoad = null)
	{
		ReloadRequests++;
		return true;
	}
}
