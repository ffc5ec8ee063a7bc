/*
 * Explains which resources are missing and sends the player where to get them. Set shows the
 * missing amounts, computes three "enough" flags, and picks the text and button label:
 * caller-supplied strings win, otherwise the keys depend on whether ordinary resources or
 * construction blocks are short. OnClick and OnClick2 act on those flags and the optional
 * callbacks, and both always close the popup.
 */
using System;

using Assets.Model;
using Assets.Model.Gameplay.Common;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Popups
{
    public class MissingGoldMoneyContext : PopupContext<MissingGoldMoneyContext.State>
    {
        public class State
        {
            public Resources MissingResources;

            public int ConstructionBlocks;
            public string Text;
            public string ButtonText;
            public string ButtonText2;

            public Action OnClick;
            public Action OnClick2;
        }

        /// <summary>
        /// Kept from Set so that OnClick can pass the same amounts to the black market.
        /// </summary>
        private Resources _missingResources;

        /// <summary>
        /// Each flag is true when the matching missing amount is zero or less.
        /// </summary>
        private bool _isEnoughtResources;
        private bool _isEnoughtConstructionBlocks;
        private bool _isEnoughtGoldMoney;

        public readonly ResourcesContext MissingResources = new ResourcesContext();

        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly StringProperty ButtonText2 = new StringProperty();

        public readonly BoolProperty ShowSecondButton = new BoolProperty();

        protected override void Set()
        {
            MissingResources.Set(CurrentState.MissingResources, string.Empty);

            if (CurrentState.ConstructionBlocks != 0)
            {
                // Construction blocks are added to the display only when the count is non-zero.
                MissingResources.SetConstructionBlocks(CurrentState.ConstructionBlocks, true, string.Empty);
            }

            _missingResources = CurrentState.MissingResources;

            _isEnoughtConstructionBlocks = CurrentState.ConstructionBlocks <= 0;

            // Only Money, Uranium and Titanite count here; gold is tracked separately in
            // _isEnoughtGoldMoney.
            _isEnoughtResources = _missingResources.Money <= 0 && _missingResources.Uranium <= 0 &&
                                  _missingResources.Titanite <= 0;

            _isEnoughtGoldMoney = _missingResources.GoldMoney <= 0;

            if (!string.IsNullOrEmpty(CurrentState.Text))
            {
                Text.Set(CurrentState.Text);
            }
            else
            {
                // Without a caller text, a shortage of resources or blocks selects the resources
                // message; only a gold-only shortage selects the gold message.
                Text.SetLocalizedValue(
                    !_isEnoughtResources || !_isEnoughtConstructionBlocks
                        ? "popups-MissingGoldMoneyPopup-notEnoughResources"
                        : "popups-MissingGoldMoneyPopup-notEnoughGoldMoney");
            }

            if (!string.IsNullOrEmpty(CurrentState.ButtonText))
            {
                ButtonText.Set(CurrentState.ButtonText);
            }
            else
            {
                ButtonText.SetLocalizedValue(!_isEnoughtResources || !_isEnoughtConstructionBlocks
                    ? "popups-MissingGoldMoneyPopup-buttonToBlackMarket"
                    : "forms-common-buttonToBank");
            }

            // The second button is shown only when the caller gives a non-empty label for it.
            ShowSecondButton.Set(!string.IsNullOrEmpty(CurrentState.ButtonText2));
            ButtonText2.Set(CurrentState.ButtonText2);
        }

        public void ClosePopup()
        {
            Close();
        }

        /// <summary>
        /// The order of checks decides where the player goes: a caller callback first, then missing
        /// resources, then missing construction blocks, then missing gold. With 100 Money and 50
        /// gold missing, the black market opens, not the bank. With nothing missing, the popup just
        /// closes.
        /// </summary>
        public void OnClick()
        {
            if (CurrentState.OnClick != null)
            {
                CurrentState.OnClick();
                ClosePopup();
                return;
            }

            if (!_isEnoughtResources)
            {
                AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketContext.State
                    {
                        MissingResources = _missingResources
                    });

                ClosePopup();
                return;
            }

            if (!_isEnoughtConstructionBlocks)
            {
                AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketContext.State
                    {
                        MissingConstructionBlocks = CurrentState.ConstructionBlocks
                    });

                ClosePopup();
                return;
            }

            if (!_isEnoughtGoldMoney)
            {
                AppViewModel.Forms.Open(FormType.BankForm);
            }

            ClosePopup();
        }

        /// <summary>
        /// Runs the optional second callback and then always closes the popup.
        /// </summary>
        public void OnClick2()
        {
            if (CurrentState.OnClick2 != null)
            {
                CurrentState.OnClick2();
            }

            ClosePopup();
        }
    }
}
