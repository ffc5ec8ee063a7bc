/*
 * Asks whether to go ahead although hourly consumption would be exceeded. The message comes from a
 * fixed localization key, and the answer is passed to SetChoice before closing.
 */
using System;

using Assets.Model.Common.Localization;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Popups
{
    public class ConsumptionPerHourExceedPopupContext : PopupContext<ConsumptionPerHourExceedPopupContext.State>
    {
        public class State
        {
            public Action<bool> SetChoice;
        }

        public readonly StringProperty ConsuptionExceeded = new StringProperty();

        protected override void Set()
        {
            ConsuptionExceeded.Set(Localizer.Instance.Localize("popups-ConsumptionPerHourExceedPopup-message"));
        }

        public void OnOkClick()
        {
            // If no callback was given, the buttons only close the popup. Cancel reports false in
            // the same order.
            if (CurrentState.SetChoice != null)
                CurrentState.SetChoice(true);

            ClosePopup();
        }

        public void OnCancelClick()
        {
            if (CurrentState.SetChoice != null)
                CurrentState.SetChoice(false);

            ClosePopup();
        }

        public void ClosePopup()
        {
            Close();
        }
    }
}
