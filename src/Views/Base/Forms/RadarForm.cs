/*
 * Radar form that toggles a Background stub around form animation: shown when an animation starts,
 * hidden when it ends. With form animation disabled in settings, the stub is hidden as soon as the
 * form opens.
 */
using Assets.Views.Base.Common;
using UnityEngine;

namespace Assets.Views.Base.Forms
{
	public class RadarForm : Form<Assets.ViewModel.Forms.Radar.RadarContext>
	{
		//Show fade stub only if animation enabled
		public GameObject Background;
		
		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.RadarForm;
			}
		}

		protected override void OnOpened()
		{
			if (!Assets.Views.AppViewBase.Instance.Settings.EnableFormAnimation)
				HideStub();
		}

		protected override void OnAnimationStarted()
		{
			ShowStub();
		}

		protected override void OnAnimationEnded()
		{
			HideStub();
		}

		protected void HideStub()
		{
			// Unity's object bool test also treats a destroyed Background as absent.
			if (Background)
				Background.SetActive(false);
		}

		protected void ShowStub()
		{
			if (Background)
				Background.SetActive(true);
		}
	}
}
