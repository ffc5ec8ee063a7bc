/*
 * Static lazy cache of wizard voice clips drawn from two sources. FirstIntro, SecondIntro,
 * BuildingInfoBoost and SectorBuilding come from a language-specific Resources prefab. All other
 * steps come from numbered bundle objects. On a cache miss GetAudioClip loads the source and looks
 * up again, returning null if the step is still absent. Init empties both caches.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.App;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.Views.Base.Controls.Wizard;
using Assets.Views.Base.Sound;
using UnityEngine;
using Assets.ViewModel;

namespace Assets.Views.Base.Controls.Wizard
{
	public static class WizardSoundLoader
	{
		/// <summary>
		/// With language "en" the prefab path becomes
		/// "Prefabs/Controls/Wizard/WizardSoundHolder_en".
		/// </summary>
		private const string ResourceSoundsPath = "Prefabs/Controls/Wizard/";
		private const string DefaultSoundHolder = "WizardSoundHolder";
		
		/// <summary>
		/// Bundle index 2 gives the object name "wizard_sound_part_2".
		/// </summary>
		private const string BundleObjectName = "wizard_sound_part_";

		/// <summary>
		/// Keyed by the int value of WizardStep; a later clip for the same step overwrites the
		/// earlier one.
		/// </summary>
		private static readonly Dictionary<int, AudioClip> Sounds = new Dictionary<int, AudioClip>(); 
		private static readonly Dictionary<int, AudioClip> EmbeddedSounds = new Dictionary<int, AudioClip>();
		
		public static void Init()
		{
			Sounds.Clear();
			EmbeddedSounds.Clear();
		}

		public static AudioClip GetAudioClip(WizardStep step)
		{
			AudioClip result;
			
			var isEmbeddedStep = step == WizardStep.FirstIntro || step == WizardStep.SecondIntro || step == WizardStep.BuildingInfoBoost || step == WizardStep.SectorBuilding;
			
			if (isEmbeddedStep)
			{
				// A step missing from the prefab reloads the whole embedded set on every call.
				if (EmbeddedSounds.TryGetValue((int) step, out result) == false)
				{
					LoadEmbeddedResources();
					EmbeddedSounds.TryGetValue((int) step, out result);
				}
			}
			else if (Sounds.TryGetValue((int) step, out result) == false)
			{
				// Bundle loads never clear Sounds, so clips from several bundle parts accumulate
				// in one cache.
				LoadBundledSound(GetBundleIndexByStep(step));
				Sounds.TryGetValue((int) step, out result);
			}

			return result;
		}

		private static void LoadBundledSound(int bundleIndex)
		{
			var bundleGameObjectName = $"{BundleObjectName}{bundleIndex}";
			var bundle = AppView.Bundles.GetGameObject(bundleGameObjectName);
			
			if (bundle == null) return;
			
			var holder = bundle.GetComponent<WizardSoundHolder>();
			
			if (holder == null || holder.Clips == null) return;
			
			foreach (var item in holder.Clips) Sounds[(int)item.Step] = item.Clip;
		}

		public static void LoadEmbeddedResources()
		{
			// Cleared first, so clips from a previous culture do not remain after a reload.
			EmbeddedSounds.Clear();
			
			var culture = AppViewModel.GetCurrentCulture();
			var lang = culture.TwoLetterISOLanguageName;
			
			var soundHolderGameObjectName = $"{ResourceSoundsPath}{DefaultSoundHolder}_{lang}";
			
			var go = Resources.Load(soundHolderGameObjectName) as GameObject;
			WizardSoundHolder holder = null;

			if (go != null)
			{
				holder = go.GetComponent<WizardSoundHolder>();
			}
				
			// With no prefab for the language, the cache stays empty and embedded steps return
			// null.
			if (holder == null) return;
			
			foreach (var item in holder.Clips) EmbeddedSounds[(int)item.Step] = item.Clip;
		}

		/// <summary>
		/// Maps steps to bundle parts; for example Outro gives 1, Hospital gives 2, UserInfo gives
		/// 3, and any unlisted step also gives 3.
		/// </summary>
		private static int GetBundleIndexByStep(WizardStep step)
		{
			switch (step)
			{
				case WizardStep.UnitShopAssistantOnly:
				case WizardStep.BlackMarketForm:
				case WizardStep.JoinAllianceAssistantOnly:
				case WizardStep.TechTreeAssistantOnly:
				case WizardStep.SectorActionPanelBoost:
				case WizardStep.Outro:
				case WizardStep.SectorNavigationQuests:
				case WizardStep.PreRecommendedQuest:
					return 1;
				case WizardStep.BlackMarketHospital:
				case WizardStep.UnitShopSpearmanQuest:
				case WizardStep.OpenedUnitInfo:
				case WizardStep.OpenedUnitInfoHospital:
				case WizardStep.UnitShopQueueBoost:
				case WizardStep.Hospital:
				case WizardStep.HospitalUpgradeInfo:
				case WizardStep.GlobalMapAssistantOnly:
				case WizardStep.GlobalMap:
				case WizardStep.RaidAttackInProgress:
				case WizardStep.MilitaryReport:
				case WizardStep.TechTree:
				case WizardStep.TroopsSendFormSendTroops:
					return 2;
				case WizardStep.PersonalSettingsAssistantOnly:
				case WizardStep.ChangeNameInput:
				case WizardStep.UserInfo:
				case WizardStep.DailyQuest:
				case WizardStep.AllTutorialQuestsCompleted:
				case WizardStep.PreJoinAllianceSelector:
				case WizardStep.JoinAllianceInfo:
				case WizardStep.ObeliskTreeElement:
				case WizardStep.ObeliskDevelopSkill:
					return 3;
				default:
					return 3;
			}
		}
	}
}
