/*
 * Takes turns with the action panel notifications: while the panel shows notifications this view
 * detaches and closes its popup, and when the panel hides them it reattaches. The link is made in
 * Bind through MainSceneView.Modules.
 */
using Assets.Views.Controls.MainScene.Navigation;

namespace Assets.Views.Controls.MainScene.Notification
{
	public class FormsNotificationView : NotificationBaseView
	{
		protected override void Bind()
		{
			base.Bind();

			// If the panel is not registered yet when this view is enabled, no link is made for
			// this enable.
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

			if (MainSceneView.Modules.ActionPanelNotifications == null)
			{
				return;
			}

			MainSceneView.Modules.ActionPanelNotifications.OnShowNotifications -= UnSubscribeNotifications;
			MainSceneView.Modules.ActionPanelNotifications.OnHideNotifications -= SubscribeNotifications;
		}

		private void SubscribeNotifications()
		{
			if(Context == null)
			{
				return;
			}

			SubscribeView();
		}

		private void UnSubscribeNotifications()
		{
			if (Context == null)
			{
				return;
			}

			UnSubscribeView();
			Close();
		}
	}
}
