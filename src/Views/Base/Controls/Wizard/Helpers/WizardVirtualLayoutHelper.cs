/*
 * When run, takes the Offsets entry at the active step index and applies it to the virtual layout
 * one frame later. It then makes an explicit call for the active wizard step.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Views.Base.Controls.Wizard.Clients;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Extensions.Bindings.UI;
using UnityEngine;
using Assets.Views.Controls.Bindings;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
    public class WizardVirtualLayoutHelper : WizardStepClient
    {
        #region Fields

        public VirtualLayoutBinding VirtualLayoutBinding;
        /// <summary>
        /// Indexed by ActiveStepIndex; for [0, 5] and index 1 the layout moves to 5.
        /// </summary>
        public List<int> Offsets; 

        #endregion

        #region Methods        

        protected override void RunImplementation(System.Action callback)
        {
            // Steps beyond the list do nothing and make no explicit call.
            if (ActiveStepIndex >= Offsets.Count) return;
            StartCoroutine(MakeCallWithDelay());
        }

        private IEnumerator MakeCallWithDelay()
        {
            yield return null;
            VirtualLayoutBinding.UpdatePositionExternaly(Offsets[ActiveStepIndex]);
            SingletonBehavior<WizardManager>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId);
        }
        #endregion
    }
}
