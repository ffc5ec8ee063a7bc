namespace Assets.Views.Base.Common.Bundles
{
    /// <summary>
    /// Kinds of bundle asset that AssetBundleExtensions.ToType maps to engine types (the numbers
    /// are this build's choice: no copy holds them).
    /// </summary>
    public enum Types
    {
        Texture = 0,
        GameObject = 1
    }
}
