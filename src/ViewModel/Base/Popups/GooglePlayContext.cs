/*
 * Popup asking the user to log in to Google Play. When enabled, it shows a localized prompt. A
 * click closes the popup first and then starts the login through the popup's own
 * `GooglePlayGamesContext`.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Base.Popups
{
    public class GooglePlayContext : PopupContext
    {
        private readonly GooglePlayGamesContext _googlePlay = new GooglePlayGamesContext();
        public StringProperty Message = new StringProperty();

        public GooglePlayContext()
        {
        }

        protected override void OnEnabled()
        {
            Message.SetLocalizedValue("common-googlePlus-loginToGooglePlus");
        }

        public void OnClickCallback()
        {
            ClosePopup();
            _googlePlay.OnLogin();
        }
    }
}
