/*
 * Tests the LiteNetLibLoader mod. Enabling it loads LiteNetLib.dll from beside the test assembly
 * and reports the load on the console. A missing DLL fails with FileNotFoundException naming the
 * path, and F3 toggles a camera-mode object and a global shader flag. Console output is captured
 * in _out and non-Log Unity messages in _errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class LoaderTests : IDisposable
{
	private static readonly string LibPath = Path.Combine(AppContext.BaseDirectory, "LiteNetLib.dll");
	private readonly TextWriter _console = Console.Out;
	private readonly StringWriter _out = new StringWriter();
	private readonly List<string> _errors = new List<string>();

	public LoaderTests()
	{
		EngineLoop.Reset();
		Console.SetOut(_out);
		// Only messages whose type is not Log are kept, so _errors holds warnings, errors and
		// exceptions.
		Application.logMessageReceived += (message, trace, type) =>
		{
			if (type != LogType.Log)
			{
				_errors.Add(message);
			}
		};
	}

	public void Dispose() => Console.SetOut(_console);

	[Fact]
	public void EnablingLoadsLiteNetLibFromTheModFolder()
	{
		ModTest.Activate("LiteNetLibLoader");
		Assert.Contains(LibPath, _out.ToString());
		Assert.Contains("已加载: LiteNetLib, Version=", _out.ToString());
		Assert.Empty(_errors);
	}

	[Fact]
	public void WithoutTheLibraryLoadingThrowsNamingThePath()
	{
		// The DLL is moved aside, and finally moves it back so later tests still find it.
		File.Move(LibPath, LibPath + ".away");
		try
		{
			var mod = (LiteNetLibLoader.ModBehaviour)ModTest.Activate("LiteNetLibLoader");
			Assert.StartsWith("FileNotFoundException", Assert.Single(_errors));
			// Calling LoadLiteNet directly throws the same exception, and its FileName is the full
			// expected path.
			Assert.Equal(LibPath, Assert.Throws<FileNotFoundException>(() => mod.LoadLiteNet()).FileName);
		}
		finally
		{
			File.Move(LibPath + ".away", LibPath);
		}
	}

	[Fact]
	public void F3TurnsTheCameraModeOnAndASecondF3TurnsItOff()
	{
		var control = new GameObject("CameraModeControl");
		// The control starts inactive under a CameraMode parent; each F3 flips it and sets
		// CameraModeOn to 1 or 0.
		control.transform.SetParent(new GameObject("CameraMode").transform);
		control.SetActive(false);
		ModTest.Activate("LiteNetLibLoader");
		Input.PressKey(KeyCode.F3);
		EngineLoop.Step();
		Assert.True(control.activeSelf);
		Assert.Equal(1f, Shader.GetGlobalFloat("CameraModeOn"));
		Input.PressKey(KeyCode.F3);
		EngineLoop.Step();
		Assert.False(control.activeSelf);
		Assert.Equal(0f, Shader.GetGlobalFloat("CameraModeOn"));
	}

	[Fact]
	public void F3WithoutACameraModeLogsTheError()
	{
		ModTest.Activate("LiteNetLibLoader");
		Input.PressKey(KeyCode.F3);
		EngineLoop.Step();
		Assert.Equal(new[] { "null CameraMode GameObject！" }, _errors);
		Assert.Equal(0f, Shader.GetGlobalFloat("CameraModeOn"));
	}
}
