/*
 * Enables or disables an Animator from the bound boolean value. If none is assigned, it uses the
 * Animator on the same GameObject; without one, value changes are ignored.
 */
using Assets.Views.Common.Binding.UI;

using UnityEngine;

namespace Assets.Views.Controls.Bindings
{
    public class AnimatorActivityBinding: NguiBooleanBinding
    {
        public Animator Animator;

        protected override void OnAwake()
        {
            if (Animator == null)
            {
                Animator = gameObject.GetComponent<Animator>(); 
            }
        }

        
        protected override void ApplyNewValue(bool newValue)
        {
            if (Animator != null)
            {
                Animator.enabled = newValue;
            }
        }
    }
}
