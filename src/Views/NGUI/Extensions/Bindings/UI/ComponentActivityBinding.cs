/*
 * Drives the enabled flag of a target Collider or Behaviour from a bound boolean, applying each
 * value one frame later through a coroutine. While the GameObject is inactive, coroutines cannot
 * start, so the latest value is held and applied when the object is enabled again.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Binding/Component Activity Binding")]
    public class ComponentActivityBinding : Assets.Views.Common.Binding.UI.NguiBooleanBinding
    {
        public Component Target;

        private Collider _c;
        private Behaviour _b;

        protected override void OnAwake()
        {
            base.OnAwake();
            // Target must be a Collider or a Behaviour; anything else, or null, makes Awake throw.
            if (!FetchComponent())
            {
                throw new InvalidOperationException("ComponentActivityBinding: Cannot find Target!");
            }
        }

        protected override void OnEnabled()
        {
            if (!_newValue.HasValue)
            {
                return;
            }
            StartCoroutine(ApplyNewValueCoroutine(_newValue.Value));
            // Cleared so a held value is applied only once per re-enable.
            _newValue = null;
        }

        private bool? _newValue;
        protected override void ApplyNewValue(bool newValue)
        {
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(ApplyNewValueCoroutine(newValue));
            }
            else
            {
                // Only the most recent value is kept; earlier ones set while inactive are
                // overwritten.
                _newValue = newValue;
            }
        }

        protected IEnumerator ApplyNewValueCoroutine(bool newValue)
        {
            yield return null;

            if (_c != null)
            {
                _c.enabled = newValue;
                // FetchComponent sets at most one of the two fields, so this only skips the
                // Behaviour branch.
                yield break;
            }

            if (_b != null)
            {
                _b.enabled = newValue;
            }
        }

        private bool FetchComponent()
        {
            var c = Target as Collider;
            if (c != null)
            {
                _c = c;
                return true;
            }

            var b = Target as Behaviour;
            if (b != null)
            {
                _b = b;
                return true;
            }

            return false;
        }
    }
}
