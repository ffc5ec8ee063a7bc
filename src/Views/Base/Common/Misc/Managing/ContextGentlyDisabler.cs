/*
 * Gently disables by turning TargetView's context off and on instead of the GameObject.
 * GentlyDisabled guards both calls, so repeated calls in the same direction do nothing. Without a
 * TargetView only the flag changes.
 */
using Assets.Views.Base.Controls.MainScene.Navigation;
using UnityEngine;
using Assets.Views.Common;
using Assets.ViewModel.Common.Navigation;

namespace Assets.Views.Base.Common.Misc.Managing
{
	public class ContextGentlyDisabler : MonoBehaviour, IGentlyDisabler
	{
		public BaseView TargetView;

		public bool GentlyDisabled { get; private set; }

		public void EnableGently()
		{
			if (!GentlyDisabled) return;
			GentlyDisabled = false;

			if (TargetView)
			{
				TargetView.Context.Enable();
			}
		}

		public void DisableGently()
		{
			if (GentlyDisabled) return;
			GentlyDisabled = true;

			if (TargetView)
			{
				TargetView.Context.Disable();
			}
		}
	}
}
