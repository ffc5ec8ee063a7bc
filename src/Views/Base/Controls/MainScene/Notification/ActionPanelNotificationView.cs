using System;
using Assets.ViewModel.Base.Common.Constants;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.CompositionCollections;
using Assets.Views.Base.Controls.MainScene.Navigation;
using UnityEngine;
using Assets.Views.Controls.MainScene.Notification;
using Assets.ViewModel.Common.Navigation;
using Assets.Views.Controls.MainScene.Navigation;

namespace Assets.Views.Base.Controls.MainScene.Notification
{
    public class ActionPanelNotificationView : NotificationBaseView, IGentlyDisabler
    {
        #region Events

        public event Action OnShowNotifications;
        public event Action OnHideNotifications;

        #endregion
        #region Properties

        public bool GentlyDisabled { get; private set; }
        
        #endregion
        #region Private Methods

        protected override void OnAwake()
        {
            // Registers itself before subscribing, so form views binding later can find it.
            MainSceneView.Modules.ActionPanelNotifications = this;
            SubscribeView();
        }

        #endregion
        #region Dirty Hack

        /// <summary>
        /// переход в другие сцены не расчитан на пробегание этих методов, в следствии чего они вызываются в случаи перехода в SettingsView
        /// а когда переход в SettingsView еще есть шанс на то, что игрок вернется в MainScene. Эти методы не расчитаны на переход в MainScene из SettingsView
        /// </summary>
        public void EnableGently()
        {
            // The flag is updated before the context check, so it holds even while unbound.
            GentlyDisabled = false;
            if (Context == null)
            {
                return;
            }
            SubscribeView();

            if (OnShowNotifications != null)
            {
                // Listening form views unsubscribe here, so this panel alone shows notifications.
                OnShowNotifications();
            }

            StartCoroutine(DelayTryDequeueNotification());
        }

        public void DisableGently()
        {
            // The flag is updated before the context check, so it holds even while unbound.
            GentlyDisabled = true;
            if (Context == null)
            {
                return;
            }
            UnSubscribeView();
            Close(false);

            if (OnHideNotifications != null)
            {
                // Hands notification display back to the form views.
                OnHideNotifications();
            }
        }
        #endregion
    }
}
