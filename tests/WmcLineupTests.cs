// Tests of the sync of the media center's channel lineup.
using System;
using System.IO;
using System.Linq;
using hdhomerun;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Store;
using Xunit;

public class WmcLineupTests : RegistryTest
{
	private static Channel GuideChannel(string CallSign, int Number, int SubNumber, string ServiceUid)
	{
		// A null ServiceUid gives a guide channel with no Service at all, as for KTLA in the cable
		// lineup.
		return new Channel { CallSign = CallSign, Number = Number, SubNumber = SubNumber, Service = ServiceUid == null ? null : new StoredObject { UId = ServiceUid } };
	}

	private static Channel ScanChannel(string MatchName, string DeviceName, int Frequency, int PhysicalNumber, int SubNumber)
	{
		Channel channel = new Channel { MatchName = MatchName };
		channel.TuningInfos.Add(new ChannelTuningInfo { Device = new Device { Name = DeviceName }, Frequency = Frequency, PhysicalNumber = PhysicalNumber, SubNumber = SubNumber });
		return channel;
	}

	[Fact]
	public void LoadAndUpdateWmc()
	{
		Environment.SetEnvironmentVariable("windir", Folder);
		Environment.SetEnvironmentVariable("PROGRAMDATA", Folder);
		Directory.CreateDirectory(Folder + "/ehome");
		File.Copy(AppDomain.CurrentDomain.BaseDirectory + "/loadmxf.exe", Folder + "/ehome/loadmxf.exe");
		MergedLineup merged = new MergedLineup();
		// The merged channels are set up so that KABC carries a service, KCBS lists the same
		// tuning entry twice but its tuner name is recorded once, and KNBC's tuner name lacks
		// "HDHomeRun" and is not recorded at all.
		merged.UncachedChannels.Add(ScanChannel("KABC", "HDHomeRun Tuner 10A0BEEF-1", 521000000, 0, 3));
		merged.UncachedChannels[0].Service = new StoredObject { UId = "!Service!KABC" };
		merged.UncachedChannels.Add(ScanChannel("KCBS", "HDHomeRun Tuner 1012ABCD-0", 0, 30, 1));
		merged.UncachedChannels[1].TuningInfos.Add(merged.UncachedChannels[1].TuningInfos[0]);
		merged.UncachedChannels.Add(ScanChannel("KNBC", "Other Tuner 12345678-0", 533000000, 0, 1));
		Lineup antenna = new Lineup { Name = "Antenna", LineupType = "Antenna" };
		antenna.UncachedChannels.AddRange(new[] { GuideChannel("KABC", 5, 1, "!Service!KABC"), GuideChannel("KCBS", 2, 0, "!Service!KCBS"), GuideChannel("A&E", 40, 0, "!Service!A&E") });
		Lineup cable = new Lineup { Name = "Cable", LineupType = "Cable" };
		cable.UncachedChannels.AddRange(new[] { GuideChannel("KABC", 7, 0, "!Service!KABC-Cable"), GuideChannel("KTLA", 8, 0, null) });
		// This lineup has the uid the MXF writes for the library's own lineup, and it is expected
		// to be left out of the guide lineups; KNBC exists only in it.
		Lineup own = new Lineup { Name = "Own", UId = "!Lineup!Bririfen" };
		own.UncachedChannels.Add(GuideChannel("KNBC", 4, 0, "!Service!KNBC"));
		merged.PrimaryLineups.AddRange(new[] { antenna, cable, own });
		Lineup scan = new Lineup { Name = "Scan" };
		scan.UncachedChannels.AddRange(new[] { ScanChannel("KABC", "HDHomeRun Tuner 10A0BEEF-1", 521000000, 0, 3), ScanChannel("KCBS", "HDHomeRun Tuner 1012ABCD-0", 0, 30, 1), ScanChannel("A&E", "HDHomeRun Tuner 1012ABCD-0", 0, 30, 2), ScanChannel("KNBC", "HDHomeRun Tuner 1012ABCD-0", 533000000, 0, 1), ScanChannel("KTLA", "HDHomeRun Tuner 1012ABCD-0", 539000000, 0, 0) });
		merged.SecondaryLineups.Add(scan);

		TWmcLineupState state = new TWmcLineupState();
		Assert.True(state.Load(merged));
		Assert.Equal(new[] { "HDHomeRun Tuner 10A0BEEF-1", "HDHomeRun Tuner 1012ABCD-0" }, state.DeviceNames.Cast<string>());
		// The device IDs come back in ascending order, while the names keep the order they were
		// first seen in.
		Assert.Equal(new[] { 0x1012ABCDu, 0x10A0BEEFu }, state.DeviceIDs.Cast<uint>());
		Assert.Equal(new[] { "Antenna", "Cable" }, state.GuideLineups.Cast<TWmcLineup>().Select(lineup => lineup.LineupName));
		// Load keeps four of the five scan channels.
		Assert.Equal(4, ((TWmcLineup)state.ScanLineups[0]).Channels.Count);
		// The lineup named Cable is searched first and gives the cable service for KABC. KCBS,
		// which is missing from Cable, still comes back from Antenna with the number "2", since
		// its SubNumber 0 adds no ".0".
		Assert.Equal("!Service!KABC-Cable", state.FindGuideChannelByGuideName("KABC", "Cable").ServiceUid);
		Assert.Equal("2", state.FindGuideChannelByGuideName("KCBS", "Cable").GuideNumber);

		state.UpdateWmc(merged);
		string mxf = File.ReadAllText(Folder + "/Bririfen/HDHomeRun/lineup.mxf");
		// Matched with no lineup name, KABC takes the Antenna entry: service !Service!KABC and
		// number 5.1, built from Number 5 and SubNumber 1.
		Assert.Contains("<Channel service=\"!Service!KABC\" number=\"5.1\" matchName=\"KABC\" frequency=\"521000000\" programNumber=\"3\" />", mxf);
		// Names pass through SecurityElement.Escape, so A&E is written as A&amp;E and the loader
		// can parse the file.
		Assert.Contains("matchName=\"A&amp;E\"", mxf);
		Assert.DoesNotContain("KNBC", mxf);
		TWmcLineupChannel[] channels = ((TWmcLineup)state.ScanLineups[0]).Channels.Cast<TWmcLineupChannel>().ToArray();
		Assert.Equal("True True True False", string.Join(" ", channels.Select(channel => channel.Enable)));
		// Only KABC is marked found, because it is the only merged channel whose service uid
		// matches a scan channel.
		Assert.Equal("True False False False", string.Join(" ", channels.Select(channel => channel.PostLoadFound)));
	}

	[Fact]
	public void LoadWithNoTunerFails()
	{
		MergedLineup merged = new MergedLineup();
		// The only channel is on a tuner without "HDHomeRun" in its name, so Load finds no tuner,
		// returns false and fills no guide lineups.
		merged.UncachedChannels.Add(ScanChannel("KNBC", "Other Tuner 12345678-0", 533000000, 0, 1));
		merged.PrimaryLineups.Add(new Lineup { Name = "Antenna", LineupType = "Antenna" });
		TWmcLineupState state = new TWmcLineupState();
		Assert.False(state.Load(merged));
		Assert.Empty(state.GuideLineups);
	}
}
