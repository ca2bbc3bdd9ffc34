// Module1: the library's shared helpers; the tuner library's calls are its other part, in stubs/tuner.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

public static unsafe partial class Module1
{
	// The debug handle handed to the tuner library; null, so nothing is logged.
	public static hdhomerun_debug_t* dbg = null;

	/// <summary>
	/// Reads a value from a full key path such as "HKEY_LOCAL_MACHINE\\SOFTWARE\\..."; null when the
	/// key or the value is missing.
	/// </summary>
	public static string RegistryGetValueString(string KeyName, string ValueName)
	{
		return Registry.GetValue(KeyName, ValueName, null)?.ToString();
	}

	public static string CStringToSystemString(sbyte* Value)
	{
		return Marshal.PtrToStringAnsi((IntPtr)Value);
	}
}
