/*
 * Keeps a table of tuner settings (driver use, PID filter, VCT mode, channel mapping) keyed by
 * model filter, source type and application, and detects installed applications from registry
 * values. The constructor adds a fallback disabled row first. Each populate method then probes the
 * registry and adds four rows for its application, whether or not the probe succeeded. A
 * successful probe records an info entry and overwrites DefaultApplication, so the last detected
 * application in constructor order becomes the default. Find resolves a request against the table,
 * relaxing the model and then falling back to the first row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace hdhomerun;

/// <summary>
/// One settings row. ModelFilter is matched as a substring of the device model, so an empty filter
/// matches any model.
/// </summary>
public class TApplicationSource
{
	public string ModelFilter;

	public string SourceType;

	public string Application;

	public bool BdaDriver;

	public string BDAPIDFilter;

	public string BDAVCTMode;

	public string ChannelMapping;

	public TApplicationSource(string ModelFilter, string SourceType, string Application, bool BdaDriver, string BDAPIDFilter, string BDAVCTMode, string ChannelMapping)
	{
		this.ModelFilter = ModelFilter;
		this.SourceType = SourceType;
		this.Application = Application;
		this.BdaDriver = BdaDriver;
		this.BDAPIDFilter = BDAPIDFilter;
		this.BDAVCTMode = BDAVCTMode;
		this.ChannelMapping = ChannelMapping;
	}
}
public class TApplicationInfo
{
	public string Application;

	public string Version;

	public string InstallDir;

	public string Executable;

	public TApplicationInfo(string Application, string Version, string InstallDir, string Executable)
	{
		this.Application = Application;
		this.Version = Version;
		this.InstallDir = InstallDir;
		this.Executable = Executable;
	}
}
public class TApplicationSources
{
	/// <summary>
	/// Holds detected applications only, keyed by name. Each probe adds at most one entry, and Add
	/// throws if a name repeats.
	/// </summary>
	public Dictionary<string, TApplicationInfo> InfoList;

	public List<TApplicationSource> Items;

	/// <summary>
	/// Name of the last application whose probe succeeded; it stays empty when none was found.
	/// </summary>
	private string DefaultApplication;

	/// <summary>
	/// PID filter values PopulateDefault uses when an application passes no filter of its own:
	/// enabled for ATSC rows, disabled for DVB-T rows.
	/// </summary>
	private string DefaultBDAPIDFilterAtscAntenna;

	private string DefaultBDAPIDFilterDvbtAntenna;

	private string DefaultBDAPIDFilterAtscCable;

	private string DefaultBDAPIDFilterDvbtCable;

	public TApplicationSources()
	{
		InfoList = new Dictionary<string, TApplicationInfo>();
		Items = new List<TApplicationSource>();
		DefaultApplication = "";
		DefaultBDAPIDFilterAtscAntenna = "Enabled";
		DefaultBDAPIDFilterAtscCable = "Enabled";
		DefaultBDAPIDFilterDvbtAntenna = "Disabled";
		DefaultBDAPIDFilterDvbtCable = "Disabled";
		// The entry that Find falls back to when nothing else matches.
		Items.Add(new TApplicationSource("", "Disabled", "", BdaDriver: false, "Disabled", "Normal", "Native"));
		PopulateApplicationSourceList_ForTheRecord();
		PopulateApplicationSourceList_GBPVR();
		PopulateApplicationSourceList_JRiverMediaCenter();
		PopulateApplicationSourceList_LiquidTV();
		PopulateApplicationSourceList_MediaPortal();
		PopulateApplicationSourceList_SageTV();
		PopulateApplicationSourceList_TotalMedia();
		PopulateApplicationSourceList_XBMCMediaCenter();
		// Last, so an installed media center becomes the default application.
		PopulateApplicationSourceList_WindowsMediaCenter();
	}

	/// <summary>
	/// Maps the stored name "MediaCenter" to the full name used in the table. Null and every other
	/// name come back unchanged.
	/// </summary>
	public string UpgradeApplication(string Application)
	{
		if (Application == null)
		{
			return null;
		}
		if (Application == "MediaCenter")
		{
			return "Windows Media Center";
		}
		return Application;
	}

	/// <summary>
	/// Runs case-sensitive substring checks in order. "atsc" or "dvbt" gives an antenna source and
	/// "cablecard" gives cable. Null or anything else gives "Disabled".
	/// </summary>
	public string GetDefaultSource(string Model)
	{
		if (Model != null)
		{
			if (Model.Contains("atsc"))
			{
				return "Digital Antenna";
			}
			if (Model.Contains("dvbt"))
			{
				return "Digital Antenna";
			}
			if (Model.Contains("cablecard"))
			{
				return "Digital Cable";
			}
		}
		return "Disabled";
	}

	public string GetDefaultApplication()
	{
		return DefaultApplication;
	}

	/// <summary>
	/// Searches in up to three passes and returns the first row in list order whose type and
	/// application match. The first pass uses the given model, and the row filter must be a
	/// substring of it. The second uses no model, so only empty-filter rows match. The third asks
	/// for type "Disabled" and application "", which the row the constructor adds first satisfies,
	/// so the loop ends while that row stays in Items. A request for an unlisted type such as
	/// "Analog" ends there.
	/// </summary>
	public TApplicationSource Find(string Model, string SourceType, string Application)
	{
		while (true)
		{
			foreach (TApplicationSource source in Items)
			{
				if (source.SourceType == SourceType && source.Application == Application)
				{
					if (Model != null)
					{
						if (Model.Contains(source.ModelFilter))
						{
							return source;
						}
					}
					else if (source.ModelFilter == "")
					{
						return source;
					}
				}
			}
			if (Model != null)
			{
				Model = null;
			}
			else
			{
				Application = "";
				SourceType = "Disabled";
				Model = null;
			}
		}
	}

	/// <summary>
	/// Returns null for an application that was not detected; a null name makes TryGetValue throw.
	/// </summary>
	public TApplicationInfo AppInfo(string Application)
	{
		TApplicationInfo value = null;
		InfoList.TryGetValue(Application, out value);
		return value;
	}

	/// <summary>
	/// Adds one row for each pairing of the atsc and dvbt filters with antenna and cable sources. A
	/// non-null BDAPIDFilter replaces all four class defaults, so "Disabled" turns off even the
	/// ATSC rows.
	/// </summary>
	private void PopulateDefault(string Application, string BDAPIDFilter)
	{
		string atscAntennaFilter = DefaultBDAPIDFilterAtscAntenna;
		string atscCableFilter = DefaultBDAPIDFilterAtscCable;
		string dvbtAntennaFilter = DefaultBDAPIDFilterDvbtAntenna;
		string dvbtCableFilter = DefaultBDAPIDFilterDvbtCable;
		if (BDAPIDFilter != null)
		{
			atscAntennaFilter = atscCableFilter = dvbtAntennaFilter = dvbtCableFilter = BDAPIDFilter;
		}
		Items.Add(new TApplicationSource("atsc", "Digital Antenna", Application, BdaDriver: true, atscAntennaFilter, "Normal", "Native"));
		Items.Add(new TApplicationSource("atsc", "Digital Cable", Application, BdaDriver: true, atscCableFilter, "Normal", "Native"));
		Items.Add(new TApplicationSource("dvbt", "Digital Antenna", Application, BdaDriver: true, dvbtAntennaFilter, "Normal", "Native"));
		Items.Add(new TApplicationSource("dvbt", "Digital Cable", Application, BdaDriver: true, dvbtCableFilter, "Normal", "Native"));
	}

	/// <summary>
	/// Treats the value as an install folder: it strips quotes and a trailing backslash, appends
	/// Filename and reads that file's version. A value C:\App\ with Filename a.exe checks
	/// C:\App\a.exe and records C:\App. It returns null and records nothing if the value or the
	/// file is missing.
	/// </summary>
	private TApplicationInfo PopulateApplicationInfoList_RegistryInstallDir(string Application, string KeyName, string ValueName, string Filename)
	{
		string installDir = Module1.RegistryGetValueString(KeyName, ValueName);
		if (installDir == null)
		{
			return null;
		}
		installDir = installDir.Trim('"');
		installDir = installDir.TrimEnd('\\');
		Filename = installDir + "\\" + Filename;
		if (!File.Exists(Filename))
		{
			return null;
		}
		string fileVersion = FileVersionInfo.GetVersionInfo(Filename).FileVersion;
		TApplicationInfo applicationInfo = new TApplicationInfo(Application, fileVersion, installDir, null);
		InfoList.Add(Application, applicationInfo);
		DefaultApplication = Application;
		return applicationInfo;
	}

	/// <summary>
	/// Treats the value as a full executable path and cuts InstallDirDepth trailing parts to get
	/// the folder, so C:\A\B\svc.exe with depth 1 gives C:\A\B. It returns null if the value or
	/// file is missing or the path runs out of separators.
	/// </summary>
	private TApplicationInfo PopulateApplicationInfoList_RegistryFilename(string Application, string KeyName, string ValueName, int InstallDirDepth)
	{
		string filename = Module1.RegistryGetValueString(KeyName, ValueName);
		if (filename == null)
		{
			return null;
		}
		filename = filename.Trim('"');
		if (!File.Exists(filename))
		{
			return null;
		}
		string installDir = filename;
		while (InstallDirDepth != 0)
		{
			InstallDirDepth = InstallDirDepth - 1;
			int separator = installDir.LastIndexOf('\\');
			if (separator <= 0)
			{
				return null;
			}
			installDir = installDir.Substring(0, separator);
		}
		TApplicationInfo applicationInfo = new TApplicationInfo(Application, FileVersionInfo.GetVersionInfo(filename).FileVersion, installDir, null);
		InfoList.Add(Application, applicationInfo);
		DefaultApplication = Application;
		return applicationInfo;
	}

	/// <summary>
	/// Only checks that the value exists and records it as the version. The folder and executable
	/// are fixed under the Windows folder.
	/// </summary>
	private TApplicationInfo PopulateApplicationInfoList_RegistryVersion(string Application, string KeyName, string ValueName)
	{
		string version = Module1.RegistryGetValueString(KeyName, ValueName);
		if (version == null)
		{
			return null;
		}
		string installDir = Environment.ExpandEnvironmentVariables("%windir%\\ehome");
		TApplicationInfo applicationInfo = new TApplicationInfo(Application, version, installDir, "ehshell.exe");
		InfoList.Add(Application, applicationInfo);
		DefaultApplication = Application;
		return applicationInfo;
	}

	private void PopulateApplicationSourceList_ForTheRecord()
	{
		PopulateApplicationInfoList_RegistryInstallDir("For The Record", "HKEY_LOCAL_MACHINE\\SOFTWARE\\For The Record\\Install", "", "RecorderTuner Service\\ForTheRecord.RecorderTuner.WindowsService.exe");
		// Rows are added even when the probe finds nothing, so every known application has
		// settings.
		PopulateDefault("For The Record", "Enabled");
	}

	private void PopulateApplicationSourceList_GBPVR()
	{
		PopulateApplicationInfoList_RegistryFilename("GB-PVR", "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\GB-PVR Recording Service", "ImagePath", 1);
		PopulateDefault("GB-PVR", "Enabled");
		// Find returns the ATSC cable row just added and changes its mapping in place; the other
		// three rows keep "Native".
		Find("atsc", "Digital Cable", "GB-PVR").ChannelMapping = "AutoUSCableMap";
	}

	private void PopulateApplicationSourceList_JRiverMediaCenter()
	{
		PopulateApplicationInfoList_RegistryInstallDir("J River Media Center", "HKEY_LOCAL_MACHINE\\SOFTWARE\\J. River\\Media Core\\Installations\\Media Center 14", "Path", "Media Center 14.exe");
		PopulateDefault("J River Media Center", "Disabled");
		Find("atsc", "Digital Cable", "J River Media Center").ChannelMapping = "RemapProgram";
	}

	private void PopulateApplicationSourceList_LiquidTV()
	{
		PopulateApplicationInfoList_RegistryFilename("LiquidTV", "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\NTBackground", "ImagePath", 1);
		PopulateDefault("LiquidTV", "Disabled");
	}

	private void PopulateApplicationSourceList_MediaPortal()
	{
		PopulateApplicationInfoList_RegistryFilename("MediaPortal", "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\TVService", "ImagePath", 1);
		PopulateDefault("MediaPortal", "Disabled");
		Find("atsc", "Digital Cable", "MediaPortal").ChannelMapping = "AutoUSCableMapFiltered";
	}

	private void PopulateApplicationSourceList_SageTV()
	{
		PopulateApplicationInfoList_RegistryFilename("SageTV", "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\SageTV", "ImagePath", 1);
		PopulateDefault("SageTV", "Disabled");
	}

	private void PopulateApplicationSourceList_TotalMedia()
	{
		PopulateApplicationInfoList_RegistryFilename("TotalMedia", "HKEY_LOCAL_MACHINE\\SOFTWARE\\ArcSoft\\TotalMedia", "AppName", 1);
		PopulateDefault("TotalMedia", "Enabled");
		Find("atsc", "Digital Cable", "TotalMedia").ChannelMapping = "AutoUSCableMapFiltered";
	}

	private void PopulateApplicationSourceList_XBMCMediaCenter()
	{
		PopulateApplicationInfoList_RegistryInstallDir("XBMC Media Center", "HKEY_CURRENT_USER\\Software\\XBMC", "", "XBMC.exe");
		PopulateDefault("XBMC Media Center", "Disabled");
	}

	private void PopulateApplicationSourceList_WindowsMediaCenter()
	{
		PopulateApplicationInfoList_RegistryVersion("Windows Media Center", "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Media Center", "Ident");
		// Null keeps the class defaults for the PID filter.
		PopulateDefault("Windows Media Center", null);
	}
}
