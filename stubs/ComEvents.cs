// Stand-in for the part of the .NET Framework runtime that Mono lacks: it creates the event provider
// that an event interface's [ComEventInterface] names for a COM object, as `+=` on the object would.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

public static class ComEvents
{
	public static T Provider<T>(object comObject)
	{
		ComEventInterfaceAttribute attribute = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(ComEventInterfaceAttribute));
		return (T)Activator.CreateInstance(attribute.EventProvider, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { comObject }, null);
	}
}
