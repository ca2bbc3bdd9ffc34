// TWmcLineupState: the tuner names of a merged lineup, and the update of the media center's lineup.
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;
using Microsoft.MediaCenter.Guide;

namespace hdhomerun;

public partial class TWmcLineupState
{
	/// <summary>
	/// Records a tuner's device name once, and the device ID it holds (the eight hex digits before
	/// the tuner index, e.g. HDHomeRun Tuner 1012ABCD-0) once.
	/// </summary>
	protected void ProcessDeviceName(string DeviceName)
	{
		if (!DeviceName.Contains("HDHomeRun"))
		{
			return;
		}
		if (!DeviceNames.Contains(DeviceName))
		{
			DeviceNames.Add(DeviceName);
		}
		Match match = new Regex("([0-9A-Fa-f]{8})-[0-9]").Match(DeviceName);
		if (match.Success)
		{
			uint deviceID = Convert.ToUInt32(match.Groups[1].ToString(), 16);
			if (!DeviceIDs.Contains(deviceID))
			{
				DeviceIDs.Add(deviceID);
			}
		}
	}

	/// <summary>
	/// Matches each scan channel to a guide channel by name, writes the matched ones to lineup.mxf
	/// and has the media center's loader load it; true when the loader exits with 0.
	/// </summary>
	protected bool UpdateWmcMxf()
	{
		TXmlOutput mxf = new TXmlOutput();
		mxf.WriteField("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
		mxf.WriteFieldBegin("<MXF version=\"1.0\">");
		mxf.WriteFieldBegin("<Lineups>");
		mxf.WriteFieldBegin("<Lineup uid=\"!Lineup!Bririfen\">");
		mxf.WriteFieldBegin("<channels>");
		foreach (TWmcLineup lineup in ScanLineups)
		{
			foreach (TWmcLineupChannel channel in lineup.Channels)
			{
				TWmcLineupChannel guideChannel = FindGuideChannelByGuideName(channel.ScanMatchName, null);
				if (guideChannel != null)
				{
					channel.ServiceUid = guideChannel.ServiceUid;
					channel.GuideNumber = guideChannel.GuideNumber;
					channel.GuideName = guideChannel.GuideName;
					channel.Enable = true;
				}
				if (!channel.Enable)
				{
					continue;
				}
				mxf.WriteField(string.Format("<Channel service=\"{0}\" number=\"{1}\" matchName=\"{2}\" frequency=\"{3}\" programNumber=\"{4}\" />", SecurityElement.Escape(channel.ServiceUid), SecurityElement.Escape(channel.GuideNumber), SecurityElement.Escape(channel.ScanMatchName), channel.Frequency, channel.ProgramNumber));
			}
		}
		mxf.WriteFieldEnd("</channels>");
		mxf.WriteFieldEnd("</Lineup>");
		mxf.WriteFieldEnd("</Lineups>");
		mxf.WriteFieldEnd("</MXF>");
		string lineupPath = new TChannelPrograms().GetLineupPath();
		Directory.CreateDirectory(lineupPath);
		string mxfFilename = lineupPath + "\\lineup.mxf";
		mxf.OutputToFile(mxfFilename);
		ProcessStartInfo startInfo = new ProcessStartInfo(Environment.ExpandEnvironmentVariables("%windir%\\ehome\\loadmxf.exe"), $"-i \"{mxfFilename}\"");
		startInfo.UseShellExecute = false;
		Process loader = Process.Start(startInfo);
		loader.WaitForExit();
		return loader.ExitCode == 0;
	}

	/// <summary>
	/// Marks each scan channel whose service the merged lineup shows after the load.
	/// </summary>
	protected void UpdateWmcPost(MergedLineup DbMergedLineup)
	{
		foreach (Channel channel in DbMergedLineup.UncachedChannels)
		{
			if (channel.Service == null)
			{
				continue;
			}
			TWmcLineupChannel scanChannel = FindScanChannelByServiceUid(channel.Service.GetUIdValue());
			if (scanChannel != null)
			{
				scanChannel.PostLoadFound = true;
			}
		}
	}
}
