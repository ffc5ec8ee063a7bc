/*
 * Gently hides or shows the required UIPanel by setting its alpha to 0 or 1, leaving the
 * GameObject active. The panel is fetched on first use and cached.
 */
using Assets.Views.Base.Controls.MainScene.Navigation;
using UnityEngine;
using Assets.ViewModel.Common.Navigation;

namespace Assets.Views.Base.Common.Misc.Managing
{
	[RequireComponent(typeof (UIPanel))]
	public class UIPanelGentlyDisabler : MonoBehaviour, IGentlyDisabler
	{
		private UIPanel _panel;
		
		public bool GentlyDisabled { get; private set; }

		private UIPanel Panel
		{
			get { return _panel ?? (_panel = GetComponent<UIPanel>()); }
		}
		
		public void EnableGently()
		{
			// сбрасываем, даже если он уже активен
			GentlyDisabled = false;
			Panel.alpha = 1;
		}
	
		public void DisableGently()
		{
			// сбрасываем, даже если он уже неактивен
			GentlyDisabled = true;
			Panel.alpha = 0;
		}
	}
}
