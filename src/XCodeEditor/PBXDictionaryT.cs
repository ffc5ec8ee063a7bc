using System.Collections.Generic;

namespace Assets.XCodeEditor
{
    /// <summary>
    /// Project entries of one kind, by id.
    /// </summary>
    public class PBXDictionary<T> : Dictionary<string, T> where T : PBXObject
    {
    }
}
