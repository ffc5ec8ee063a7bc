/*
 * Turns the BoxCollider on this object on or off to follow the bool that the base passes to
 * ApplyNewValue.
 */
using System;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Controls;
using UnityEngine;

namespace Assets.Views.Common.Binding.UI
{
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Disable Widget Binding")]
    public class DisableWidgetBinding : NguiBooleanBinding
    {
        private BoxCollider _boxCollider;

        protected override void OnAwake()
        {
            base.OnAwake();

            _boxCollider = GetComponent<BoxCollider>();

            if (_boxCollider == null)
            {
                // A missing collider fails at Awake with an exception instead of at the first
                // value change.
                throw new InvalidOperationException("DisableButtonBinding: Cannot find BoxCollider! (nothing to disable)");
            }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (_boxCollider == null)
            {
                return;
            }

            if (_boxCollider != null)
            {
                // Mind the sense here: true turns the collider on, while DisableWidgetRecursively
                // reads true the opposite way.
                _boxCollider.enabled = newValue;
            }
        }
    }
}
