/*
 * Opens the control, prints its checks and temperature, then subscribes through the event provider
 * before getTemp() so the handler can print the reading.
 */
using System;
using MC_DISPLib;

static class Example
{
	static void Main()
	{
		MC_DISP control = new MC_DISP();
		control.AboutBox();
		control.open();
		Console.WriteLine("test: " + control.test() + ", api: " + control.api() + ", test2: " + control.test2());
		Console.WriteLine("getTemperature: " + control.getTemperature());
		_DMC_DISPEvents_Event events = ComEvents.Provider<_DMC_DISPEvents_Event>(control);
		events.tempResultCallback += delegate (float tempResult)
		{
			Console.WriteLine("tempResultCallback: " + tempResult);
		};
		control.getTemp();
	}
}
