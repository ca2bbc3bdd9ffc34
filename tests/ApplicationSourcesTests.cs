// Tests of the table of recording applications read from the registry.
using System;
using System.IO;
using hdhomerun;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// Clears the test registry (MONO_REGISTRY_PATH) after each test and gives each test a folder.
/// </summary>
public class RegistryTest : IDisposable
{
	/// <summary>
	/// Each test gets its own instance, so each one gets a new folder named by a fresh Guid;
	/// Dispose deletes it with everything in it.
	/// </summary>
	protected string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

	/// <summary>
	/// These calls remove the three registry trees the tests write. The false argument means a tree
	/// that was never created does not throw.
	/// </summary>
	public void Dispose()
	{
		Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
		Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
		Registry.ClassesRoot.DeleteSubKeyTree("CLSID", false);
		Directory.Delete(Folder, true);
	}
}

public class ApplicationSourcesTests : RegistryTest
{
	[Fact]
	public void TableFilledFromRegistry()
	{
		Directory.CreateDirectory(Folder + "/RecorderTuner Service");
		// The test assembly is copied in under the service's file name, so the version reported is
		// that assembly's, 1.0.0.0.
		File.Copy(typeof(TApplicationSources).Assembly.Location, Folder + "/RecorderTuner Service/ForTheRecord.RecorderTuner.WindowsService.exe");
		// The install path is stored in quotes with a trailing backslash, and InstallDir is
		// expected to come back as the bare folder.
		Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\For The Record\\Install", "", $"\"{Folder}\\\"");
		// The GB-PVR service is registered but its ImagePath points at a file that does not exist,
		// and AppInfo is expected to give null for it.
		Registry.SetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\GB-PVR Recording Service", "ImagePath", Folder + "\\GB-PVR\\missing.exe");
		TApplicationSources sources = new TApplicationSources();
		Assert.Equal("1.0.0.0", sources.AppInfo("For The Record").Version);
		Assert.Equal(Folder, sources.AppInfo("For The Record").InstallDir);
		Assert.Null(sources.AppInfo("GB-PVR"));
		Assert.Equal("For The Record", sources.GetDefaultApplication());

		// With windir and the Media Center Ident set, the media center becomes the default
		// application ahead of For The Record. Its install dir is windir plus \ehome.
		Environment.SetEnvironmentVariable("windir", Folder);
		Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Media Center", "Ident", "6.1");
		sources = new TApplicationSources();
		Assert.Equal("Windows Media Center", sources.GetDefaultApplication());
		Assert.Equal("6.1", sources.AppInfo("Windows Media Center").Version);
		Assert.Equal(Folder + "\\ehome", sources.AppInfo("Windows Media Center").InstallDir);
		Assert.Equal("Enabled", sources.Find("tuner_atsc", "Digital Cable", "Windows Media Center").BDAPIDFilter);
		Assert.Equal("Disabled", sources.Find("tuner_dvbt", "Digital Antenna", "Windows Media Center").BDAPIDFilter);
	}

	[Fact]
	public void FindFallsBackToDisabledEntry()
	{
		TApplicationSources sources = new TApplicationSources();
		Assert.Equal("", sources.GetDefaultApplication());
		TApplicationSource source = sources.Find("tuner_dvbt", "Digital Antenna", "SageTV");
		Assert.Equal(("dvbt", "SageTV"), (source.ModelFilter, source.Application));
		// SageTV has no entry for a CableCARD model, so Find falls back to the Disabled entry with
		// an empty application.
		source = sources.Find("tuner_cablecard", "Digital Cable", "SageTV");
		Assert.Equal(("Disabled", "", "Disabled"), (source.SourceType, source.Application, source.BDAPIDFilter));
		Assert.Equal("AutoUSCableMap", sources.Find("tuner_atsc", "Digital Cable", "GB-PVR").ChannelMapping);
		// Models are expected to map as follows: tuner_atsc_cablecard to Digital Antenna,
		// tuner_cablecard to Digital Cable, and null to Disabled.
		Assert.Equal("Digital Antenna", sources.GetDefaultSource("tuner_atsc_cablecard"));
		Assert.Equal("Digital Cable", sources.GetDefaultSource("tuner_cablecard"));
		Assert.Equal("Disabled", sources.GetDefaultSource(null));
		// The old name MediaCenter is upgraded to the current one, while a name with no upgrade
		// comes back unchanged.
		Assert.Equal("Windows Media Center", sources.UpgradeApplication("MediaCenter"));
		Assert.Equal("SageTV", sources.UpgradeApplication("SageTV"));
	}
}
