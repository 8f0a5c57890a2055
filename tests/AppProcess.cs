// Test helper: what a new process of the app starts from — an engine with no objects, and none of
// the statics an earlier start left (the menu builder's cached objects, back-key handlers).
using System.Reflection;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using UnityEngine;
using Xunit;

public static class AppProcess
{
	public static void New()
	{
		// The last start's downloads from the server stand-in land first: they write the files
		// the next start reads.
		System.Threading.Thread.Sleep(300);
		EngineHost.Reset();
		typeof(MenuBuilder).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(HardwareInputManager).GetField("BackPressed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	// A start of the app, as the start makes it, and its first seconds.
	public static void Launch()
	{
		New();
		Program.Boot();
		EngineHost.Run(4);
	}

	// One command of the start's input.
	public static void Do(string command)
	{
		Assert.True(Program.Run(command.Split(' ')));
	}
}
