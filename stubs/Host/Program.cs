// Stand-in for the game's part: sets up a level in the base with a main character, the game clock and the item catalogue, activates each mod DLL named on the
// command line, steps frames, presses in the next frame the key named on each line of standard input, and at end of
// input deactivates the mods and exits.
using System;
using System.Collections.Generic;
using Duckov.Modding;
using UnityEngine;

SodaCraft.Localizations.LocalizationManager.Initialized = true;
var level = new GameObject("LevelManager").AddComponent<LevelManager>();
var main = new GameObject("MainCharacter").AddComponent<CharacterMainControl>();
CharacterMainControl.Main = main;
main.CurrentWater = 50f;
main.CurrentEnergy = 50f;
var storage = new GameObject("PlayerStorage").AddComponent<PlayerStorage>();
new GameObject("GameClock").AddComponent<GameClock>();
ItemStatsSystem.ItemAssetsCollection.Instance = ScriptableObject.CreateInstance<ItemStatsSystem.ItemAssetsCollection>();

var mods = new List<ModBehaviour>();
foreach (string path in args)
{
	mods.Add(ModLoader.Activate(path));
	Console.WriteLine($"[Host] activated {path}");
}
LevelManager.LevelInited = true;
storage.RecalculateStorageCapacity();
Console.WriteLine($"[Host] storage capacity {storage.Capacity}");
EngineLoop.Run(30);

string line;
while ((line = Console.ReadLine()) != null)
{
	line = line.Trim();
	if (Enum.TryParse(line, true, out KeyCode key))
	{
		Input.PressKey(key);
		Console.WriteLine($"[Host] pressed {key}");
	}
	else if (line.Length > 0)
	{
		Console.WriteLine($"[Host] no such key: {line}");
	}
	EngineLoop.Run(30);
}

for (int i = mods.Count - 1; i >= 0; i--)
{
	ModLoader.Deactivate(mods[i]);
}
storage.RecalculateStorageCapacity();
Console.WriteLine($"[Host] mods deactivated, storage capacity {storage.Capacity}");
