namespace Assets.XCodeEditor
{
    /// <summary>
    /// Base of the build phase entries; each subclass marks one kind of phase.
    /// </summary>
    public class PBXBuildPhase : PBXObject
    {
        public PBXBuildPhase(string guid, PBXDictionary dictionary) : base(guid, dictionary)
        {
        }
    }
}
