/// <summary>
/// A fixed version string that any code can read at runtime.
/// </summary>
public static class CurrentBundleVersion
{
    public static readonly string Version = "1.64.1";
}
