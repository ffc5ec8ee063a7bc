/*
 * Drives the rename form for the player's sector. A refresh reads the rename item from black
 * market static data and shows its price, its name and how many copies the user holds. Using the
 * item checks the new name against the current one and the profanity filter before sending the
 * rename command. The command's callbacks toggle the overlay, flag a name that is already taken
 * and return to the previous form on success.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Common.ProfanityFilter;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.Wizard;
using Assets.ViewModel.Popups;
using UnityEngine;

namespace Assets.ViewModel.Forms.UserInfo
{
    public class ChangeNameContext : FormContext
    {
        private BlackMarketItem _item;
        public readonly StringProperty NewName = new StringProperty();
        public readonly BoolProperty IsAlreadyUsed = new BoolProperty();
        public readonly BoolProperty ShowOverlay = new BoolProperty();
        public readonly StringProperty AvailableVariants = new StringProperty();
        public readonly BoolProperty IsBought = new BoolProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty AmountInStock = new StringProperty();
        public readonly LongProperty Price = new LongProperty();

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-changeName-title");
        }

        /// <summary>
        /// Clears the typed name and the already-used warning each time the form is enabled, so a
        /// previous attempt does not carry over.
        /// </summary>
        protected override void OnEnabled()
        {
            IsAlreadyUsed.Set(false);
            NewName.Set(string.Empty);
        }

        protected override void Refresh(UserReadContext user)
        {
            SetRenameItemData(user);
        }

        /// <summary>
        /// Leaves every displayed property unchanged when the item type is absent from static data.
        /// </summary>
        private void SetRenameItemData(UserReadContext user)
        {
            _item = StaticData.Current.BlackMarketData.GetType(900);
            if (_item == null)
                return;
            Price.Set(_item.Price.GoldMoney);
            Name.Set(_item.Name);
            int countInBlackMarket = user.BlackMarket.GetItemsCount(_item.Id);
            AmountInStock.Set(Localizer.Instance.Localize("forms-blackMarket-items-inStock", countInBlackMarket));
            // Holding at least one copy lets the rename be used without paying; this flag later
            // decides whether the bank check runs and whether the command pays.
            IsBought.Set(countInBlackMarket > 0);
        }

        public void OnUseItem()
        {
            // Captured up front so that every branch below closes the wizard popup under the same
            // condition.
            bool hasActiveWizard = AppViewModel.MainScene.Context.Wizard.HasAnActiveWizard;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Renaming to the current name is rejected locally with a message, and no command
                // is sent.
                if (user.Sector.Name == NewName)
                {
                    if (hasActiveWizard)
                        AppViewModel.Popups.CloseSync(PopupType.WizardPopup);

                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-changeName-sameName"), DialogResult.Ok);
                    return;
                }
            }

            if (ProfanityManager.CheckUserName(NewName))
            {
                // An owned item short-circuits past MiniBankHelper; otherwise its result for the
                // item price decides whether the command is sent, and nothing happens when it
                // returns false.
                bool isOpen = IsBought || MiniBankHelper.CheckAndOpen(_item.Price);
                if (isOpen)
                {
                    // The second argument is true only when the item is not owned; for example, a
                    // stock of 0 gives IsBought false and passes true.
                    new SetSectorNameCmd(NewName, !IsBought)
                        .IfStarting(cmd =>
                        {
                            if (hasActiveWizard)
                                AppViewModel.Popups.CloseSync(PopupType.WizardPopup);

                            ShowOverlay.Set(true);
                            MarkAsDirty();
                        })
                        .IfOk(cmd =>
                        {
                            IsAlreadyUsed.Set(false);
                            // While any wizard is active, the form stays open instead of returning
                            // to the previous one.
                            if (AppViewModel.MainScene.Context.Wizard.ActiveWizardType == WizardType.None)
                                AppViewModel.Forms.OpenPrevious();
                            ShowOverlay.Set(false);
                        })
                        .IfError(cmd =>
                        {
                            ShowOverlay.Set(false);
                            // Only fault code 404 raises the already-used flag; any other error
                            // just hides the overlay.
                            if (cmd.Response.FaultDto.Code != 404)
                                return;

                            IsAlreadyUsed.Set(true);
                        })
                        .IfFinished(cmd =>
                        {
                            MarkAsDirty();
                            ShowOverlay.Set(false);
                        })
                        .Execute();
                }
            }
            else
            {
                if (hasActiveWizard)
                    AppViewModel.Popups.CloseSync(PopupType.WizardPopup);

                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-changeName-wrongWords"), DialogResult.Ok);
            }
        }

        public void OnBuyButtonClick()
        {
            // Does nothing until a refresh has found the item.
            if (_item == null)
                return;
            OnUseItem();
        }
    }
}
