/*
 * Declares the authorization popup view over AuthorizationContext; it only overrides Type to
 * return PopupType.AuthorizationPopup.
 */
using Assets.Model;
using Assets.ViewModel;
using Assets.ViewModel.Popups;
using Assets.Views.Common;
using Assets.Views.Base.Common;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Popups
{
    public class AuthorizationPopup : Popup<AuthorizationContext>
    {
        public override PopupType Type { get { return PopupType.AuthorizationPopup; } }
    }
}
