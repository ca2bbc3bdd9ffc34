// Stand-in for the media center's guide store, which can't be had here: only the members that the
// library calls, filled in by the host (the example, a test).
using System.Collections.Generic;

namespace Microsoft.MediaCenter.Store
{
	public class StoredObject
	{
		public string UId = "";

		public string GetUIdValue()
		{
			return UId;
		}
	}
}

namespace Microsoft.MediaCenter.Guide
{
	using Microsoft.MediaCenter.Store;

	public class Device
	{
		public string Name;
	}

	public class ChannelTuningInfo
	{
		public Device Device;

		public int Frequency;

		public int PhysicalNumber;

		public int SubNumber;
	}

	public class Channel
	{
		public List<ChannelTuningInfo> TuningInfos = new List<ChannelTuningInfo>();

		public string MatchName;

		public StoredObject Service;

		public string CallSign;

		public int Number;

		public int SubNumber;
	}

	public class Lineup : StoredObject
	{
		public string Name;

		public string LineupType;

		public List<Channel> UncachedChannels = new List<Channel>();
	}

	public class MergedLineup : Lineup
	{
		public List<Lineup> PrimaryLineups = new List<Lineup>();

		public List<Lineup> SecondaryLineups = new List<Lineup>();
	}
}
