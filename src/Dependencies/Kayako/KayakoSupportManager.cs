namespace Assets.Dependencies.Kayako
{
    /// <summary>
    /// Whether the Kayako support desk can be reached from this build. No support desk is set up
    /// for this platform.
    /// </summary>
    public static class KayakoSupportManager
    {
        public static bool CanUse
        {
            get { return false; }
        }
    }
}
