using UnityEngine;
using Assets.Views.Base.Common.Misc.Managing;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    /// <summary>
    /// Switches a module loader between templates, caching each loaded instance so returning to a
    /// template reactivates it instead of reloading.
    /// </summary>
    public class MultiLoaderBinding : MultiValueBinding<GameObject>
    {
        public ModuleLoader Target;

        private GameObject[] _instances;
        private GameObject _last;

        protected override void Bind()
        {
            base.Bind();
            // Cache slots match Values by index.
            _instances = new GameObject[Values.Count];
        }

        private int GetValueIndex(GameObject value)
        {
            for (var i = 0; i < Values.Count; i++)
            {
                if (value == Values[i])
                    return i;
            }

            return -1;
        }

        protected override void SetNewValue(GameObject value)
        {
            if (value == null || _last == value)
            {
                return;
            }
            // The current instance is stored under the previous template's slot, unless it was
            // reused from there, and hidden before switching.
            if (_last)
            {
                var i = GetValueIndex(_last);
                if (i != -1 && !_instances[i])
                {
                    _instances[i] = Target.Instance;
                }
                (i != -1 ? _instances[i] : Target.Instance).SetActive(false);
            }
            var index = GetValueIndex(value);
            // A cached instance is reused, so the loader template and its Instance remain unchanged.
            if (index != -1 && _instances[index])
            {
                _instances[index].SetActive(true);
                _last = value;
                return;
            }

            _last = value;
            Target.ModuleTemplate = value;
            Target.LoadOnDemand(false);
        }
    }
}
