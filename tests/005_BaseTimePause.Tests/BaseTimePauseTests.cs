/*
 * Runs the BaseTimePause mod through the test engine loop and checks three things. In a base scene
 * game time stays still while real played time keeps counting. Scene loads switch this both ways
 * and log one line per switch. A second mod instance leaves a single Harmony prefix on
 * GameClock.Update.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BaseTimePauseTests
{
	private readonly List<string> _log = new List<string>();
	private readonly GameClock _clock;

	public BaseTimePauseTests()
	{
		EngineLoop.Reset();
		// Removes patches that an earlier test left under the mod's Harmony id, so the prefix
		// count starts from none.
		new Harmony("tests").UnpatchAll("base.time.pause");
		Application.logMessageReceived += (m, t, type) => _log.Add(m);
		_clock = new GameObject("clock").AddComponent<GameClock>();
	}

	[Fact]
	public void InTheBaseOnlyRealTimeRunsAndSceneLoadsSwitchIt()
	{
		SceneManager.LoadScene("Level_base_scenev2_Main");
		ModTest.Activate("BaseTimePause");
		EngineLoop.Run(3);
		Assert.Equal(0d, _clock.GameTime);
		// Three frames give 0.06 s of real time, so each default step is 0.02 s, and all of it
		// passes while game time stays at 0.
		Assert.Equal(0.06, _clock.RealTimePlayed, 5);

		SceneManager.LoadScene("Level_Farm");
		EngineLoop.Run(2);
		Assert.Equal(0.04, _clock.GameTime, 5);
		SceneManager.LoadScene("Base_SceneV2");
		EngineLoop.Run(2);
		Assert.Equal(0.04, _clock.GameTime, 5);
		// Seven frames have run in all (3 + 2 + 2), so real time is 0.14 s, but only the two Farm
		// frames reached game time.
		Assert.Equal(0.14, _clock.RealTimePlayed, 5);
		Assert.Equal(new[] { "[基地时间暂停] 进入基地 - 时间暂停", "[基地时间暂停] 离开基地 - 时间恢复", "[基地时间暂停] 进入基地 - 时间暂停" },
			_log.Where(m => m.Contains("基地 - ")));
	}

	[Fact]
	public void ASecondInstanceDestroysItselfSoThePatchIsAppliedOnce()
	{
		ModTest.Activate("BaseTimePause");
		// A null result means the second instance removed itself and did not patch again.
		Assert.True(ModTest.Activate("BaseTimePause") == null);
		EngineLoop.Step();
		Patches patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(GameClock), "Update"));
		Assert.Single(patches.Prefixes);
		Assert.Single(_log, "[基地时间暂停] Harmony patch applied successfully");
	}
}
