namespace Assets.XCodeEditor
{
    /// <summary>
    /// An entry of the Xcode project file: its id and the key-value data read for it.
    /// </summary>
    public class PBXObject
    {
        protected readonly string _guid;
        protected readonly PBXDictionary _data;

        public PBXObject(string guid, PBXDictionary dictionary)
        {
            _guid = guid;
            _data = dictionary;
        }
    }
}
