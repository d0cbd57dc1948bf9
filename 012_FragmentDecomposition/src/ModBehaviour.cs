using System;
using System.Collections.Generic;
using UnityEngine;
using Duckov.Modding;
using Duckov.Economy;
using HarmonyLib;

namespace FragmentDecomposition
{
    [HarmonyPatch]
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        private const string HarmonyID = "FragmentDecomposition.Patcher";
        private Harmony? harmony;

        // Reflection accessor for the private field, created once
        private static readonly AccessTools.FieldRef<DecomposeDatabase, DecomposeFormula[]> entriesFieldRef = 
            AccessTools.FieldRefAccess<DecomposeDatabase, DecomposeFormula[]>("entries");

        public void OnEnable()
        {
            // Patches are applied under this ID so OnDisable removes only this add-on's patches.
            harmony = new Harmony(HarmonyID);
            harmony.PatchAll();

            // Apply changes only if the database is already loaded
            if (DecomposeDatabase.Instance == null) 
            {
                Debug.LogError("DecomposeDatabase.Instance is null! Deferring injection.");
                return; 
            }

            // Runs once per enable; if the database was null here, nothing retries the injection.
            InjectNewFormula(DecomposeDatabase.Instance);
        }

        private void InjectNewFormula(DecomposeDatabase database)
        {
            // Guards direct calls; OnEnable already returns early on null.
            if (database == null) return;

            // 1. Define Cost (TypeID=308, Quantity=2)
            Cost cost = new Cost(new (int, long)[] { (308, 2L) });

            // 2. Define DecomposeFormula
            DecomposeFormula newFormula = new DecomposeFormula
            {
                item = 309,       // Target item ID to decompose
                valid = true,     // Mark as valid
                result = cost     // Inject the Cost object here
            };

            // 3. Merge into the array (Manipulating DecomposeFormula[])
            var currentEntries = entriesFieldRef(database) ?? Array.Empty<DecomposeFormula>();
            // Copy into a list because the stored array is fixed-size; the new array is written
            // back through the field reference only when an entry is actually added.
            var entryList = new List<DecomposeFormula>(currentEntries);

            // Check for duplicates using Predicate
            if (entryList.FindIndex(f => f.item == 309) == -1)
            {
                // Skipped when any entry already has item 309, so re-enabling never adds a second
                // formula for it.
                entryList.Add(newFormula);

                // Inject new array
                entriesFieldRef(database) = entryList.ToArray();
                
                // Rebuild the database's lookup after changing its entries
                database.RebuildDictionary(); 

                Debug.Log("FragmentDecomposition: Successfully injected RedCoreShard decomposition formula.");
            }
        }

        public void OnDisable()
        {
            // Null when OnEnable never ran, so unpatching is skipped.
            harmony?.UnpatchAll(HarmonyID);
        }
    }
}
