/*
 * Shows an alert that some resources will be lost, fills its bindable properties from the caller's
 * State, and reports the user's answer through SetChoice before closing. Set copies the button
 * flags and the resource amounts, while the message always comes from one fixed localization key.
 */
using System;

using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Popups
{
    public class CapacityAlertPopupContext : PopupContext<CapacityAlertPopupContext.State>
    {
        /// <summary>
        /// Filled by whoever opens the popup. If SetChoice is null, both buttons only close the
        /// popup.
        /// </summary>
        public class State
        {
            public Action<bool> SetChoice;
            public bool ShowCancel;
            public bool ShowOk;
            public Resources ResourcesWillLost;
        }

        public readonly ResourcesContext RequiredResources = new ResourcesContext();

        public readonly BoolProperty ShowCancel = new BoolProperty();
        public readonly BoolProperty ShowOk = new BoolProperty();

        public readonly StringProperty Text = new StringProperty();

        protected override void Set()
        {
            Text.Set(Localizer.Instance.Localize("forms-buildingInfo-ResourceStorageIfFull"));
            ShowCancel.Set(CurrentState.ShowCancel);
            ShowOk.Set(CurrentState.ShowOk);
            // The resources shown are the ones that would be lost, even though the property is
            // named RequiredResources.
            RequiredResources.Set(CurrentState.ResourcesWillLost);
        }

        public void OnOkClick()
        {
            // The choice is reported before Close, so the callback runs while the popup is still
            // open. Cancel does the same with false.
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
