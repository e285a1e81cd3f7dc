/// <summary>
/// Holds the current iOS and Android build numbers as constants.
/// </summary>
public static class GameVersion
{
    public const int IosBuildNumber = 35;
    public const int AndroidBuildNumber = 39;
}
