/*
 * Drives an IStateSetter on the same object from a numeric view-model property. Bind finds the
 * property at Path, prepares a numeric getter and subscribes. Each change reads the value,
 * converts it to int and passes it to SetState. Unbind drops the helper, so changes that arrive
 * later return early.
 */
using System.Collections;
using Assets.Views.Base.Common.Animations;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Common.Utils;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core.Helpers;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Common.Animations;

namespace Assets.Views.Base.Common.Binding
{
    public class AnimationStateBinding : NguiBinding
    {
        private Property _property;
        private NumericPropertiesHelper _numericHelper;
        private IStateSetter _animationSetter;

        protected override void OnAwake()
        {
            // Looked up once. Without a setter, Bind never subscribes.
            _animationSetter = GetComponent(typeof (IStateSetter)) as IStateSetter;
        }

        protected override void Bind()
        {
            if(_animationSetter == null)
                return;

            _property = FindProperty(Path);

            if (_property == null)
                return;

            _numericHelper = new NumericPropertiesHelper();

            // The property must be one the numeric helper can read; otherwise no handler is
            // attached.
            if (!_numericHelper.UpdateGetter(_property))
                return;

            _property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _property);
            _numericHelper = null;
        }

        protected override void OnChange()
        {
            if (_numericHelper == null || _animationSetter == null)
                return;

            // The state is applied before the base class handles the change.
            UpdateState();

            base.OnChange();
        }

        /// <summary>
        /// Waits one frame before applying the current value.
        /// </summary>
        IEnumerator StartAnimation()
        {
            yield return null;
            UpdateState();
        }

        void UpdateState()
        {
            var frame = (int)_numericHelper.GetValue();
            _animationSetter.SetState(frame);
            
        }
    }
}
