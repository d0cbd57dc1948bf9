using ItemStatsSystem;
using UnityEngine;
using Xunit;

public class NoDurabilityLossTests
{
	[Fact]
	public void DurabilityLossIsAlwaysZero()
	{
		EngineLoop.Reset();
		ModTest.Activate("NoDurabilityLoss");
		EngineLoop.Step();
		var gun = new GameObject("gun").AddComponent<Item>();
		gun.DurabilityLoss = 5f;
		Assert.Equal(0f, gun.DurabilityLoss);
		Assert.Equal(0f, gun.Variables.GetFloat("DurabilityLoss", -1f));
	}
}
