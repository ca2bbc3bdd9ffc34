// The example: detects tuners, reads the application table, writes a channel program list and syncs
// a media center lineup built in code, printing what comes back.
using System;
using System.IO;
using hdhomerun;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Store;

public static class Program
{
	/// <summary>
	/// Builds a scan-side channel carrying one tuning entry on "HDHomeRun Tuner 1012ABCD-0", a name
	/// that holds "HDHomeRun" and an eight-hex-digit ID with a tuner index, which is the form
	/// ProcessDeviceName records as a tuner.
	/// </summary>
	private static Channel ScanChannel(string MatchName, int Frequency, int SubNumber)
	{
		Channel channel = new Channel { MatchName = MatchName };
		channel.TuningInfos.Add(new ChannelTuningInfo { Device = new Device { Name = "HDHomeRun Tuner 1012ABCD-0" }, Frequency = Frequency, SubNumber = SubNumber });
		return channel;
	}

	public static void Main()
	{
		// The host's folders: the media center's loader lives in %windir%\ehome.
		string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "hdhomerun-example")).FullName;
		Environment.SetEnvironmentVariable("windir", folder);
		// The lineup file goes under this folder as well; the lineup test, with PROGRAMDATA set
		// the same way, reads it back from Bririfen\HDHomeRun inside it.
		Environment.SetEnvironmentVariable("PROGRAMDATA", folder);
		Directory.CreateDirectory(folder + "/ehome");
		// The last argument allows overwriting, so a second run does not throw because an earlier
		// copy is already there.
		File.Copy(AppDomain.CurrentDomain.BaseDirectory + "/loadmxf.exe", folder + "/ehome/loadmxf.exe", true);

		TApplicationSources sources = new TApplicationSources();
		Console.WriteLine($"Default application: '{sources.GetDefaultApplication()}'");
		using (THDHomeRunDeviceList devices = new THDHomeRunDeviceList())
		{
			devices.Detect();
			Console.WriteLine($"Tuners found (error code {devices.FoundErrorCode()}):");
			// IterateFirst takes the list's writer lock and IterateNext returns null after the
			// last tuner, so IterateComplete has to follow the loop to release the lock.
			for (THDHomeRunDevice device = devices.IterateFirst(); device != null; device = devices.IterateNext())
			{
				// Find is given the default source for the model and the default application; when
				// no entry matches, it gives back a Disabled entry with an empty application
				// rather than null, so entry can be read without a check.
				string source = sources.GetDefaultSource(device.Model);
				TApplicationSource entry = sources.Find(device.Model, source, sources.GetDefaultApplication());
				Console.WriteLine($"  {device.Name} model {device.Model} discovered {device.Discovered} registry {device.RegRegistered} BDA {device.BDARegistered}; {source}: {entry.SourceType} '{entry.Application}' PID filter {entry.BDAPIDFilter}, {entry.ChannelMapping}");
			}
			devices.IterateComplete();
		}

		TChannelPrograms programs = new TChannelPrograms();
		programs.Add(new TChannelProgram("Antenna", "8vsb", 533000000, 2, "12", "KNBC"));
		programs.Add(new TChannelProgram("Antenna", "8vsb", 521000000, 3, "5.1", "KABC"));
		programs.Add(new TChannelProgram("Antenna", "8vsb", 539000000, 1, "", "NEWS"));
		// Favourites come first, then numbered programs in numeric order, and programs with no
		// number come last, so the order here is "5.1 KABC", "12 KNBC", "NEWS".
		programs.SortChannelPrograms();
		TXmlOutput output = new TXmlOutput();
		// Each Begin indents the fields after it by one tab until the matching End, giving
		// "<Programs>", then "\t<Program>5.1 KABC</Program>" and so on, then "</Programs>".
		output.WriteFieldBegin("<Programs>");
		foreach (TChannelProgram program in programs)
		{
			output.WriteField($"<Program>{program.Text}</Program>");
		}
		output.WriteFieldEnd("</Programs>");
		Console.Write(output.OutputToString());

		// The merged lineup's own KABC channel carries the service uid. After the load,
		// UpdateWmcPost finds the scan channel through that uid.
		MergedLineup merged = new MergedLineup();
		merged.UncachedChannels.Add(ScanChannel("KABC", 521000000, 3));
		merged.UncachedChannels[0].Service = new StoredObject { UId = "!Service!KABC" };
		Lineup guide = new Lineup { Name = "Antenna", LineupType = "Antenna" };
		guide.UncachedChannels.Add(new Channel { CallSign = "KABC", Number = 5, SubNumber = 1, Service = new StoredObject { UId = "!Service!KABC" } });
		// The guide lineup supplies the number 5.1 and the service for the call sign KABC. KTLA in
		// the scan lineup has no guide channel of that name.
		merged.PrimaryLineups.Add(guide);
		Lineup scan = new Lineup { Name = "Scan" };
		scan.UncachedChannels.Add(ScanChannel("KABC", 521000000, 3));
		scan.UncachedChannels.Add(ScanChannel("KTLA", 539000000, 1));
		merged.SecondaryLineups.Add(scan);
		TWmcLineupState state = new TWmcLineupState();
		Console.WriteLine($"Lineup loaded: {state.Load(merged)}, tuners {string.Join(", ", state.DeviceNames.ToArray())}");
		// UpdateWmc writes lineup.mxf and runs the copied loader. KABC should then print as
		// matched with 5.1, !Service!KABC and found after load, while KTLA stays unmatched.
		state.UpdateWmc(merged);
		foreach (TWmcLineupChannel channel in ((TWmcLineup)state.ScanLineups[0]).Channels)
		{
			Console.WriteLine($"  {channel.ScanMatchName}: matched {channel.Enable} {channel.GuideNumber} {channel.ServiceUid}, found after load {channel.PostLoadFound}");
		}
		Console.WriteLine($"MXF file: {programs.GetLineupPath()}\\lineup.mxf");
		// Only creates and disposes a sync object; disposing one with no channel list does not
		// throw.
		using (new TWmcSync())
		{
		}
	}
}
