/*
 * Reads a Media Center merged lineup into two kinds of snapshots. Guide lineups come from the
 * primary lineups and hold each channel's service ID, call sign and guide number. Scan lineups
 * come from the secondary lineups and hold each tuner channel's frequency and program number.
 * TWmcLineupState loads device names first and stops if no device IDs result; its lookups search
 * each lineup in list order and return the first match. UpdateWmc runs the post-update step only
 * when the MXF update reports success.
 */
using System;
using System.Collections;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Store;

namespace hdhomerun;

/// <summary>
/// A guide channel fills ServiceUid, GuideName and GuideNumber, and a scan channel fills
/// ScanMatchName, Frequency and ProgramNumber. The other fields keep their empty or zero values.
/// </summary>
public class TWmcLineupChannel
{
	public string ServiceUid;

	public string GuideNumber;

	public string GuideName;

	public string ScanMatchName;

	public int Frequency;

	public int ProgramNumber;

	public bool Enable;

	public bool PostLoadFound;

	public TWmcLineupChannel()
	{
		ServiceUid = "";
		GuideNumber = "";
		GuideName = "";
		ScanMatchName = "";
		Frequency = 0;
		ProgramNumber = 0;
		Enable = false;
		PostLoadFound = false;
	}
}
public class TWmcLineup
{
	public string LineupUid;

	public string LineupType;

	public string LineupName;

	public ArrayList Channels;

	public TWmcLineup()
	{
		LineupUid = "";
		LineupType = "";
		LineupName = "";
		Channels = new ArrayList();
	}

	/// <summary>
	/// Linear search returning the first match, or null.
	/// </summary>
	public TWmcLineupChannel FindScanChannelByFrequencyProgram(int Frequency, int ProgramNumber)
	{
		foreach (TWmcLineupChannel channel in Channels)
		{
			if (channel.Frequency == Frequency && channel.ProgramNumber == ProgramNumber)
			{
				return channel;
			}
		}
		return null;
	}

	public TWmcLineupChannel FindScanChannelByServiceUid(string ServiceUid)
	{
		foreach (TWmcLineupChannel channel in Channels)
		{
			if (channel.ServiceUid == ServiceUid)
			{
				return channel;
			}
		}
		return null;
	}

	public TWmcLineupChannel FindGuideChannelByGuideName(string GuideName)
	{
		foreach (TWmcLineupChannel channel in Channels)
		{
			if (channel.GuideName == GuideName)
			{
				return channel;
			}
		}
		return null;
	}

	/// <summary>
	/// Keeps tuning entries on devices whose name contains "HDHomeRun", using the physical number
	/// when the frequency is zero. Entries where either value is still zero are skipped. Only the
	/// first channel with a given frequency and program pair is kept. Returns true when Channels
	/// holds any entry.
	/// </summary>
	public bool LoadScanLineup(Lineup DbLineup)
	{
		LineupName = DbLineup.Name;
		foreach (Channel channel in DbLineup.UncachedChannels)
		{
			foreach (ChannelTuningInfo tuningInfo in channel.TuningInfos)
			{
				if (tuningInfo.Device == null || !tuningInfo.Device.Name.Contains("HDHomeRun"))
				{
					continue;
				}
				int frequency = tuningInfo.Frequency;
				if (frequency == 0)
				{
					frequency = tuningInfo.PhysicalNumber;
				}
				int programNumber = tuningInfo.SubNumber;
				if (frequency == 0 || programNumber == 0)
				{
					continue;
				}
				if (FindScanChannelByFrequencyProgram(frequency, programNumber) == null)
				{
					TWmcLineupChannel lineupChannel = new TWmcLineupChannel();
					lineupChannel.ScanMatchName = channel.MatchName;
					lineupChannel.Frequency = frequency;
					lineupChannel.ProgramNumber = programNumber;
					Channels.Add(lineupChannel);
				}
			}
		}
		return Channels.Count > 0;
	}

