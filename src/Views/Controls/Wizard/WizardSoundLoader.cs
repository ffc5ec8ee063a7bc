/*
 * Finds voice clips for wizard steps in two cached dictionaries: four intro steps come from a
 * locale-specific holder prefab under Resources, every other step from one of the numbered bundle
 * objects chosen by GetBundleIndexByStep. GetAudioClip checks the matching cache, loads the source
 * on a miss and looks again, so it returns null when the source or the step's clip is absent. A
 * separate overload loads a SoundAsset prefab by track name from the bundles or from localized
 * Resources.
 */
using System.Collections.Generic;
using System.Globalization;
using Assets.Model;
using Assets.ViewModel.Controls.Wizard;
using UnityEngine;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Common.Settings;
using Assets.Views.Base.Sound;
using Assets.Views.Base.Controls.Wizard;

namespace Assets.Views.Controls.Wizard
{
	/// <summary>
	/// Pairs a wizard step with its clip; serializable so Unity can store it in components.
	/// </summary>
	[System.Serializable]
	public class WizardSoundItem
	{
		public WizardStep Step;
		public AudioClip Clip;
	}

	public static class WizardSoundLoader
	{
		private const string ResourceSoundsPath = "Prefabs/Controls/Wizard/";
		private const string DefaultSoundHolder = "WizardSoundHolder";
		private const string BundleObjectName = "wizard_sound_part_";
		private static readonly Dictionary<WizardStep, AudioClip> Sounds = new Dictionary<WizardStep, AudioClip>();
		private static readonly Dictionary<WizardStep, AudioClip> EmbeddedSounds = new Dictionary<WizardStep, AudioClip>();
		/// <summary>
		/// Language part of the device culture, filled in by SetLocalePostfix before each embedded
		/// load; starts as en.
		/// </summary>
		private static string _localePostfix = "en";

		public static void InitSoundLoader()
		{
			// Clears only the bundled cache; embedded clips stay until LoadEmbeddedResources runs
			// again.
			Sounds.Clear();
		}

		private static void SetLocalePostfix()
		{
			var settings = AppModel.Settings;
			CultureInfo currentLocale = settings.GetDeviceLocale();

			// Keeps the part before the first hyphen, so a culture named pt-BR gives pt.
			string[] splitedNames = currentLocale.Name.Split('-');
			if (splitedNames.Length > 0)
			{
				_localePostfix = splitedNames[0];
			}
		}

		public static AudioClip GetAudioClip(WizardStep step)
		{
			bool isEmbedded = step == WizardStep.FirstIntro ||
								step == WizardStep.SecondIntro ||
								step == WizardStep.BuildingInfoBoost||
								step == WizardStep.SectorBuilding;

			AudioClip sound;

			if (isEmbedded)
			{
				if (!EmbeddedSounds.TryGetValue(step, out sound))
				{
					LoadEmbeddedResources();
					EmbeddedSounds.TryGetValue(step, out sound);
				}
			}
			else if (!Sounds.TryGetValue(step, out sound))
			{
				LoadBundledSound(GetBundleIndexByStep(step));
				Sounds.TryGetValue(step, out sound);
			}

			return sound;
		}

		private static void LoadBundledSound(int bundleIndex)
		{
			// Index 2 gives the object name wizard_sound_part_2.
			string objectName = BundleObjectName + bundleIndex;
			GameObject obj = AppView.Bundles.GetGameObject(objectName);
			if (obj == null)
			{
				return;
			}
			WizardSoundHolder holder = obj.GetComponent<WizardSoundHolder>();
			if (holder == null || holder.Clips == null)
			{
				return;
			}
			foreach (var sound in holder.Clips)
			{
				// Later entries for the same step overwrite earlier ones, and clips already cached
				// from other bundles stay.
				Sounds[sound.Step] = sound.Clip;
			}
		}

		private const string ResourcePath = "Prefabs/Controls/Wizard/Sound/";

		public static SoundAsset GetAudioClip(string track, bool localPrefab = false)
		{
			if (string.IsNullOrEmpty(track)) return null;

			var lang = LanguageHelper.GetCurrentLocaleShortName();
			// If lang is en and track is intro, the path is
			// Prefabs/Controls/Wizard/Sound/en/intro.
			var localTrackPath = string.Format("{0}{1}/{2}", ResourcePath, lang, track);

			GameObject prefab = localPrefab == false
				? AppView.Bundles.GetGameObject(track)
				: Resources.Load<GameObject>(localTrackPath);

			return prefab != null ? prefab.GetComponent<SoundAsset>() : null;
		}

		public static void LoadEmbeddedResources()
		{
			SetLocalePostfix();

			// The cache is emptied first, so a missing holder for the current locale leaves no
			// embedded clips at all.
			EmbeddedSounds.Clear();
			// For locale pt the path is Prefabs/Controls/Wizard/WizardSoundHolder_pt.
			string path = string.Format("{0}{1}_{2}",
					ResourceSoundsPath,
					DefaultSoundHolder,
					_localePostfix);
			GameObject obj = Resources.Load(path) as GameObject;

			WizardSoundHolder holder = null;
			if (obj != null)
			{
				holder = obj.GetComponent<WizardSoundHolder>();
			}
			if (holder == null)
			{
				return;
			}
			foreach (var sound in holder.Clips)
			{
				EmbeddedSounds[sound.Step] = sound.Clip;
			}
		}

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

				// Steps not listed, like those in the third group, map to bundle 3.
				default:
					return 3;
			}
		}
	}
}
