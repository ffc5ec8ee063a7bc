using System;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.Common.Binding.Core.Helpers
{
    /// <summary>
    /// Exposes a string property as text. If no getter is bound it reads null, and if no setter is
    /// bound writes are ignored.
    /// </summary>
    public class TextPropertiesHelper : PropertiesHelper<string>
    {
        private Func<string> _getter;
        private Action<string> _setter;

        public override string GetValue()
        {
            return _getter == null ? null : _getter();
        }

        public override void SetValue(string val)
        {
            if (_setter != null)
                _setter(val);
        }

        public override bool UpdateGetter(Property p)
        {
            _getter = null;
            Func<string> res;
            if (p != null && TryCreateGetter(p, out res))
            {
                _getter = res;
                return true;
            }
            return false;
        }

        public override bool UpdateSetter(Property p)
        {
            Action<string> res;
            _setter = TryCreateSetter(p, out res) ? res : null;
            return _setter != null;
        }
    }
}