	public bool LoadGuideLineup(Lineup DbLineup)
	{
		LineupName = DbLineup.Name;
		LineupType = DbLineup.LineupType;
		foreach (Channel channel in DbLineup.UncachedChannels)
		{
			// Only channels with a service can be matched to a scan channel.
			if (channel.Service == null)
			{
				continue;
			}
			TWmcLineupChannel lineupChannel = new TWmcLineupChannel();
			lineupChannel.ServiceUid = channel.Service.GetUIdValue();
			lineupChannel.GuideName = channel.CallSign;
			// Channel 7 with sub number 2 gives "7.2"; sub number 0 gives "7".
			lineupChannel.GuideNumber = (channel.SubNumber != 0) ? $"{channel.Number}.{channel.SubNumber}" : channel.Number.ToString();
			Channels.Add(lineupChannel);
		}
		return Channels.Count > 0;
	}
}
public partial class TWmcLineupState
{
	public ArrayList DeviceNames;

	public ArrayList DeviceIDs;

	public ArrayList GuideLineups;

	public ArrayList ScanLineups;

	public TWmcLineupState()
	{
		DeviceNames = new ArrayList();
		DeviceIDs = new ArrayList();
		GuideLineups = new ArrayList();
		ScanLineups = new ArrayList();
	}

	public TWmcLineupChannel FindScanChannelByFrequencyProgram(int Frequency, int ProgramNumber)
	{
		foreach (TWmcLineup lineup in ScanLineups)
		{
			TWmcLineupChannel channel = lineup.FindScanChannelByFrequencyProgram(Frequency, ProgramNumber);
			if (channel != null)
			{
				return channel;
			}
		}
		return null;
	}

	public TWmcLineupChannel FindScanChannelByServiceUid(string ServiceUid)
	{
		foreach (TWmcLineup lineup in ScanLineups)
		{
			TWmcLineupChannel channel = lineup.FindScanChannelByServiceUid(ServiceUid);
			if (channel != null)
			{
				return channel;
			}
		}
		return null;
	}

	/// <summary>
	/// Searches only lineups of the preferred type first. If nothing matched, it repeats once over
	/// all lineups with no preference; a null preference searches all of them at once.
	/// </summary>
	public TWmcLineupChannel FindGuideChannelByGuideName(string GuideName, string LineupTypePreference)
	{
		foreach (TWmcLineup lineup in GuideLineups)
		{
			if (LineupTypePreference != null && lineup.LineupType != LineupTypePreference)
			{
				continue;
			}
			TWmcLineupChannel channel = lineup.FindGuideChannelByGuideName(GuideName);
			if (channel != null)
			{
				return channel;
			}
		}
		if (LineupTypePreference != null)
		{
			return FindGuideChannelByGuideName(GuideName, null);
		}
		return null;
	}

	/// <summary>
	/// Processes device names first and returns false before reading lineups when no device IDs
	/// were collected. Lineups that load no channels are not kept.
	/// </summary>
	public bool Load(MergedLineup DbMergedLineup)
	{
		foreach (Channel channel in DbMergedLineup.UncachedChannels)
		{
			foreach (ChannelTuningInfo tuningInfo in channel.TuningInfos)
			{
				if (tuningInfo.Device != null)
				{
					string deviceName = tuningInfo.Device.Name;
					ProcessDeviceName(deviceName);
				}
			}
		}
		if (0 == DeviceIDs.Count)
		{
			return false;
		}
		DeviceIDs.Sort();
		foreach (Lineup lineup in DbMergedLineup.PrimaryLineups)
		{
			// The lineup with this ID is left out of the guide lineups.
			if (lineup.GetUIdValue() != "!Lineup!Bririfen")
			{
				TWmcLineup guideLineup = new TWmcLineup();
				if (guideLineup.LoadGuideLineup(lineup))
				{
					GuideLineups.Add(guideLineup);
				}
			}
		}
		foreach (Lineup lineup in DbMergedLineup.SecondaryLineups)
		{
			TWmcLineup scanLineup = new TWmcLineup();
			if (scanLineup.LoadScanLineup(lineup))
			{
				ScanLineups.Add(scanLineup);
			}
		}
		return true;
	}

	public void UpdateWmc(MergedLineup DbMergedLineup)
	{
		if (UpdateWmcMxf())
		{
			UpdateWmcPost(DbMergedLineup);
		}
	}
}
