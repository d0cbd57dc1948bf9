using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class ConsoleEchoTests
{
	/// <summary>Records each console line with the colour set when it was written.</summary>
	private sealed class ColourWriter : StringWriter
	{
		public readonly List<(ConsoleColor, string)> Lines = new List<(ConsoleColor, string)>();

		public override void WriteLine(string value) => Lines.Add((Console.ForegroundColor, value));
	}

	[Fact]
	public void LogLinesAreEchoedOnceInTheirColourAndWindowsCallsFailSafely()
	{
		EngineLoop.Reset();
		var console = new ColourWriter();
		TextWriter old = Console.Out;
		Console.SetOut(console);
		Exception thrown;
		try
		{
			ModTest.Activate("控制台Mod");
			控制台Mod.ModBehaviour.Initialize(true);
			Debug.Log("info");
			Debug.LogWarning("warn");
			Debug.LogError("bad");
			try { throw new InvalidOperationException("boom"); }
			catch (Exception e) { thrown = e; Debug.LogException(e); }
		}
		finally
		{
			Console.SetOut(old);
		}
		List<(ConsoleColor, string)> lines = console.Lines;
		// No kernel32 here: the constructor and OnEnable log the failure and go on.
		Assert.Contains(lines, l => l.Item2.StartsWith("ERROR Allocating/Configuring Console: "));
		Assert.Contains(lines, l => l.Item2.StartsWith("ERROR: "));
		Assert.Contains((ConsoleColor.DarkCyan, "Dev by:SampleAuthor"), lines);
		// The stand-in engine prints each line itself too, in the colour left over; the echo is the coloured copy.
		Assert.Single(lines, (ConsoleColor.White, "info"));
		Assert.Single(lines, (ConsoleColor.Yellow, "warn"));
		Assert.Single(lines, (ConsoleColor.Red, "bad"));
		int at = lines.IndexOf((ConsoleColor.Red, "InvalidOperationException: boom"));
		Assert.Equal((ConsoleColor.Red, thrown.StackTrace), lines[at + 1]);
		Assert.Equal(ConsoleColor.White, Console.ForegroundColor);
	}
}
