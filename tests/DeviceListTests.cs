// Tests of the network tuner list: discovery, registry and BDA filter registration.
using System;
using System.Collections.Generic;
using hdhomerun;
using Microsoft.Win32;
using Xunit;

public class DeviceListTests : RegistryTest
{
	/// <summary>
	/// The trailing backslash lets a tuner name be appended directly to make the key path.
	/// </summary>
	private const string Tuners = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Bririfen\\HDHomeRun\\Tuners\\";

	private static string Flags(THDHomeRunDevice device)
	{
		// A device with no resolved model shows as two spaces between its name and the first flag.
		return $"{device.Name} {device.Model} {device.Discovered} {device.RegRegistered} {device.BDARegistered}";
	}

	[Fact]
	public void DetectListsEachTunerWithItsFlags()
	{
		// The simulated network holds 1012ABCD with two tuners and 10A0BEEF with one. The registry
		// adds 1012ABCD-1 again and 10A0AAAA-0 on its own. "Settings" is not a whole tuner name
		// and is skipped, and "Other Tuner" holds no tuner name.
		Environment.SetEnvironmentVariable("TUNER_STUB_DEVICES", "1012ABCD:tuner_atsc:2,10A0BEEF:tuner_cablecard:1");
		Registry.SetValue(Tuners + "1012ABCD-1", "Source", "Digital Antenna");
		Registry.SetValue(Tuners + "10A0AAAA-0", "Source", "Digital Cable");
		Registry.SetValue(Tuners + "Settings", "Source", "");
		Registry.SetValue("HKEY_CLASSES_ROOT\\CLSID\\{71985F48-1CA1-11d3-9CC8-00C04F7971E0}\\Instance\\{1}", "FriendlyName", "HDHomeRun Tuner 10A0BEEF-0");
		Registry.SetValue("HKEY_CLASSES_ROOT\\CLSID\\{71985F48-1CA1-11d3-9CC8-00C04F7971E0}\\Instance\\{2}", "FriendlyName", "Other Tuner");
		using (THDHomeRunDeviceList list = new THDHomeRunDeviceList())
		{
			list.Detect();
			List<string> found = new List<string>();
			for (THDHomeRunDevice device = list.IterateFirst(); device != null; device = list.IterateNext())
			{
				found.Add(Flags(device));
			}
			list.IterateComplete();
			// Sorted by ordinal comparison, so the assertion does not depend on the order the list
			// enumerates its devices.
			found.Sort(StringComparer.Ordinal);
			// 10A0AAAA-0 was never discovered, so no model was resolved for it.
			Assert.Equal(new[] { "1012ABCD-0 tuner_atsc True False False", "1012ABCD-1 tuner_atsc True True False", "10A0AAAA-0  False True False", "10A0BEEF-0 tuner_cablecard True False True" }, found);
			Assert.Same(list.Find("1012ABCD-1"), list.Find(0x1012ABCD, 1));
			Assert.Equal(0, list.FoundErrorCode());

			// On the second Detect, both tuners of 1012ABCD are neither discovered nor registered,
			// so cleanup removes them. 10A0AAAA-0 stays because of its registry key.
			Environment.SetEnvironmentVariable("TUNER_STUB_DEVICES", "10A0BEEF:tuner_cablecard:1");
			Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Bririfen\\HDHomeRun\\Tuners\\1012ABCD-1");
			list.Detect();
			Assert.Null(list.Find("1012ABCD-0"));
			Assert.Null(list.Find("1012ABCD-1"));
			Environment.SetEnvironmentVariable("TUNER_STUB_DEVICES", "");
			// Only the registry step runs here, so 10A0BEEF-0 keeps the Discovered flag from the
			// previous full Detect even though the network is now empty.
			list.DetectRegistry();
			Assert.Equal("10A0BEEF-0 tuner_cablecard True False True", Flags(list.Find("10A0BEEF-0")));
			Assert.NotNull(list.Find("10A0AAAA-0"));
		}
	}

	[Fact]
	public void DiscoveryFailureSetsErrorCodeAndRegistryStillRuns()
	{
		// "two" does not parse as a tuner count, so discovery returns -1. The registry step still
		// adds 1012ABCD-0, with no model.
		Environment.SetEnvironmentVariable("TUNER_STUB_DEVICES", "1012ABCD:tuner_atsc:two");
		Registry.SetValue(Tuners + "1012ABCD-0", "Source", "Digital Antenna");
		using (THDHomeRunDeviceList list = new THDHomeRunDeviceList())
		{
			list.Detect();
			Assert.NotEqual(0, list.FoundErrorCode());
			Assert.Equal("1012ABCD-0  False True False", Flags(list.Find("1012ABCD-0")));
		}
	}
}
