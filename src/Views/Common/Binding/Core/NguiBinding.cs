using UnityEngine;

namespace Assets.Views.Common.Binding.Core
{
    /// <summary>
    /// A binding with one path, Path, set on the component; subclasses register further paths by
    /// overriding RegisterPaths and calling the base first.
    /// </summary>
    public class NguiBinding : NguiBaseBinding
    {
        public BindingPath Path;

        protected override void RegisterPaths()
        {
            RegisterPath(ref Path);
        }
    }
}
