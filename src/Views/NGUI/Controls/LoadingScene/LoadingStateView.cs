/*
 * Drives the loading screen: Start initializes the context once, and each frame the Escape or Menu
 * key cancels whichever alert popup is open.
 */
namespace Assets.Views.NGUI.Controls.LoadingScene
{
	#region Usings


	using Assets.ViewModel.Base;
	using Assets.ViewModel.Base.Common;
	using Assets.ViewModel.Common;
	using Assets.Views.Base.Common;
    using Assets.Views.Base.Sound;

    using UnityEngine;
    using Assets.Views.Common;
    using Assets.ViewModel;

	#endregion

	public class LoadingStateView : BaseView<LoadingStateContext>
	{
        #region Public Methods

        protected void Start()
		{
			this.Context.Init();
		}

		protected void Update()
		{
			if (!Input.GetKeyDown(KeyCode.Escape) && !Input.GetKeyDown(KeyCode.Menu))
			{
				return;
			}

			// A null type means no alert is showing, so nothing is cancelled.
			var openedPopupType = AppViewModel.Alerts.OpenedPopupType;
			if (openedPopupType != null)
			{
				AppViewModel.Alerts.TryCancel(openedPopupType.Value);
			}
		}
		#endregion
	}
}
