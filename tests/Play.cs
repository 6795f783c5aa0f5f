using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Test helpers: boot the game as the console player does and drive it by its commands.</summary>
static class Play
{
	public static string NewDataDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "mprpg-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>Boots on `dir` (a new one when null) and checks the title screen is up.</summary>
	public static string Boot(string lang = "ja", string dir = null)
	{
		Host.Log = line => { };
		Player.Boot(dir ?? NewDataDir(), lang);
		NoErrors();
		return Player.Screen();
	}

	/// <summary>Boots on `dir` (a new one when null) and starts `slot` from the title as a player does.</summary>
	public static string StartSlot(string dir = null, string lang = "ja", int slot = 1)
	{
		Boot(lang, dir);
		Do("tap startBtn");
		return TapLabel("Save Data" + slot);
	}

	/// <summary>Runs a console command and fails on any exception a script logged.</summary>
	public static string Do(string command)
	{
		string screen = Player.Command(command);
		NoErrors();
		return screen;
	}

	/// <summary>Taps the first button whose label (name and text) contains `label`.</summary>
	public static string TapLabel(string label)
	{
		string line = Player.Screen().Split('\n').First(l => l.TrimStart().StartsWith("#") && l.Contains(label));
		return Do("tap " + line.Trim().Split(' ')[0]);
	}

	public static void NoErrors()
	{
		Assert.True(Host.Errors.Count == 0, string.Join("\n", Host.Errors));
	}

	public static GameDataModel Data { get { return GameManager.Instance.nowData; } }
}
