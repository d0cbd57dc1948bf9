/*
 * Checks that activating the storage mod lifts the recalculated capacity from a base of 100 to 900
 * only once, and that deactivating every active instance brings it back to 100.
 */
using Duckov.Modding;
using UnityEngine;
using Xunit;

public class StorageCapacityTests
{
	private readonly PlayerStorage _storage;

	public StorageCapacityTests()
	{
		EngineLoop.Reset();
		_storage = new GameObject("storage").AddComponent<PlayerStorage>();
	}

	private int Recalculate()
	{
		_storage.RecalculateStorageCapacity();
		return _storage.Capacity;
	}

	[Fact]
	public void ActiveModAddsEightHundredOnceAndDeactivationRestoresTheBase()
	{
		ModBehaviour mod = ModTest.Activate("大仓库Mod");
		Assert.Equal(900, Recalculate());

		// Re-enabling the same instance and activating a second one must not stack the 800 again.
		mod.enabled = false;
		mod.enabled = true;
		ModBehaviour second = ModTest.Activate("大仓库Mod");
		Assert.Equal(900, Recalculate());

		ModLoader.Deactivate(second);
		ModLoader.Deactivate(mod);
		Assert.Equal(100, Recalculate());
	}
}
