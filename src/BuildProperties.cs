/// <summary>
/// Build-time flags. The build type, branch and version 1.4.38 are fixed, and the platform switches
/// are expression properties. Some flags are derived: console mirrors xbox, isEarlyAccess negates
/// isFullRelease, and userPrefsToPlayerPrefs returns false whenever pc is true.
/// </summary>
public class BuildProperties
{
	public const DeveloperSettings.BuildType buildType = DeveloperSettings.BuildType.steam;

	public const DeveloperSettings.BuildBranch buildBranch = DeveloperSettings.BuildBranch.release;

	public static readonly int[] version = new int[3] { 1, 4, 38 };

	public const int switchReleaseNumber = 20;

	public const bool productiveDayPlease = false;

	public const string buildUUID = "wuupqmm";

	public static bool pc => true;

	public static bool steam => true;

	public static bool epic => false;

	public static bool xbox => false;

	public static bool console => xbox;

	public static bool experimental => false;

	public static bool isFullRelease => true;

	public static bool isEarlyAccess => !isFullRelease;

	public static bool userPrefsToPlayerPrefs
	{
		get
		{
			if (pc)
			{
				return false;
			}
			_ = xbox;
			return true;
		}
	}
}
