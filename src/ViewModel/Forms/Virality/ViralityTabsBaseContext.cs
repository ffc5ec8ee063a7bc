/*
 * Base for the virality tabs. Refresh stores whether Facebook is logged in before calling the
 * subclass's OnRefresh, so subclasses can read FacebookIsAuthenticated. FacebookLogin blocks the
 * UI and runs the Facebook login and connect flow; both of its callbacks unblock the UI before
 * handling their outcome.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Login;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Forms.Virality
{
    public class ViralityTabsBaseContext : RefreshableContext
    {
        public readonly BoolProperty FacebookIsAuthenticated = new BoolProperty();

        protected override void Refresh(UserReadContext user)
        {
            FacebookIsAuthenticated.Set(AppModel.Social.Facebook.IsLoggedIn);
            OnRefresh(user);
        }


        protected virtual void OnRefresh(UserReadContext user)
        {
        }

        public void FacebookLogin()
        {
            AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
            AppModel.Social.Facebook
                .LoginAndConnect(
                    (success, message) =>
                    {
                        AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);

                        // A returned message is shown even on success; an empty one is skipped.
                        if (!String.IsNullOrEmpty(message))
                        {
                            AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok, true);
                        }

                        FacebookIsAuthenticated.Set(success);
                        // After a successful login the account is updated and the context is
                        // marked dirty for another refresh.
                        if (success) {
                            AppModel.Social.Facebook.UpdateAccount();
                            MarkAsDirty();
                        }
                    },
                    message =>
                    {
                        AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                        // Yes forces a fresh login by clearing the stored auth server credentials
                        // and restarting the app; No logs out of Facebook instead.
                        AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Yes | DialogResult.No, false, result =>{
                            if (result == DialogResult.Yes){
                                AuthenticateUtils.Option = AuthenticateUtils.AuthOption.ForceLogin;
                                AppModel.Settings.AuthServer.Credentials = null;
                                AppViewModel.Restart();
                            } else{
                                AppModel.Social.Facebook.Logout();
                            }
                        });
                    });
        }

        public void OnSendInvites()
        {
            AppModel.Social.Facebook.SendInvites();
        }
    }
}
