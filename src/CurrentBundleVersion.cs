/// <summary>
/// Holds the bundle version string as one static read-only value.
/// </summary>
public static class CurrentBundleVersion
{
    public static readonly string Version = "1.5";
}
