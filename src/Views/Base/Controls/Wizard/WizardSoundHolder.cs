/*
 * Serialized list pairing wizard steps with audio clips, which WizardSoundLoader reads from bundle
 * objects or Resources prefabs.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Controls.Wizard;
using UnityEngine;
using Assets.ViewModel.Controls.Wizard;

namespace Assets.Views.Base.Controls.Wizard
{
	public class WizardSoundHolder : MonoBehaviour
	{
		public List<WizardSoundItem> Clips;
	}
	
	[System.Serializable]
	public class WizardSoundItem
	{
		public WizardStep Step;
		public AudioClip Clip;
	}
}
