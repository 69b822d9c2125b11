/*
 * Keeps the latest app version info in a static instance that the copying constructor replaces; a
 * null argument gives all-null fields. GetAppVersionInstance returns a new empty object, which is
 * not stored, when none exists. Validity needs version, description and date.
 */
namespace JalbeLia.Data.Model;

public class AppVersion
{
	private static AppVersion? _mAppVersion;

	public string? Operative { get; set; }
	public string? Version { get; set; }
	public string? LastModifiedDate { get; set; }
	public string? Description { get; set; }

	public AppVersion()
	{
	}

	public AppVersion(AppVersion appVersion)
	{
		_mAppVersion = new AppVersion();

		_mAppVersion.Operative = appVersion?.Operative;
		_mAppVersion.Version = appVersion?.Version;
		_mAppVersion.LastModifiedDate = appVersion?.LastModifiedDate;
		_mAppVersion.Description = appVersion?.Description;
	}

	public static bool IsAppVersionInstanceVaild()
	{
		return !string.IsNullOrEmpty(_mAppVersion?.Version) && !string.IsNullOrEmpty(_mAppVersion.Description)
		                                                   && !string.IsNullOrEmpty(_mAppVersion.LastModifiedDate);
	}

	public static AppVersion? GetAppVersionInstance()
	{
		return _mAppVersion ?? new AppVersion();
	}
}
