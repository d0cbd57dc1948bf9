/*
 * Activates InstantBuildingUpgrade and checks a requirement built before activation. It reads one
 * second while the mod is on, and its stored two hours again after deactivation.
 */
using System;
using Duckov.Modding;
using Duckov.PerkTrees;
using UnityEngine;
using Xunit;

public class InstantUpgradeTests
{
	[Fact]
	public void WhileEnabledUpgradesTakeOneSecondAndDisablingRestoresTheTime()
	{
		EngineLoop.Reset();
		var requirement = new PerkRequirement { requireTime = TimeSpan.FromHours(2).Ticks };
		ModBehaviour mod = ModTest.Activate("InstantBuildingUpgrade");
		Assert.Equal(TimeSpan.FromSeconds(1), requirement.RequireTime);

		ModLoader.Deactivate(mod);
		Assert.Equal(TimeSpan.FromHours(2), requirement.RequireTime);
	}
}
