/*
 * Initialises the loading-state context on Start. When Escape or the Menu key is pressed, asks the
 * alert system to cancel whichever alert popup is open, and does nothing if none is open.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common;
using Assets.Views.Base.Common;
using UnityEngine;
using Assets.Views.Common;
using Assets.ViewModel;

namespace Assets.Views.Base.Controls.LoadingScene
{
	public class LoadingStateView : BaseView<LoadingStateContext>
	{
		protected void Start()
		{
			Context.Init();
		}

		protected void Update()
		{
			if (!Input.GetKeyDown(KeyCode.Escape) &&
				!Input.GetKeyDown(KeyCode.Menu))
				return;

			var openedPopup = AppViewModel.Alerts.OpenedPopupType;
			if(openedPopup != null)
				AppViewModel.Alerts.TryCancel(openedPopup.Value);
		}
	}
}
