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
            // The current instance is hidden and stored under the previous template's slot before
            // switching.
            if (_last)
            {
                Target.Instance.gameObject.SetActive(false);
                var i = GetValueIndex(_last);
                if (i != -1)
                {
                    _instances[i] = Target.Instance;
                }
            }
            var index = GetValueIndex(value);
            // A cached instance is reused, so _last and the loader template remain unchanged.
            if (index != -1 && _instances[index])
            {
                _instances[index].SetActive(true);
                return;
            }

            _last = value;
            Target.ModuleTemplate = value;
            Target.LoadOnDemand(false);
        }
    }
}
