/*
 * Scrolls a virtual layout to the index in each new bound number, then makes an explicit call for
 * the active wizard step one frame later. VirtualLayoutBinding takes priority over
 * VirtualLayoutOnCameraBinding.
 */
using System.Collections;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Extensions.Bindings.UI;
using UnityEngine;
using Assets.Views.Controls.Bindings;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
    public class WizardReportsHelper : NumericBinding
    {
        #region Fields 

        public VirtualLayoutBinding VirtualLayoutBinding;
        public VirtualLayoutOnCameraBinding VirtualLayoutOnCameraBinding;

        #endregion

        #region Methods

        protected override void ApplyNewValue(double val)
        {
            // The cast truncates, so 2.7 selects index 2.
            if (VirtualLayoutBinding != null) VirtualLayoutBinding.UpdatePositionExternaly((int) val);
            else if (VirtualLayoutOnCameraBinding != null) VirtualLayoutOnCameraBinding.SelectedIndex((int) val);

            // Starts even when neither layout binding is set, so the explicit call still happens.
            StartCoroutine(MakeCallWithDelay());
        }

        private IEnumerator MakeCallWithDelay()
        {
            // The explicit call waits one frame after the scroll request.
            yield return null;
            SingletonBehavior<WizardManager>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId);
        }
        #endregion
    }
}
