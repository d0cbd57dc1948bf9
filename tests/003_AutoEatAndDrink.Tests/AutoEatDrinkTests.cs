/*
 * Drives the AutoEatAndDrink mod against a main character whose bag holds tagged items, advancing
 * the engine clock and then reading energy, water, stack counts, popped texts and captured log
 * lines. Each test starts from a reset engine with no config file beside the test binary, so
 * defaults apply unless a test writes one. The constructor wires health, the character item and
 * its inventory, then publishes the character through CharacterMainControl.Main, which is where
 * the mod finds who to feed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Duckov.ItemUsage;
using Duckov.Utilities;
using ItemStatsSystem;
using UnityEngine;
using Xunit;

public class AutoEatDrinkTests : IDisposable
{
	/// <summary>
	/// The mod reads its config from this path; its "not found" log names it exactly.
	/// </summary>
	private static readonly string Config = Path.Combine(AppContext.BaseDirectory, "config.ini");
	private readonly List<string> _log = new List<string>();
	private readonly CharacterMainControl _main;
	private readonly Inventory _bag;

	public AutoEatDrinkTests()
	{
		EngineLoop.Reset();
		// Deleting here and in Dispose keeps the config written by one test from changing the
		// defaults in another.
		File.Delete(Config);
		// Every log message is kept so tests can match the mod's prefixed lines.
		Application.logMessageReceived += (m, t, type) => _log.Add(m);
		_main = new GameObject("main").AddComponent<CharacterMainControl>();
		_main.Health = _main.gameObject.AddComponent<Health>();
		_main.CharacterItem = new GameObject("character").AddComponent<Item>();
		_main.CharacterItem.Inventory = _bag = _main.CharacterItem.gameObject.AddComponent<Inventory>();
		CharacterMainControl.Main = _main;
	}

	public void Dispose() => File.Delete(Config);

	/// <summary>A tagged item in the bag; energy and water come from a FoodDrink, or from stats when given as such.</summary>
	private Item Add(string name, string tag, float energy, float water, bool asStats = false, int value = 10, int stack = 1)
	{
		var item = new GameObject(name).AddComponent<Item>();
		item.Tags.Add(Tag.Make(tag));
		item.Value = value;
		item.MaxStackCount = item.StackCount = stack;
		if (asStats)
		{
			// Restore plus Change gives the wanted totals: water with energy -5 and water 35
			// becomes ThirstRestore 20, ThirstChange 15 and EnergyChange -5, and the drink test
			// then sees +35 water and -5 energy.
			item.Stats.Add(new Stat(tag == "Food" ? "EnergyRestore" : "ThirstRestore", 20f));
			item.Stats.Add(new Stat("EnergyChange", energy - (tag == "Food" ? 20f : 0f)));
			item.Stats.Add(new Stat("ThirstChange", water - (tag == "Food" ? 0f : 20f)));
		}
		else
		{
			FoodDrink fd = item.gameObject.AddComponent<FoodDrink>();
			fd.energyValue = energy;
			fd.waterValue = water;
		}
		_bag.AddItem(item);
		return item;
	}

	[Fact]
	public void LowEnergyEatsTheBestFoodOnceASecond()
	{
		_main.CurrentEnergy = 30f;
		_main.CurrentWater = 80f;
		Item bread = Add("bread", "Food", 20f, 0f, stack: 3);
		Item fish = Add("salted fish", "Food", 30f, -40f, asStats: true);
		ModTest.Activate("AutoEatAndDrink");
		Assert.Contains(_log, m => m == "[AutoEatAndDrink] Config file not found, using defaults. Path: " + Config);
		// Half a second is not enough; nothing is eaten until a full second has passed.
		EngineLoop.Step(0.5f);
		Assert.Equal(30f, _main.CurrentEnergy);

		// By the weighting in the drink test, the fish scores 30 - 40 * 0.8 = -2 against the
		// bread's 20, so one bread is eaten and the fish stays.
		EngineLoop.Step(0.5f);
		Assert.Equal(50f, _main.CurrentEnergy);
		Assert.Equal(80f, _main.CurrentWater);
		Assert.Equal(2, bread.StackCount);
		Assert.Same(_bag, fish.InInventory);
		Assert.Equal(new[] { "Auto ate bread, Energy +20" }, _main.PoppedTexts);
	}

	[Fact]
	public void TheLastUnitOfAStackIsEatenOnceAndLeavesTheBag()
	{
		_main.CurrentEnergy = 30f;
		_main.CurrentWater = 80f;
		Item cracker = Add("cracker", "Food", 20f, 0f, stack: 5);
		// A single unit in a stack that could hold five: eating it must empty the bag rather than
		// leave a zero-count item.
		cracker.StackCount = 1;
		ModTest.Activate("AutoEatAndDrink");
		EngineLoop.Step(1f);
		Assert.Equal(50f, _main.CurrentEnergy);
		Assert.Empty(_bag.Content);

		// Energy is lowered again to prove the emptied bag yields nothing more and only one popup
		// was shown.
		_main.CurrentEnergy = 30f;
		EngineLoop.Step(1f);
		Assert.Equal(30f, _main.CurrentEnergy);
		Assert.Single(_main.PoppedTexts);
	}

	[Fact]
	public void LowWaterDrinksTheBestAffordableDrinkAndRemovesIt()
	{
		_main.CurrentEnergy = 80f;
		_main.CurrentWater = 20f;
		// Its value of 2000 is above the default price limit, so it is skipped and logged.
		Add("juice", "Drink", 0f, 60f, value: 2000);
		Item water = Add("water", "Drink", -5f, 35f, asStats: true);
		Add("soda", "Drink", -30f, 40f);
		ModTest.Activate("AutoEatAndDrink");
		EngineLoop.Step(1f);
		// soda: 40 - 30 * 0.8 = 16 < 35 - 5 * 0.8; the juice is too dear.
		Assert.Equal(55f, _main.CurrentWater);
		Assert.Equal(75f, _main.CurrentEnergy);
		Assert.Null(water.InInventory);
		Assert.Equal(new[] { "Auto drank water, Water +35" }, _main.PoppedTexts);
		Assert.Contains("[AutoEatAndDrink] Skipped expensive item: juice (Value 2000)", _log);
	}

	[Fact]
	public void NothingIsConsumedWhenDeadAbsentOrWithoutAQualifyingItem()
	{
		// Both needs are low, so any qualifying item would be used; salt raises no energy and
		// never qualifies.
		_main.CurrentEnergy = _main.CurrentWater = 10f;
		Add("salt", "Food", 0f, -10f);
		Item bread = Add("bread", "Food", 20f, 0f);
		// First a dead character, then no main character, then alive and present with only salt
		// left; none of the three may consume anything.
		_main.Health.CurrentHealth = 0f;
		ModTest.Activate("AutoEatAndDrink");
		EngineLoop.Step(1f);
		CharacterMainControl.Main = null;
		EngineLoop.Step(1f);
		CharacterMainControl.Main = _main;
		_main.Health.CurrentHealth = 50f;
		_bag.RemoveItem(bread);
		EngineLoop.Step(1f);
		Assert.Equal(10f, _main.CurrentEnergy);
		Assert.Equal(10f, _main.CurrentWater);
		Assert.Empty(_main.PoppedTexts);
	}

	[Fact]
	public void ConfigBesideTheDllSetsTheLimitsAndChineseGivesChineseTexts()
	{
		// Thresholds are static: these values keep the other tests' cases valid whatever the order.
		File.WriteAllLines(Config, new[] { "EnergyThreshold=60.5", "ThirstThreshold=50", "MaxItemValue=1500" });
		// Simplified Chinese switches both the log line and the popup to the Chinese texts.
		Application.systemLanguage = SystemLanguage.ChineseSimplified;
		// 60.25 is just under the configured 60.5, and the bread's 1200 is under the configured
		// MaxItemValue of 1500, so it is eaten.
		_main.CurrentEnergy = 60.25f;
		Add("bread", "Food", 20f, 0f, value: 1200);
		ModTest.Activate("AutoEatAndDrink");
		EngineLoop.Step(1f);
		Assert.Contains(_log, m => m.StartsWith("[自动吃喝] 配置加载完毕: 能量=60"));
		Assert.Equal(80.25f, _main.CurrentEnergy);
		Assert.Equal(new[] { "自动食用 bread，能量+20" }, _main.PoppedTexts);
	}
}
