/*
 * Checks that the NoInspectTime mod pins a lootbox's private inspect timer at 9999 on frames while
 * it is being looted, and leaves the timer alone once looting has stopped.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class InspectTests
{
	[Fact]
	public void WhileLootingTheBoxNeedsNoInspectionAndAfterStopItIsLeftAlone()
	{
		EngineLoop.Reset();
		var box = new GameObject("box").AddComponent<InteractableLootbox>();
		FieldInfo timer = typeof(InteractableLootbox).GetField("inspectTimer", BindingFlags.Instance | BindingFlags.NonPublic);
		ModTest.Activate("NoInspectTime");
		EngineLoop.Step();

		box.StartLoot();
		EngineLoop.Step();
		Assert.Equal(9999f, timer.GetValue(box));

		box.StopLoot();
		// Zeroing the timer after StopLoot shows that a later frame no longer overwrites it.
		timer.SetValue(box, 0f);
		EngineLoop.Step();
		Assert.Equal(0f, timer.GetValue(box));
	}
}
