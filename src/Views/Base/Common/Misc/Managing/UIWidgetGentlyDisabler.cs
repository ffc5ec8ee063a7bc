/*
 * Gently hides or shows the required UIWidget through its alpha, leaving the GameObject active.
 * The widget is fetched on first use and cached. Enabling also refreshes the UIPanels under this
 * object.
 */
using Assets.Views.Base.Controls.MainScene.Navigation;
using UnityEngine;
using Assets.ViewModel.Common.Navigation;

namespace Assets.Views.Base.Common.Misc.Managing
{
	[RequireComponent(typeof (UIWidget))]
	public class UIWidgetGentlyDisabler : MonoBehaviour, IGentlyDisabler
	{
		private UIWidget _rect;
		
		public bool GentlyDisabled { get; private set; }

		private UIWidget Rect
		{
			get { return _rect ?? (_rect = GetComponent<UIWidget>()); }
		}
		
		public void EnableGently()
		{
			// сбрасываем, даже если он уже активен
			GentlyDisabled = false;
			Rect.alpha = 1;
			// Only active child panels are returned, because inactive ones are excluded by
			// default.
			var panels = GetComponentsInChildren<UIPanel>();
			foreach (var panel in panels)
			{
				panel.Refresh();
			}
		}
	
		public void DisableGently()
		{
			// сбрасываем, даже если он уже неактивен
			GentlyDisabled = true;
			Rect.alpha = 0;
		}
	}
}
