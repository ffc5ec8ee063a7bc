using UnityEngine;

namespace Assets.Views.Common.Binding.Core
{
    /// <summary>
    /// Makes the bindings on this object skip the first IgnoreCount master paths above them.
    /// </summary>
    public class NguiIgnoreMasterPath : MonoBehaviour
    {
        public int IgnoreCount = 1;
    }
}
