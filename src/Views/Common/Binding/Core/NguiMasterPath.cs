using UnityEngine;

namespace Assets.Views.Common.Binding.Core
{
    /// <summary>
    /// Prefixes MasterPath to the paths of the bindings below this object that resolve against the
    /// same data context.
    /// </summary>
    public class NguiMasterPath : MonoBehaviour
    {
        public string MasterPath;
    }
}
