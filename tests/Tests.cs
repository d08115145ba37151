/*
 * Exercises the control: checks answer 0 before open() and 1 after, the example runs as a child
 * process under mono, and handlers are added, removed and disposed on the event provider. Check
 * tallies results, and Main returns 1 when any check failed.
 */
using System;
using System.Diagnostics;
using MC_DISPLib;

static class Tests
{
	static int passed;
	static int failed;
	static float first;
	static float second;

	static void Check(bool ok, string what)
	{
		if (ok)
		{
			passed++;
		}
		else
		{
			failed++;
			Console.WriteLine("FAILED: " + what);
		}
	}

	static void First(float tempResult)
	{
		first = tempResult;
	}

	static void Second(float tempResult)
	{
		second = tempResult;
	}

	static void GetTemp(MC_DISP control)
	{
		// Zeroing both fields lets the next check tell whether each handler ran, since a delivered
		// reading is 21.5.
		first = second = 0;
		control.getTemp();
	}

	static int Main()
	{
		// Set before anything starts; the example child process inherits it, so it also expects
		// 21.5.
		Environment.SetEnvironmentVariable("MC_DISP_TEMPERATURE", "21.5");
		MC_DISP control = new MC_DISP();
		Check(control.test() == 0 && control.api() == 0 && control.test2() == 0, "checks answer 0 before open()");
		control.open();
		Check(control.test() == 1 && control.api() == 1 && control.test2() == 1, "checks answer 1 after open()");
		Check(control.getTemperature() == 21.5f, "getTemperature() answers the reading");

		// The relative path needs the tests run from the folder holding bin.
		ProcessStartInfo start = new ProcessStartInfo("mono", "bin/Example.exe");
		start.UseShellExecute = false;
		start.RedirectStandardOutput = true;
		Process example = Process.Start(start);
		string output = example.StandardOutput.ReadToEnd();
		example.WaitForExit();
		Check(example.ExitCode == 0 && output.Contains("MC_DISP ActiveX Control") && output.Contains("tempResultCallback: 21.5"), "the example prints the about line and reading: " + output);

		_DMC_DISPEvents_Event events = ComEvents.Provider<_DMC_DISPEvents_Event>(control);
		events.tempResultCallback += First;
		events.tempResultCallback += Second;
		GetTemp(control);
		Check(first == 21.5f && second == 21.5f, "every handler receives the reading of getTemp()");

		events.tempResultCallback -= Second;
		// Removing a delegate never added must leave First subscribed.
		events.tempResultCallback -= delegate (float tempResult) { };
		GetTemp(control);
		Check(first == 21.5f && second == 0, "removing one handler stops only that one");

		events.tempResultCallback -= First;
		GetTemp(control);
		Check(first == 0, "removing the last handler stops all");
		events.tempResultCallback += First;
		GetTemp(control);
		Check(first == 21.5f, "a handler added again receives");

		events.tempResultCallback += Second;
		((IDisposable)events).Dispose();
		GetTemp(control);
		// getTemperature() is checked too, so Dispose must leave the control itself usable.
		Check(first == 0 && second == 0 && control.getTemperature() == 21.5f, "after Dispose no handler receives; the control still answers");

		Console.WriteLine(passed + " passed, " + failed + " failed");
		return failed == 0 ? 0 : 1;
	}
}
