/*
 * Tells a slot collection's owner how many gem slots and totem slots the collection holds, and
 * recounts whenever any slot's content changes. Attach puts one component on the collection's
 * GameObject and binds it. Bind subscribes to each slot's change event and runs a first sync.
 * OnDestroy removes those subscriptions.
 */
using System;
using System.Linq;
using ItemStatsSystem;
using ItemStatsSystem.Items;
using UnityEngine;

namespace MoreTotem;

internal sealed class GemOwnerSyncer : MonoBehaviour
{
	private SlotCollection _col;

	private bool _wired;

	/// <summary>
	/// Reuses an existing component, so repeated calls rebind instead of stacking components; null
	/// does nothing.
	/// </summary>
	public static void Attach(SlotCollection col)
	{
		if (col == null)
		{
			return;
		}
		GameObject gameObject = col.gameObject;
		GemOwnerSyncer gemOwnerSyncer = gameObject.GetComponent<GemOwnerSyncer>();
		if (gemOwnerSyncer == null)
		{
			gemOwnerSyncer = gameObject.AddComponent<GemOwnerSyncer>();
		}
		gemOwnerSyncer.Bind(col);
	}

	private void Bind(SlotCollection col)
	{
		// Already subscribed to this same collection, so it only recounts.
		if (_col == col && _wired)
		{
			TrySync();
			return;
		}
		_col = col;
		Wire();
		TrySync();
	}

	private void Wire()
	{
		if (_col == null || _col.list == null)
		{
			return;
		}
		try
		{
			foreach (Slot slot in _col.list)
			{
				if (slot == null)
				{
					continue;
				}
				try
				{
					// Removing first stops the handler being added twice when Wire runs again.
					slot.onSlotContentChanged -= OnSlotChanged;
				}
				catch
				{
				}
				slot.onSlotContentChanged += OnSlotChanged;
			}
			// Set only if the loop finishes without throwing; otherwise the next Bind wires again.
			_wired = true;
		}
		catch
		{
		}
	}

	private void OnDestroy()
	{
		if (_col != null && _col.list != null)
		{
			foreach (Slot slot in _col.list)
			{
				try
				{
					slot.onSlotContentChanged -= OnSlotChanged;
				}
				catch
				{
				}
			}
			_wired = false;
		}
	}

	private void OnSlotChanged(Slot slot)
	{
		TrySync();
	}

	private void TrySync()
	{
		try
		{
			if (_col == null || _col.list == null)
			{
				return;
			}
			int gemCount = 0;
			try
			{
				gemCount = _col.list.Count(ModBehaviour.IsGemSlotProxy);
			}
			catch
			{
			}
			int totemCount = 0;
			try
			{
				// Matches "totem" anywhere in key or display name, ignoring case, so a key like
				// "WeaponTotem2" counts.
				totemCount = _col.list.Count((Slot s) => s != null && ((s.Key?.IndexOf("totem", StringComparison.OrdinalIgnoreCase) >= 0) || (s.DisplayName?.IndexOf("totem", StringComparison.OrdinalIgnoreCase) >= 0)));
			}
			catch
			{
			}
			ModBehaviour.TrySetOwnerGemCountOnOwner(_col, gemCount);
			try
			{
				// Found by reflection; if lookup returns null, the call is skipped.
				typeof(ModBehaviour).GetMethod("TrySetWeaponTotemCountOnOwner", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)?.Invoke(null, new object[] { _col, totemCount });
			}
			catch
			{
			}
			Debug.Log($"[MoreTotem] OwnerSyncer synced owner gem={gemCount} totem={totemCount} on {ModBehaviour.GetTransformPathProxy(_col.transform)}");
		}
		catch
		{
		}
	}
}
