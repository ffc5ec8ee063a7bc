using Assets.Model;
using Assets.Model.Base.Gameplay.Dragon.Commands;
using Assets.Model.Gameplay;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Stormfall.Popups
{
    /// <summary>
    /// Popup that renames the dragon, opened from the dragon info tab. The first rename is free,
    /// later ones cost the gold price of the dragon settings.
    /// </summary>
    public class ChangeDragonNamePopupContext : PopupContextRefreshable
    {
        public readonly StringProperty NewName = new StringProperty();
        public readonly ResourceContext Price = new ResourceContext(true);

        protected override void Refresh(UserReadContext user)
        {
            NewName.Set(string.Empty);

            long price = user.Dragon.RenameCount > 0 ? (long) AppModel.Settings.Features.Dragon.RenamePrice : 0;
            Price.SetValue(price, string.Empty, user.Resources.Raw.GoldMoney >= price);
        }

        public void OnRename()
        {
            // The command checks the name and the money; the popup closes only on success.
            new DragonRenameCmd(NewName.Value)
                .IfStarting(_ => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfFinished(_ => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                .IfOk(_ => ClosePopup())
                .Execute();
        }
    }
}
