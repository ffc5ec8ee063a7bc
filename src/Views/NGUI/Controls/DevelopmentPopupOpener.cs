/*
 * Opens the development popup through the app's popup registry whenever exactly TouchCount touches
 * are on screen (6 unless changed in the inspector); the check runs every frame, so Open is called
 * on each frame the count matches.
 */
namespace Assets.Views.NGUI.Controls
{
	#region Usings

	using Assets.ViewModel.Base;
	using Assets.Views.Base.Common;
	using Assets.Views.Base.Sound;

	using UnityEngine;
	using Assets.ViewModel;

	#endregion

	public class DevelopmentPopupOpener : MonoBehaviour
	{
		#region Constants and Fields

		public int TouchCount;

		#endregion

		#region Constructors and Destructors

		public DevelopmentPopupOpener()
		{
			this.TouchCount = 6;
		}

		#endregion

		#region Methods

		public void Update()
		{
			if (Input.touchCount == this.TouchCount)
			{
				Open();
			}
		}

		private void Open()
		{
			AppViewModel.Popups.Open(PopupType.DevelopmentPopup, null);
		}

		#endregion
	}
}
