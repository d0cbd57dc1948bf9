/*
 * Activates NoDurabilityLoss and checks that setting an item's DurabilityLoss to 5 reads back as
 * 0, through the property and in the Variables entry. The -1 fallback there shows the entry exists
 * and holds 0.
 */
using System.Collections.Generic;
using ItemStatsSystem;
using UnityEngine;
using Xunit;

public class NoDurabilityLossTests
{
	[Fact]
	public void DurabilityLossIsAlwaysZero()
	{
		EngineLoop.Reset();
		var logTypes = new List<LogType>();
		Application.logMessageReceived += (m, t, type) => logTypes.Add(type);
		ModTest.Activate("NoDurabilityLoss");
		EngineLoop.Step();
		// Loading Harmony from the DLL's own resource (OnEnable) did not fail.
		Assert.DoesNotContain(LogType.Exception, logTypes);
		var gun = new GameObject("gun").AddComponent<Item>();
		gun.DurabilityLoss = 5f;
		Assert.Equal(0f, gun.DurabilityLoss);
		Assert.Equal(0f, gun.Variables.GetFloat("DurabilityLoss", -1f));
	}
}
