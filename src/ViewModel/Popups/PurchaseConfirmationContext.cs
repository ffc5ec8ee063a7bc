/*
 * Asks the player to confirm paying a price. State carries the price, texts and an OK callback,
 * with the texts defaulting to localized strings. The interface's SetState also accepts the mini
 * bank confirmation state and turns it into this State. OnClick calls the callback only after
 * MiniBankHelper.CheckAndOpen accepts the price, then closes the popup.
 */
using System;

using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Popups
{
    public class PurchaseConfirmationContext : PopupContext<PurchaseConfirmationContext.State>, IPopupContextWithState
    {
        public class State
        {
            public Resources Resources;

            public string Text;
            public string ButtonText;

            public Action OnOkClick;

            /// <summary>
            /// Object initializers run after this constructor, so callers can override these
            /// defaults and anything they leave out stays localized.
            /// </summary>
            public State()
            {
                ButtonText = Localizer.Instance.Localize("popups-purchaseConformationPopup-button-confirm");
                Text = Localizer.Instance.Localize("popup-purchaseConformation-generalDescription");
            }

            /// <summary>
            /// The general confirmation of paying the price; onOk buys.
            /// </summary>
            public static State MakePurchaseConfirmation(Resources price, Action onOk)
            {
                return new State { Resources = price, OnOkClick = onOk };
            }
        }

        /// <summary>
        /// Despite its name, this shows the full price from State.Resources.
        /// </summary>
        public readonly ResourcesContext MissingResources = new ResourcesContext();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();

        protected override void Set()
        {
            MissingResources.Set(CurrentState.Resources, string.Empty);

            Text.Set(CurrentState.Text);
            ButtonText.Set(CurrentState.ButtonText);
        }

        /// <summary>
        /// The later version's openers (MiniBankHelper and others) open this popup with the mini
        /// bank's state: its price, texts and callbacks are taken over.
        /// </summary>
        void IPopupContextWithState.SetState(object state)
        {
            // Any state that is not a mini bank state goes to the regular SetState unchanged.
            var miniBank = state as MiniBankPurchaseConfirmationContext.State;
            if (miniBank == null)
            {
                SetState(state);
                return;
            }
            var converted = new State { Resources = miniBank.Price };
            // A null mini bank text keeps the localized default from the State constructor.
            converted.Text = miniBank.DescriptionText ?? converted.Text;
            converted.ButtonText = miniBank.ButtonText ?? converted.ButtonText;
            // The merged OK action calls OnOkCallback first and then Callback(true); either may be
            // missing.
            converted.OnOkClick = () =>
            {
                if (miniBank.OnOkCallback != null)
                    miniBank.OnOkCallback();
                if (miniBank.Callback != null)
                    miniBank.Callback(true);
            };
            SetState(converted);
        }

        public void ClosePopup()
        {
            Close();
        }

        public void OnClick()
        {
            if (CurrentState.OnOkClick != null)
            {
                // Without an OK callback the price is not checked at all, and the popup closes in
                // every case.
                if (MiniBankHelper.CheckAndOpen(CurrentState.Resources))
                    CurrentState.OnOkClick();
            }

            ClosePopup();
        }
    }
}
