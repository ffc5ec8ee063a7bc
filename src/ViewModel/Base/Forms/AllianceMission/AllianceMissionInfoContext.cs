/*
 * Builds the view state for one alliance mission: a description, a bottom button label, one bonus
 * item per mission step and a progress bar. SetMissionId must be called before a refresh, because
 * Refresh looks the mission up by that id. Refresh stops without changing anything when the
 * mission or its step thresholds are missing. Refresh also stores the mission's stats type, and
 * OnClickFirstButton reads it to choose which form or scene to open, so the button acts on
 * whichever mission was last refreshed.
 */
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay;
using Assets.Model.Common.Localization;
using Gameplay = Assets.Model.Gameplay;
namespace Assets.ViewModel.Base.Forms.AllianceMission
{
	using System.Collections.Generic;
	using Common.Contextes;
	using Assets.ViewModel.Common.Contextes;
	using Common.Contextes.Core;
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.ViewModel.Common.Localization;
	using Gameplay;
	using Gameplay.Alliances.Data;
	using Gameplay.Quests.Completions;
	using Gameplay.Shop.BlackMarket.Data;
	using Gameplay.Static;

	public class AllianceMissionInfoContext : RefreshableContext
	{
		public readonly BoolProperty ShowBottomInfo = new BoolProperty();
		public readonly StringProperty MissionText = new StringProperty();
		public readonly StringProperty BottomButtonText = new StringProperty();
		public readonly AllianceMissionProgressContext Progress = new AllianceMissionProgressContext();
		public readonly Collection<AllianceMissionBonusItemContext> StepBonusesList = new Collection<AllianceMissionBonusItemContext>();

		private AllianceMissionStatsType _missionType;
		private long _missionId;

		protected override void Refresh(UserReadContext user)
		{
			Assets.Model.Base.Gameplay.Alliances.Data.AllianceMission allianceMission = user.Alliance.Missions.GetAllianceMission(this._missionId);
			if (allianceMission == null)
			{
				return;
			}
			// Step thresholds are looked up by the stats type's integer value; position i in this
			// list lines up with MissionItemIdByStep[i] below.
			List<double> missionSteps = StaticData.Current.AllianceData.MissionStepsByStatsType[(int)allianceMission.StatsType];
			if (missionSteps == null)
			{
				return;
			}
			var stepBonuses = new List<AllianceMissionBonusItemContext>();
			this._missionType = allianceMission.StatsType;
			this.SetMissionText(allianceMission.StatsType);
			this.SetButtonsText(allianceMission.StatsType);
			// ShowBottomInfo is only written for the daily quests mission; for other types it
			// keeps whatever value it already had. It is true when the user has no daily quest
			// data.
			if (allianceMission.StatsType == AllianceMissionStatsType.DailyQuestsCompleted)
			{
				this.ShowBottomInfo.Set(user.Quests.DailyQuestData == null);
			}

			for (int i = 0; i < missionSteps.Count; ++i)
			{
				var itemContext = new AllianceMissionBonusItemContext();
				var itemId = (BlackMarketItemId)StaticData.Current.AllianceData.MissionItemIdByStep[i];
				// LastCompletedStep counts from 1, and 0 means no step is done. A step counts as
				// reached when the last completed step's threshold is at least this step's
				// threshold. Example: steps [100, 250, 500] with LastCompletedStep 2 gives
				// threshold 250, so steps 0 and 1 are reached and step 2 is not. The last argument
				// flags the final step.
				itemContext.Set(user, allianceMission.LastCompletedStep != 0 && missionSteps[allianceMission.LastCompletedStep - 1] >= missionSteps[i], missionSteps[i], itemId, i, i == missionSteps.Count - 1);
				stepBonuses.Add(itemContext);
			}
			this.StepBonusesList.Set(stepBonuses);

			// The progress bar gets the raw thresholds, the alliance's total progress and the last
			// completed step.
			this.Progress.Set(missionSteps, user.Alliance.Missions.GetAllProgress(allianceMission), allianceMission.LastCompletedStep);
		}

		/// <summary>
		/// Only stored here; it takes effect on the next Refresh.
		/// </summary>
		public void SetMissionId(long id)
		{
			this._missionId = id;
		}

		/// <summary>
		/// Stats types without a case leave MissionText at its previous value.
		/// </summary>
		private void SetMissionText(AllianceMissionStatsType missionType)
		{
			switch (missionType)
			{
				case AllianceMissionStatsType.TroopsTrained:
					this.MissionText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-descriptionText-trainTroops"));
					break;
				case AllianceMissionStatsType.RaidLocationsCompleted:
					this.MissionText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-descriptionText-completeRaidLocations"));
					break;
				case AllianceMissionStatsType.ResourcesRobbed:
					this.MissionText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-descriptionText-robberResources"));
					break;
				case AllianceMissionStatsType.DailyQuestsCompleted:
					this.MissionText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-descriptionText-completeDailyQuests"));
					break;
				case AllianceMissionStatsType.TroopsKilled:
					this.MissionText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-descriptionText-killTroops"));
					break;
				case AllianceMissionStatsType.EmittersCaptured:
					this.MissionText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-descriptionText-captureEmitter"));
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// The three map-based mission types share one label, and it matches the branch in
		/// OnClickFirstButton that opens the map.
		/// </summary>
		private void SetButtonsText(AllianceMissionStatsType statsType)
		{
			switch (statsType)
			{
				case AllianceMissionStatsType.TroopsTrained:
					this.BottomButtonText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-goToUnitShopButtonTitle"));
					break;
				case AllianceMissionStatsType.ResourcesRobbed:
				case AllianceMissionStatsType.TroopsKilled:
				case AllianceMissionStatsType.EmittersCaptured:
					this.BottomButtonText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-goToMapButtonTitle"));
					break;
				case AllianceMissionStatsType.RaidLocationsCompleted:
					this.BottomButtonText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-goToRadarButtonTitle"));
					break;
				case AllianceMissionStatsType.DailyQuestsCompleted:
					this.BottomButtonText.Set(Localizer.Instance.Localize("forms-allianceMissionForm-goToDailyQuestsButtonTitle"));
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Uses the type saved by the last Refresh; before any refresh it holds the enum's default
		/// value. The map branch closes the open forms before switching the main scene to the map.
		/// </summary>
		public void OnClickFirstButton()
		{
			switch (this._missionType)
			{
				case AllianceMissionStatsType.TroopsTrained:
					AppViewModel.Forms.Open(FormType.UnitShopForm);
					break;
				case AllianceMissionStatsType.ResourcesRobbed:
				case AllianceMissionStatsType.TroopsKilled:
				case AllianceMissionStatsType.EmittersCaptured:
					AppViewModel.Forms.Close();
					AppViewModel.MainScene.OpenMap();
					break;
				case AllianceMissionStatsType.RaidLocationsCompleted:
					AppViewModel.Forms.Open(FormType.RadarForm);
					break;
				case AllianceMissionStatsType.DailyQuestsCompleted:
					AppViewModel.Forms.Open(FormType.DailyQuestsForm, new Forms.DailyQuests.DailyQuestsContext.State() { Type = Gameplay.Quests.Data.DailyQuestKind.Daily });
					break;
				default:
					break;
			}
		}
	}
}
