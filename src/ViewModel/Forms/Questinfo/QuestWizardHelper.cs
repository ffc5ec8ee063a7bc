/*
 * Unity component exposing the start and get-reward button widgets, which are assigned in the
 * inspector.
 */
using UnityEngine;


namespace Assets.ViewModel.Forms.Questinfo
{
	public class QuestWizardHelper : MonoBehaviour {
		public UIWidget		StartButton;
		public UIWidget		GetRewardButton;
	}
}
