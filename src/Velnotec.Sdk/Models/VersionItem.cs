/*
 * Describes one downloadable app build: display name, version string, numeric build number, target
 * operating system and download URL, all set by the constructor and writable afterwards.
 */
using Velnotec.Sdk.Enums;

using System;

namespace Velnotec.Sdk.Models;

public class VersionItem
{
	public VersionItem(string displayName, string version, long buildNumber, DeviceOperatingSystem operatingSystem, string downloadUrl)
	{
		DisplayName = displayName;
		Version = version;
		BuildNumber = buildNumber;
		OperatingSystem = operatingSystem;
		DownloadUrl = downloadUrl;
	}

	public string DisplayName { get; set; }
	public string Version { get; set; }
	public long BuildNumber { get; set; }
	public string DownloadUrl { get; set; }
	public DeviceOperatingSystem OperatingSystem { get; set; }
}
