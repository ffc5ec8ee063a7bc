/*
 * Notification view that gives way to the action panel's notifications. When the panel shows its
 * notifications, this view drops its subscription and closes. When the panel hides them, the view
 * subscribes again and starts a delayed attempt to dequeue a notification. The link to the panel
 * is made in Bind and removed in Unbind, each only if the panel module is registered at that
 * moment.
 */
using Assets.Model.Serialized.Gameplay.TimedObjects;
using Assets.Scripts.Helpers.Utils;
using Assets.ViewModel.Base.Common.Constants;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.CompositionCollections;
using UnityEngine;
using Assets.Views.Controls.MainScene.Notification;
using Assets.Views.Controls.MainScene.Navigation;

namespace Assets.Views.Base.Controls.MainScene.Notification
{
    public class FormsNotificationView : NotificationBaseView
    {
        #region BaseView

        protected override void Bind()
        {
            base.Bind();
            // If the action panel registers only after this Bind, no link is made.
            if (MainSceneView.Modules.ActionPanelNotifications == null)
            {
                return;
            }
            MainSceneView.Modules.ActionPanelNotifications.OnShowNotifications += UnSubscribeNotifications;
            MainSceneView.Modules.ActionPanelNotifications.OnHideNotifications += SubscribeNotifications;
        }

        protected override void Unbind()
        {
            base.Unbind();
            // Unbind drops the view's own subscription as well as the panel events.
            UnSubscribeView();
            if (MainSceneView.Modules.ActionPanelNotifications == null)
            {
                return;
            }
            MainSceneView.Modules.ActionPanelNotifications.OnShowNotifications -= UnSubscribeNotifications;
            MainSceneView.Modules.ActionPanelNotifications.OnHideNotifications -= SubscribeNotifications;
        }

        #endregion
        #region GentlyDisable

        private void SubscribeNotifications()
        {
            // Without a context there is nothing to subscribe to, so the panel's hide event is
            // ignored.
            if (Context == null)
            {
                return;
            }
            SubscribeView();

            StartCoroutine(DelayTryDequeueNotification());
        }

        private void UnSubscribeNotifications()
        {
            if (Context == null)
            {
                return;
            }
            UnSubscribeView();
            Close(false);
        }

        #endregion
    }
}
