/*
 * Handles clicks on wizard popup buttons, sending one of four commands to the wizard manager. A
 * disabled handler, or one with no manager, does nothing.
 */
using Assets.Views.Base.Common.Misc;
using Assets.Views.Common.Utils;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
	public class WizardPopupClickHandler : MonoBehaviour
	{
		[EnumForInteger(@"WizardPopupActionTypes")]
		public int Action;

		protected void OnEnable()
		{
		}

		protected void OnClick()
		{
			if( !enabled )
				return;

			if( SingletonBehavior< WizardManager >.Instance == null )
				return;

			// 0 stops the voice, closes the popup synchronously and advances. 1 only advances. 2
			// stops the voice and cancels the wizard. 3 stops the voice and closes the popup
			// without advancing. Any other value is ignored.
			switch( Action )
			{
				case 0:
				{
					StopPlaySound();
					SingletonBehavior< WizardManager >.Instance.Popup.CloseSync();
					SingletonBehavior< WizardManager >.Instance.MakeExplicitCall( SingletonBehavior< WizardManager >.Instance.ActiveWizardStepId );
				} break;

				case 1:
				{
					SingletonBehavior< WizardManager >.Instance.MakeExplicitCall( SingletonBehavior< WizardManager >.Instance.ActiveWizardStepId );
				} break;

				case 2:
				{
					StopPlaySound();
					SingletonBehavior< WizardManager >.Instance.CancelWizard();
				}break;

				case 3:
				{
					StopPlaySound();
					SingletonBehavior< WizardManager >.Instance.Popup.Close();
				}break;
			}
		}

		private void StopPlaySound()
		{
			if( SingletonBehavior< WizardSoundClient >.Instance != null )
				SingletonBehavior< WizardSoundClient >.Instance.Stop();
		}
	}
}
