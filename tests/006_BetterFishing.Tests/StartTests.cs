/*
 * Checks BetterFishing start-up against a Data.txt next to the test binaries. A first start
 * creates the file empty and leaves the data null, and a later start parses its key=value lines.
 * The file handler reads back what it saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BetterFishing;
using UnityEngine;
using Xunit;

public class StartTests
{
	private static readonly string DataPath = Path.Combine(AppContext.BaseDirectory, "Data.txt");

	public StartTests()
	{
		EngineLoop.Reset();
		// Each test starts with no data file, so its first Start takes the create path.
		File.Delete(DataPath);
	}

	private static void Start()
	{
		ModTest.Activate("BetterFishing");
		EngineLoop.Step();
	}

	[Fact]
	public void FirstStartCreatesAnEmptyDataFileAndLaterStartsReadIt()
	{
		Start();
		Assert.Equal(0, new FileInfo(DataPath).Length);
		Assert.Null(ModBehaviour.data);

		File.WriteAllLines(DataPath, new[] { "speed=2", "", "bite=5", "speed=3" });
		Start();
		// The blank line is skipped and the later speed=3 replaces speed=2.
		Assert.Equal(new Dictionary<string, float> { ["speed"] = 3f, ["bite"] = 5f }, ModBehaviour.data);
	}

	[Fact]
	public void HarmonyComesFromTheEmbeddedResource()
	{
		var harmony = HarmonyLoad.Load0Harmony();
		Assert.Equal("0Harmony", harmony.GetName().Name);
		// An assembly loaded from bytes has no file location, so the empty Location shows it did
		// not come from a file on disk.
		Assert.Empty(harmony.Location);
	}

	[Fact]
	public void SavedDictionaryReadsBackSplitAtTheFirstEquals()
	{
		var handler = new DictionaryFileHandler(DataPath);
		var saved = new Dictionary<string, string> { ["a"] = "x=y", ["b"] = "" };
		handler.SaveDictionary(saved);
		File.AppendAllText(DataPath, "no separator\n");
		// "x=y" reads back whole, so the split is at the first '='. The appended line with no '='
		// is left out.
		Assert.Equal(saved, handler.LoadDictionary<string, string>());
	}
}
