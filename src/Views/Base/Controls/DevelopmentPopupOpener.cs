/*
 * Opens the development popup on every frame in which exactly TouchCount touches (six by default)
 * are on screen, so holding the gesture repeats the call.
 */
using Assets.ViewModel.Base;
using UnityEngine;
using Assets.ViewModel;

namespace Assets.Views.Base.Controls
{
	public class DevelopmentPopupOpener : MonoBehaviour
	{
		public int TouchCount = 6;

		public void Update()
		{
			if (Input.touchCount == TouchCount)
			{
				Open();
			}
		}

		private void Open()
		{
			AppViewModel.Popups.Open(PopupType.DevelopmentPopup, null);
		}
	}
}
