/*
 * Gives DecomposeDatabase one formula, activates FragmentDecomposition and toggles it off and on.
 * A single formula for item 309 is appended, returning two of item 308, and the rebuilt lookup
 * finds it next to the old one. Deactivation removes the mod's Harmony patches. With no database
 * instance, an error is logged instead.
 */
using System.Collections.Generic;
using System.Linq;
using Duckov.Economy;
using Duckov.Modding;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class FragmentDecompositionTests
{
	/// <summary>
	/// Reads and writes the database's private entries array directly.
	/// </summary>
	private static readonly AccessTools.FieldRef<DecomposeDatabase, DecomposeFormula[]> Entries =
		AccessTools.FieldRefAccess<DecomposeDatabase, DecomposeFormula[]>("entries");

	private readonly List<(string, LogType)> _log = new List<(string, LogType)>();

	public FragmentDecompositionTests()
	{
		EngineLoop.Reset();
		Application.logMessageReceived += (m, t, type) => _log.Add((m, type));
	}

	[Fact]
	public void EnablingAddsTheShardFormulaOnceAndRebuildsTheLookUp()
	{
		var database = DecomposeDatabase.Instance = ScriptableObject.CreateInstance<DecomposeDatabase>();
		Entries(database) = new[] { new DecomposeFormula { item = 100, valid = true } };
		database.RebuildDictionary();
		ModBehaviour mod = ModTest.Activate("FragmentDecomposition");
		// Disabling and enabling runs the enable path a second time, yet the list still ends up
		// with one 309 entry.
		mod.enabled = false;
		mod.enabled = true;

		Assert.Equal(new[] { 100, 309 }, Entries(database).Select(f => f.item));
		DecomposeFormula shard = database.GetFormula(309);
		Assert.True(shard.valid);
		Assert.Equal((308, 2L), (shard.result.items.Single().id, shard.result.items.Single().amount));
		Assert.NotNull(database.GetFormula(100));
		ModLoader.Deactivate(mod);
		Assert.False(Harmony.HasAnyPatches("FragmentDecomposition.Patcher"));
	}

	[Fact]
	public void WithoutADatabaseTheErrorIsLoggedAndNothingIsAdded()
	{
		DecomposeDatabase.Instance = null;
		ModTest.Activate("FragmentDecomposition");
		Assert.Contains(("DecomposeDatabase.Instance is null! Deferring injection.", LogType.Error), _log);
	}
}
