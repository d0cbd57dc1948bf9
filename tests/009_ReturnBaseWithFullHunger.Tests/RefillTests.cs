/*
 * Sets the main character's water to 20 and energy to 30, activates ReturnBaseWithFullHunger and
 * steps frames. Outside a raid, once the level is inited, both values rise to 100 with one log
 * line per refill. Before init, or on a raid map, nothing changes and nothing is logged.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RefillTests
{
	private readonly LevelManager _level;
	private readonly CharacterMainControl _main;
	private readonly List<string> _log = new List<string>();

	public RefillTests()
	{
		EngineLoop.Reset();
		// A static flag, reset here so that a true left by a previous test does not leak in.
		LevelManager.LevelInited = false;
		_level = new GameObject("level").AddComponent<LevelManager>();
		_main = new GameObject("main").AddComponent<CharacterMainControl>();
		CharacterMainControl.Main = _main;
		_main.CurrentWater = 20f;
		_main.CurrentEnergy = 30f;
		Application.logMessageReceived += (message, trace, type) => _log.Add(message);
		ModTest.Activate("ReturnBaseWithFullHunger");
	}

	[Fact]
	public void OutsideARaidWaterAndEnergyAreRefilledOncePerRefill()
	{
		LevelManager.LevelInited = true;
		EngineLoop.Run(3);
		Assert.Equal(100f, _main.CurrentWater);
		Assert.Equal(100f, _main.CurrentEnergy);
		// Three frames gave one log line, so frames that start at full values add no further line.
		Assert.Single(_log, "max water and energy");

		_main.CurrentEnergy = 50f;
		EngineLoop.Step();
		Assert.Equal(100f, _main.CurrentEnergy);
		// Lowering energy again brings a second refill and a second log line.
		Assert.Equal(2, _log.FindAll(m => m == "max water and energy").Count);
	}

	[Fact]
	public void InARaidOrBeforeTheLevelIsInitedNothingChanges()
	{
		EngineLoop.Run(2);
		Assert.Equal(20f, _main.CurrentWater);

		LevelManager.LevelInited = true;
		_level.IsRaidMap = true;
		EngineLoop.Run(2);
		Assert.Equal(20f, _main.CurrentWater);
		Assert.Equal(30f, _main.CurrentEnergy);
		Assert.Empty(_log);
	}
}
