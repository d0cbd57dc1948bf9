/*
 * Raises the player's storage capacity by 800 by attaching a handler to PlayerStorage's
 * capacity-recalculation event while the mod is enabled, and detaching it when disabled or
 * destroyed.
 */
using UnityEngine;
using Duckov.Modding;

namespace 大仓库Mod
{
	public class ModBehaviour : Duckov.Modding.ModBehaviour
	{
		private const int ExtraCapacity = 800;
		/// <summary>
		/// Static, so one flag covers every instance and keeps the handler from being attached
		/// twice.
		/// </summary>
		private static bool s_Hooked;

		private void Awake()
		{
			Debug.Log("大仓库Mod Loaded!!!");
			// OnEnable also calls Hook, and the flag makes that second call return early.
			Hook();
		}

		private void OnEnable()
		{
			Hook();
		}

		private void OnDisable()
		{
			Unhook();
		}

		private void OnDestroy()
		{
			Unhook();
		}

		private static void Hook()
		{
			if (s_Hooked)
			{
				return;
			}
			// 防止重复绑定后出现重复叠加
			PlayerStorage.OnRecalculateStorageCapacity -= ModifyCapacity;
			PlayerStorage.OnRecalculateStorageCapacity += ModifyCapacity;
			s_Hooked = true;
		}

		private static void Unhook()
		{
			if (!s_Hooked)
			{
				return;
			}
			PlayerStorage.OnRecalculateStorageCapacity -= ModifyCapacity;
			s_Hooked = false;
		}

		private static void ModifyCapacity(PlayerStorage.StorageCapacityCalculationHolder holder)
		{
			if (holder == null)
			{
				return;
			}
			// Adds to the value already in the holder, so a capacity of 100 becomes 900.
			holder.capacity += ExtraCapacity;
		}
	}
}
