namespace Assets.Build
{
    /// <summary>
    /// The auth servers of a build, by name, and the index of the one in use.
    /// </summary>
    [System.Serializable]
    public class AuthSettings
    {
        public string[] ServerNames;
        public int CurrentIndex;
    }
}
