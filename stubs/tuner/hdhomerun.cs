// Stand-in for the tuner library, which can't be had here: a simulated network read from the
// environment variable TUNER_STUB_DEVICES, entries DEVICEID:MODEL:TUNERS separated by commas.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

public unsafe struct hdhomerun_device_t
{
	public uint device_id;

	public uint device_ip;

	public uint tuner;

	public sbyte* model;
}

public struct hdhomerun_channel_list_t
{
	public uint count;
}

public struct hdhomerun_debug_t
{
	public uint level;
}

public struct hdhomerun_discover_device_t
{
	public uint device_id;

	public uint tuner_count;
}

public static unsafe partial class Module1
{
	/// <summary>
	/// The devices on the simulated network, or null when an entry doesn't parse.
	/// </summary>
	private static List<(uint DeviceID, string Model, uint TunerCount)> StubDevices()
	{
		List<(uint, string, uint)> devices = new List<(uint, string, uint)>();
		string setting = Environment.GetEnvironmentVariable("TUNER_STUB_DEVICES") ?? "";
		foreach (string entry in setting.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] parts = entry.Split(':');
			if (parts.Length != 3 || parts[1] == "" || !uint.TryParse(parts[0], NumberStyles.HexNumber, null, out uint deviceID) || !uint.TryParse(parts[2], out uint tunerCount))
			{
				return null;
			}
			devices.Add((deviceID, parts[1], tunerCount));
		}
		return devices;
	}

	public static hdhomerun_device_t* hdhomerun_device_create(uint device_id, uint device_ip, uint tuner, hdhomerun_debug_t* dbg)
	{
		hdhomerun_device_t* hd = (hdhomerun_device_t*)Marshal.AllocHGlobal(sizeof(hdhomerun_device_t));
		hd->device_id = device_id;
		hd->device_ip = device_ip;
		hd->tuner = tuner;
		hd->model = null;
		return hd;
	}

	public static void hdhomerun_device_destroy(hdhomerun_device_t* hd)
	{
		if (hd->model != null)
		{
			Marshal.FreeHGlobal((IntPtr)hd->model);
		}
		Marshal.FreeHGlobal((IntPtr)hd);
	}

	/// <summary>
	/// Unlike the real library, which asks the device itself for its model, this stub looks the
	/// device ID up in TUNER_STUB_DEVICES and keeps the copied string. An ID that is not listed
	/// there gives null.
	/// </summary>
	public static sbyte* hdhomerun_device_get_model_str(hdhomerun_device_t* hd)
	{
		if (hd->model == null)
		{
			foreach ((uint DeviceID, string Model, uint TunerCount) device in StubDevices() ?? new List<(uint, string, uint)>())
			{
				if (device.DeviceID == hd->device_id)
				{
					hd->model = (sbyte*)Marshal.StringToHGlobalAnsi(device.Model);
					break;
				}
			}
		}
		return hd->model;
	}

	public static void hdhomerun_channel_list_destroy(hdhomerun_channel_list_t* channel_list)
	{
		if (channel_list != null)
		{
			Marshal.FreeHGlobal((IntPtr)channel_list);
		}
	}

	public static int hdhomerun_discover_find_devices(hdhomerun_discover_device_t* result_list, int max_count)
	{
		List<(uint DeviceID, string Model, uint TunerCount)> devices = StubDevices();
		if (devices == null)
		{
			return -1;
		}
		int count = Math.Min(devices.Count, max_count);
		for (int i = 0; i < count; i++)
		{
			result_list[i].device_id = devices[i].DeviceID;
			result_list[i].tuner_count = devices[i].TunerCount;
		}
		return count;
	}
}
