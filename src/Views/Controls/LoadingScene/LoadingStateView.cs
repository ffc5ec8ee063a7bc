/*
 * While loading, pressing Escape or Menu this frame cancels the currently open popup, if there is
 * one.
 */
using Assets.ViewModel;
using Assets.ViewModel.Common;
using Assets.Views.Common;
using UnityEngine;

namespace Assets.Views.Controls.LoadingScene
{
	public class LoadingStateView : BaseView<LoadingStateContext>
	{
		protected void Update()
		{
			if (!Input.GetKeyDown(KeyCode.Escape) && !Input.GetKeyDown(KeyCode.Menu))
			{
				return;
			}

			var openedPopupType = AppViewModel.Alerts.OpenedPopupType;
			if (openedPopupType != null)
			{
				AppViewModel.Alerts.TryCancel(openedPopupType.Value);
			}
		}
	}
}
