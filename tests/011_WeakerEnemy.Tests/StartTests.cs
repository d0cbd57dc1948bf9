/*
 * Checks WeakerEnemy start-up: a missing Data.txt is created and strength keeps its default of 1.
 * The first non-empty line sets strength only when it parses as a number.
 */
using System;
using System.IO;
using UnityEngine;
using WeakerEnemy;
using Xunit;

public class StartTests
{
	private static readonly string DataPath = Path.Combine(AppContext.BaseDirectory, "Data.txt");

	public StartTests()
	{
		EngineLoop.Reset();
		File.Delete(DataPath);
		// Strength is zeroed so that the asserted 1 can only come from Start.
		ModBehaviour.strength = 0f;
	}

	private static void Start()
	{
		ModTest.Activate("WeakerEnemy");
		EngineLoop.Step();
	}

	[Fact]
	public void StartCreatesTheMissingDataFileAndKeepsTheDefault()
	{
		Start();
		Assert.True(File.Exists(DataPath));
		Assert.Equal(1f, ModBehaviour.strength);
		Assert.Equal("0Harmony", HarmonyLoad.Load0Harmony().GetName().Name);
	}

	[Theory]
	[InlineData("\n2\n3", 2f)]
	[InlineData("strong\n2", 1f)]
	public void TheFirstNonEmptyLineIsTheStrengthWhenItParses(string text, float expected)
	{
		File.WriteAllText(DataPath, text);
		Start();
		Assert.Equal(expected, ModBehaviour.strength);
	}
}
