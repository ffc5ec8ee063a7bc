/*
 * Notification view that registers itself as the scene's action panel notifications and can be
 * switched off and on at runtime without disabling its GameObject. DisableGently detaches from the
 * context, closes and hides the popup and raises OnHideNotifications; EnableGently reattaches,
 * which requests a refresh, and raises OnShowNotifications.
 */
using System;
using Assets.ViewModel.Common.Navigation;
using Assets.Views.Controls.MainScene.Navigation;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Notification
{
	public class ActionPanelNotificationView : NotificationBaseView, IGentlyDisabler
	{
		public event Action OnShowNotifications;
		public event Action OnHideNotifications;

		public Boolean GentlyDisabled { get; private set; }

		protected override void OnAwake()
		{
			MainSceneView.Modules.ActionPanelNotifications = this;
		}

		public void EnableGently()
		{
			// The flag changes even without a context, but then nothing is subscribed and no event
			// is raised.
			GentlyDisabled = false;

			if (Context == null)
			{
				return;
			}

			SubscribeView();

			if (OnShowNotifications != null)
			{
				OnShowNotifications();
			}
		}

		public void DisableGently()
		{
			GentlyDisabled = true;

			if (Context == null)
			{
				return;
			}

			UnSubscribeView();
			Close();
			// The popup is hidden at once, although Close has just started the shrink tween.
			Popup.SetActive(false);

			if (OnHideNotifications != null)
			{
				OnHideNotifications();
			}

		}

		protected override void EnableContext()
		{
			base.EnableContext();

			// Tween stays null until Init, so the reset only happens once the popup has been
			// initialised.
			if (Tween != null)
			{
				Tween.ResetToBeginning();
			}
		}
	}
}
