/*
 * Backs the popup for renaming the alliance city. Each refresh clears the typed name and the
 * alert, then shows the gold rename price and whether the user can afford it. OnRename builds a
 * RenameCityCmd that blocks the waiting view while it runs and closes the popup on success. It
 * runs that command only after CheckIfCanRename passes. When gold is short, the missing-resources
 * popup gets the command's Execute as its OK callback.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Cities.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.Model.Common.Localization;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.ProfanityFilter;

namespace Assets.ViewModel.Base.Popups
{
    public class ChangeAllianceCityNamePopupContext : PopupContextRefreshable
    {
        public readonly StringProperty NewName = new StringProperty();
        public readonly StringProperty AlertText = new StringProperty();
        public readonly ResourceContext Price = new ResourceContext(true);

        public ChangeAllianceCityNamePopupContext()
        {
        }
        
        protected override void Refresh(UserReadContext user)
        {
            NewName.Set(string.Empty);
            AlertText.Set(string.Empty);

            // Only the GoldMoney part of RenamePrice is compared; for example, 80 gold against a
            // price of 100 gives false, which Price uses to mark the cost as unaffordable.
            var hasEnoughMoney = user.Resources.Raw.GoldMoney >= StaticData.Current.AllianceCityData.RenamePrice.GoldMoney;
            Price.SetValue(StaticData.Current.AllianceCityData.RenamePrice.GoldMoney, string.Empty, hasEnoughMoney);
        }

        public void OnRename()
        {
            var cmd = new RenameCityCmd(NewName.Value)
        		.IfStarting(()=>AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
        		.IfFinished(()=>AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
        		.IfOk(ClosePopup);

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // A failed check returns before Execute, so the command never runs directly when
                // the name or money is rejected.
                if (!CheckIfCanRename(user, cmd.Execute))
                    return;
            }

            cmd.Execute();
        }

        private bool CheckIfCanRename(UserReadContext user, Action action)
        {
            // A name equal to the current city name is rejected before the profanity and price
            // checks.
            if (NewName.Value == user.Alliance.City.Name)
            {
                AlertText.Set(Localizer.Instance.Localize("popup-changeAllianceCityName-sameName"));
                return false;
            }

            if (!ProfanityManager.CheckAllianceCityName(NewName))
            {
                AlertText.Set(Localizer.Instance.Localize("popups-changeAllianceCityName-wrongWords"));
                return false;
            }

            var onCloseAction = action;
            var isMissingMoney = MiniBankHelper.TryOpenMissingResourcesPopup(user, price: StaticData.Current.AllianceCityData.RenamePrice,
                mode: MissingResourcesMode.VariaResourcesInfo, 
                onOkCallback: onCloseAction);

            // A true result means the missing-resources popup is already open, so this one closes
            // and the false return stops OnRename.
            if (isMissingMoney)
                ClosePopup();

            return !isMissingMoney;
        }
    }
}
