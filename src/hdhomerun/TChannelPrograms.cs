/*
 * Describes tuned channel programs by source, modulation, frequency, program number, guide number
 * and name, plus a favorite flag, and orders a list of them. Each program builds display text and
 * a string sort key. The list sorts by ordinal comparison of those keys and also gives the folder
 * used for lineup data.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Store;

namespace hdhomerun;

public class TChannelProgram
{
	protected string FSourceName;

	protected string FModulation;

	protected uint FFrequency;

	protected ushort FProgramNumber;

	protected string FGuideNumber;

	protected string FGuideName;

	protected bool FFavorite;

	public string SourceName
	{
		get
		{
			return FSourceName;
		}
		set
		{
			FSourceName = value;
		}
	}

	public string Modulation
	{
		get
		{
			return FModulation;
		}
		set
		{
			FModulation = value;
		}
	}

	public uint Frequency
	{
		get
		{
			return FFrequency;
		}
		set
		{
			FFrequency = value;
		}
	}

	public ushort ProgramNumber
	{
		get
		{
			return FProgramNumber;
		}
		set
		{
			FProgramNumber = value;
		}
	}

	public string GuideNumber
	{
		get
		{
			return FGuideNumber;
		}
		set
		{
			FGuideNumber = value;
		}
	}

	public string GuideName
	{
		get
		{
			return FGuideName;
		}
		set
		{
			FGuideName = value;
		}
	}

	public bool Favorite
	{
		get
		{
			return FFavorite;
		}
		set
		{
			FFavorite = value;
		}
	}

	public string Text => GetText();

	public string Sort => GetSort();

	public TChannelProgram(string SourceName, string Modulation, uint Frequency, ushort ProgramNumber, string GuideNumber, string GuideName)
	{
		FSourceName = SourceName;
		FModulation = Modulation;
		FFrequency = Frequency;
		FProgramNumber = ProgramNumber;
		FGuideNumber = GuideNumber;
		FGuideName = GuideName;
		FFavorite = false;
	}

	/// <summary>
	/// Joins number and name when both are non-empty, so "5.1" and "NEWS" give "5.1 NEWS".
	/// Otherwise it uses whichever is present, or "UNKNOWN".
	/// </summary>
	protected string GetText()
	{
		if (!string.Equals(FGuideName, "") && !string.Equals(FGuideNumber, ""))
		{
			return string.Format("{0} {1}", FGuideNumber, FGuideName);
		}
		if (!string.Equals(FGuideNumber, ""))
		{
			return FGuideNumber;
		}
		if (!string.Equals(FGuideName, ""))
		{
			return FGuideName;
		}
		return "UNKNOWN";
	}

	/// <summary>
	/// Builds favorite, number, name and source parts. "F" and "N" sort before "Z" ordinally, so
	/// favorites come first, then numbered, then named programs. A favorite "7.2" named "ABC" gives
	/// "FN       7       2NABC" plus the source name, with each number right-aligned in eight
	/// characters. Numbers such as "07" or "5.0" match neither pattern and sort as "Z".
	/// </summary>
	protected string GetSort()
	{
		ushort major = 0;
		ushort minor = 0;
		Match match = new Regex("^([1-9][0-9]*)\\.([1-9][0-9]*)$").Match(FGuideNumber);
		if (match.Success)
		{
			major = Convert.ToUInt16(match.Groups[1].ToString());
			minor = Convert.ToUInt16(match.Groups[2].ToString());
		}
		match = new Regex("^([1-9][0-9]*)$").Match(FGuideNumber);
		if (match.Success)
		{
			major = Convert.ToUInt16(match.Groups[1].ToString());
			minor = 0;
		}
		string favoritePart = !FFavorite ? "Z" : "F";
		string numberPart = (major != 0) ? string.Format("N{0,8:D}{1,8:D}", major, minor) : "Z";
		string namePart = !string.Equals(FGuideName, "") ? "N" + FGuideName : "Z";
		return favoritePart + numberPart + namePart + FSourceName;
	}
}
public class TChannelPrograms : ArrayList
{
	public TChannelPrograms()
	{
	}

	/// <summary>
	/// Uses %PROGRAMDATA% when it names an existing folder. An undefined variable stays unexpanded
	/// and fails the check, so the all-users Application Data folder is used instead.
	/// </summary>
	public string GetLineupPath()
	{
		string dataPath = Environment.ExpandEnvironmentVariables("%PROGRAMDATA%");
		if (!Directory.Exists(dataPath))
		{
			dataPath = Environment.ExpandEnvironmentVariables("%ALLUSERSPROFILE%") + "\\Application Data";
		}
		return $"{dataPath}\\Bririfen\\HDHomeRun";
	}

	public void SortChannelPrograms()
	{
		Sort(new TChannelProgramsSortComparer());
	}
}
public class TChannelProgramsSortComparer : IComparer
{
	// Ordinal order of the Sort keys, so the space-padded numbers sort as numbers.
	public int Compare(object x, object y)
	{
		return string.CompareOrdinal(((TChannelProgram)x).Sort, ((TChannelProgram)y).Sort);
	}
}
