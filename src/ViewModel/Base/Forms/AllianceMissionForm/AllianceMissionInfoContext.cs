/*
 * Fills the info panel of one alliance mission. After SetMissionId picks the mission, each Refresh
 * looks it up in the user's alliance data and sets the description and bottom-button captions for
 * its stats type. It then builds one bonus row per mission step and passes the step thresholds and
 * current progress to the nested progress context. The stats type from the last complete refresh
 * is kept in a field, so OnClickFirstButton sends the player to the screen that matches the button
 * caption, and a click only has an effect after a refresh has found the mission.
 */
namespace Assets.ViewModel.Base.Forms.AllianceMissionForm
{
    public class AllianceMissionInfoContext : Common.Contextes.RefreshableContext
    {
        /// <summary>
        /// Copied from the mission only after both lookups in Refresh succeed, and read by
        /// OnClickFirstButton.
        /// </summary>
        private Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType _missionType;
        /// <summary>
        /// Set through SetMissionId; Refresh finds nothing until this matches an existing mission.
        /// </summary>
        private long _missionId;

        public readonly Common.Contextes.Core.BoolProperty ShowBottomInfo = new Common.Contextes.Core.BoolProperty();
        public readonly Common.Contextes.Core.StringProperty MissionText = new Common.Contextes.Core.StringProperty();
        public readonly Common.Contextes.Core.StringProperty BottomButtonText = new Common.Contextes.Core.StringProperty();

        /// <summary>
        /// Receives the step thresholds, the progress total and the last completed step on each
        /// successful refresh.
        /// </summary>
        public readonly AllianceMissionProgressContext Progress = new AllianceMissionProgressContext();
        public readonly Common.Contextes.Core.Collection<AllianceMissionBonusItemContext> StepBonusesList = new Common.Contextes.Core.Collection<AllianceMissionBonusItemContext>();

        public readonly Common.Contextes.Core.BoolProperty HasAllianceBonus = new Common.Contextes.Core.BoolProperty();

        protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
        {
            // A missing mission, such as an id not yet set, leaves every property as it was.
            var mission = user.Alliance.Missions.GetAllianceMission(_missionId);
            if (mission == null)
                return;

            // Step thresholds are indexed by the numeric value of the stats type, and a null entry
            // also stops the refresh before any text changes.
            var steps = Model.Base.Gameplay.Static.StaticData.Current.AllianceData.MissionStepsByStatsType[(int) mission.StatsType];
            if (steps == null)
                return;

            _missionType = mission.StatsType;

            SetMissionText(mission.StatsType);
            SetButtonsText(mission.StatsType);

            var hasAllianceBonus = false;

            // Only daily-quest missions touch ShowBottomInfo: it becomes true when the user has no
            // daily quest data, and other types leave it unchanged.
            if (mission.StatsType == Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.DailyQuestsCompleted)
                ShowBottomInfo.Set(user.Quests.DailyQuestData == null);

            var bonusItensList = new System.Collections.Generic.List<AllianceMissionBonusItemContext>();
            // Builds one bonus item per step, passing the step index. HasAllianceBonus ends up
            // true if any item reports an active option, e.g. three steps reporting false, true,
            // false give true.
            for (var i = 0; i < steps.Count; i++)
            {
                bool isActiveOption;
                bonusItensList.Add(new AllianceMissionBonusItemContext().Set(user, mission, i, out isActiveOption));
                hasAllianceBonus |= isActiveOption;
            }

            HasAllianceBonus.Set(hasAllianceBonus);
            StepBonusesList.Set(bonusItensList);

            // The bonus loop used this same steps list, so the bar gets one mark per bonus row
            // plus a leading zero mark.
            Progress.Set(steps, user.Alliance.Missions.GetAllProgress(mission), mission.LastCompletedStep);
        }

        public void SetMissionId(long id)
        {
            _missionId = id;
        }

        /// <summary>
        /// Stats types not listed here keep whatever description was set before.
        /// </summary>
        private void SetMissionText(Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType missionType)
        {
            switch (missionType)
            {
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.TroopsTrained:
                    MissionText.SetLocalizedValue("forms-allianceMissionForm-descriptionText-trainTroops");
                    break;
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.RaidLocationsCompleted:
                    MissionText.SetLocalizedValue("forms-allianceMissionForm-descriptionText-completeRaidLocations");
                    break;
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.ResourcesRobbed:
                    MissionText.SetLocalizedValue("forms-allianceMissionForm-descriptionText-robberResources");
                    break;
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.DailyQuestsCompleted:
                    MissionText.SetLocalizedValue("forms-allianceMissionForm-descriptionText-completeDailyQuests");
                    break;
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.TroopsKilled:
                    MissionText.SetLocalizedValue("forms-allianceMissionForm-descriptionText-killTroops");
                    break;
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.EmittersCaptured:
                    MissionText.SetLocalizedValue("forms-allianceMissionForm-descriptionText-captureEmitter");
                    break;
            }
        }

        /// <summary>
        /// Captions follow the same grouping as OnClickFirstButton: the three map-based types share
        /// one caption and the rest each have their own. Unlisted types keep the previous caption.
        /// </summary>
        private void SetButtonsText(Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType statsType)
        {
            switch (statsType)
            {
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.TroopsTrained:
                    BottomButtonText.SetLocalizedValue("forms-allianceMissionForm-goToUnitShopButtonTitle");
                    break;
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.ResourcesRobbed:
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.TroopsKilled:
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.EmittersCaptured:
                    BottomButtonText.SetLocalizedValue("forms-allianceMissionForm-goToMapButtonTitle");
                    break;
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.RaidLocationsCompleted:
                    BottomButtonText.SetLocalizedValue("forms-allianceMissionForm-goToRadarButtonTitle");
                    break;
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.DailyQuestsCompleted:
                    BottomButtonText.SetLocalizedValue("forms-allianceMissionForm-goToDailyQuestsButtonTitle");
                    break;
            }
        }

        /// <summary>
        /// Dispatches on the stats type stored by Refresh rather than rereading the mission, so it
        /// acts on the mission from the last successful refresh.
        /// </summary>
        public void OnClickFirstButton()
        {
            switch (_missionType)
            {
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.TroopsTrained:
                    AppViewModel.Forms.Open(FormType.UnitShopForm, null);
                    break;
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.ResourcesRobbed:
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.TroopsKilled:
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.EmittersCaptured:
                    // Map-based missions close the current form before the main scene switches to
                    // the map, while the other cases open a new form with an initial state.
                    AppViewModel.Forms.Close();
                    AppViewModel.MainScene.OpenMap();
                    break;
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.RaidLocationsCompleted:
                    // The radar opens directly on its raid-locations tab.
                    AppViewModel.Forms.Open(FormType.RadarForm ,new Radar.RadarContext.State(Radar.RadarContext.Tab.RaidLocations));
                    break;
                case Model.Base.Gameplay.Alliances.Data.AllianceMissionStatsType.DailyQuestsCompleted:
                    // Daily quests open filtered to the daily kind.
                    AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuests.DailyQuestsContext.State{Type = Model.Base.Gameplay.Quests.Data.DailyQuestKind.Daily});
                    break;
            }
        }
    }
}
