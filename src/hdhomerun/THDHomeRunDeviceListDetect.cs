// THDHomeRunDeviceList: adding devices, the detection steps and iteration.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

namespace hdhomerun;

public unsafe partial class THDHomeRunDeviceList
{
	// A tuner name such as 1012ABCD-0: the device ID in hex, a dash, the tuner index.
	private static readonly Regex TunerName = new Regex("([0-9A-Fa-f]{8})-([0-9]{1,9})");

	protected THDHomeRunDevice AddDevice(string Name, uint DeviceID, uint TunerIndex)
	{
		THDHomeRunDevice device = null;
		if (!DeviceList.TryGetValue(Name, out device))
		{
			device = new THDHomeRunDevice(Name, DeviceID, TunerIndex);
			DeviceList.Add(Name, device);
		}
		return device;
	}

	/// <summary>
	/// Adds the tuner that Text names, the whole of Text or a part of it; null when it names none.
	/// </summary>
	private THDHomeRunDevice AddDevice(string Text, bool WholeText)
	{
		Match match = TunerName.Match(Text);
		if (!match.Success || (WholeText && match.Length != Text.Length))
		{
			return null;
		}
		return AddDevice(Convert.ToUInt32(match.Groups[1].Value, 16), Convert.ToUInt32(match.Groups[2].Value));
	}

	protected void DetectExecuteEntry()
	{
		Lock.AcquireWriterLock(Timeout.Infinite);
	}

	protected void DetectExecuteDiscover()
	{
		foreach (THDHomeRunDevice device in DeviceList.Values)
		{
			device.Discovered = false;
		}
		hdhomerun_discover_device_t* result_list = stackalloc hdhomerun_discover_device_t[64];
		int count = Module1.hdhomerun_discover_find_devices(result_list, 64);
		// A failed discovery is recorded and the other steps still run.
		FFoundErrorCode = (ushort)((count < 0) ? 1 : 0);
		for (int i = 0; i < count; i++)
		{
			for (uint tuner = 0; tuner < result_list[i].tuner_count; tuner++)
			{
				THDHomeRunDevice device = AddDevice(result_list[i].device_id, tuner);
				device.Discovered = true;
				device.ResolveModel();
			}
		}
	}

	protected void DetectExecuteRegistry()
	{
		foreach (THDHomeRunDevice device in DeviceList.Values)
		{
			device.RegRegistered = false;
		}
		using (RegistryKey tuners = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Bririfen\\HDHomeRun\\Tuners"))
		{
			foreach (string name in tuners?.GetSubKeyNames() ?? new string[0])
			{
				THDHomeRunDevice device = AddDevice(name, WholeText: true);
				if (device != null)
				{
					device.RegRegistered = true;
				}
			}
		}
	}

	protected void DetectExecuteDirectShowFilters()
	{
		foreach (THDHomeRunDevice device in DeviceList.Values)
		{
			device.BDARegistered = false;
		}
		// DirectShow keeps the BDA tuner filters under this category's Instance key.
		using (RegistryKey filters = Registry.ClassesRoot.OpenSubKey("CLSID\\{71985F48-1CA1-11d3-9CC8-00C04F7971E0}\\Instance"))
		{
			foreach (string name in filters?.GetSubKeyNames() ?? new string[0])
			{
				using (RegistryKey filter = filters.OpenSubKey(name))
				{
					THDHomeRunDevice device = AddDevice(filter?.GetValue("FriendlyName")?.ToString() ?? "", WholeText: false);
					if (device != null)
					{
						device.BDARegistered = true;
					}
				}
			}
		}
	}

	protected void DetectExecuteCleanup()
	{
		foreach (THDHomeRunDevice device in new List<THDHomeRunDevice>(DeviceList.Values))
		{
			if (!device.Discovered && !device.RegRegistered && !device.BDARegistered)
			{
				DeviceList.Remove(device.Name);
				device.Dispose();
			}
		}
		Lock.ReleaseWriterLock();
	}

	/// <summary>
	/// Takes the writer lock for the iteration; the caller ends it with IterateComplete, or
	/// IterateExceptionCleanup in a handler.
	/// </summary>
	public THDHomeRunDevice IterateFirst()
	{
		Lock.AcquireWriterLock(Timeout.Infinite);
		DeviceEnum = DeviceList.Values.GetEnumerator();
		return IterateNext();
	}

	public THDHomeRunDevice IterateNext()
	{
		// The enumerator is boxed, so moving it through the interface moves the one kept.
		IEnumerator<THDHomeRunDevice> enumerator = (IEnumerator<THDHomeRunDevice>)DeviceEnum;
		return enumerator.MoveNext() ? enumerator.Current : null;
	}
}
