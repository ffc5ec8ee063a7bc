/*
 * Description tab of an alliance mission. Refresh looks up the mission by the id given through
 * SetMissionId and shows one of two layouts. A completed mission gets a result text, one chest per
 * completed step and a banner from the mission's stats. A running mission gets a banner, an intro
 * text by stats type and progress against the static step thresholds. Normalization ticks write
 * the remaining time into Duration until it runs out; then the ticks stop and the context is
 * marked dirty so the next refresh shows the ended state. OnComplete closes the form and, when
 * there was a reward, opens the black market on its own items tab.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.Model.Base.Gameplay.Alliances.Data;

namespace Assets.ViewModel.Base.Forms.AllianceMission
{
    public class AllianceMissionDescriptionContext : RefreshableContext
    {
        public readonly BoolProperty HasReward = new BoolProperty();
        public readonly BoolProperty MissionCompleted = new BoolProperty();
        public readonly BoolProperty ShowTimer = new BoolProperty();
        public readonly StringProperty Duration = new StringProperty();
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty TextTitle = new StringProperty();
        public readonly StringProperty BannerUrl = new StringProperty();

        public readonly AllianceMissionProgressContext Progress = new AllianceMissionProgressContext();
        public readonly Collection<AllianceMissionChestContext> RewardsList = new Collection<AllianceMissionChestContext>();
        /// <summary>
        /// Must be set through SetMissionId before a refresh. An id with no mission makes Refresh
        /// return without changing any property.
        /// </summary>
        private long _missionId;
        /// <summary>
        /// End time of the mission last shown. It is null until a mission is found, and then the
        /// first normalized tick stops the timer.
        /// </summary>
        private DateTime? _activeMissionTimeTo;

        protected override void Subscribe(UserReadContext user)
        {
            // Only normalization ticks are subscribed here; they drive RefreshOnNormalized.
            Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadContext user)
        {
            Assets.Model.Base.Gameplay.Alliances.Data.AllianceMission mission = user.Alliance.Missions.GetAllianceMission(_missionId);
            if (mission == null)
            {
                return;
            }

            _activeMissionTimeTo = mission.DateTo;

            MissionCompleted.Set(mission.MissionState == AllianceMissionState.Completed);

            // The timer shows only while time remains and the mission is not completed.
            // GetMissionTime returns an empty string once the end time is reached.
            ShowTimer.Set(!String.IsNullOrEmpty(GetMissionTime(user, mission.DateTo)) && !MissionCompleted.Value);

            // Must run after MissionCompleted and ShowTimer are set, since it reads both.
            SetTitleText();

            if(MissionCompleted.Value)
            {
                // LastCompletedStep is the number of completed steps: 0 means no reward, and 3
                // builds three chests with indexes 0, 1 and 2.
                HasReward.Set(mission.LastCompletedStep != 0);
                Text.Set(Localizer.Instance.Localize(HasReward.Value ? "forms-allianceMissionForm-textForSuccessfullyCompletedMission" : "forms-allianceMissionForm-textForUnsuccessfullyCompletedMission"));

                if (HasReward) // parameter conditions when to show reward panel and hide informational panel
                {
                    var chests = new List<AllianceMissionChestContext>();
                    for (int i = 0; i < mission.LastCompletedStep; i++)
                    {
                        var chestContext = new AllianceMissionChestContext();
                        // No item id is passed, so each chest gets its index and no items.
                        chestContext.Set(user, i, null, () =>
                        {
                            AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketContext.State
                            {
                                TabToOpen = BlackMarketContext.Tab.OwnItems
                            });
                        });

                        chests.Add(chestContext);
                    }

                    RewardsList.Set(chests);
                }

                // Reads the user's own mission record, not the alliance one. While that record is
                // in the Completed state, a SetUserAllianceMissionStateCmd is executed for this
                // mission on each refresh.
                if (CheckIfNeedChangeMissionStatus(user, _missionId))
                {
                    new SetUserAllianceMissionStateCmd(user.Alliance.Id, mission.Id).Execute();                    
                }

                // Banner
                AllianceMissionStatsType missionStats  = AllianceMissionsHelper.GetMissionStats(user, mission.Id);
                // For a completed mission, the banner comes from the stats that
                // AllianceMissionsHelper reports for the mission id, not from mission.StatsType as
                // in the running case.
                BannerUrl.Set(AllianceMissionsHelper.GetBannerName(missionStats));
                return;
            }

            BannerUrl.Set(AllianceMissionsHelper.GetBannerName(mission.StatsType));
            List<double> missionSteps = StaticData.Current.AllianceData.MissionStepsByStatsType[(int)mission.StatsType];
            // With no step list for this stats type, the intro text and progress keep their
            // previous values.
            if (missionSteps == null)
            {
                return;
            }

            SetMissionText(mission.StatsType);
            // Receives the thresholds, all progress values and the number of completed steps.
            Progress.Set(missionSteps, user.Alliance.Missions.GetAllProgress(mission), mission.LastCompletedStep);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // Without a stored end time, the time string is empty, which stops the timer below.
            var time = _activeMissionTimeTo.HasValue
                ? GetMissionTime(user, _activeMissionTimeTo.Value)
                : string.Empty;

            if (string.IsNullOrEmpty(time))
            {
                // Stops further ticks and marks the context dirty, so the next refresh redraws it
                // with the timer hidden if the end time is unchanged.
                Subscriber.DisableOnNormalized();
                MarkAsDirty();
                return;
            }

            Duration.Set(time);
        }

        private string GetMissionTime(UserReadContext user, DateTime timeTo)
        {
            // Remaining time against the normalized game clock. An end time 90 seconds ahead gives
            // 90 seconds formatted in full; zero or less gives an empty string.
            TimeSpan duration = timeTo - user.Normalization.Time;
            return duration.TotalSeconds > 0 ? FormatHelper.GetDateTimeString(duration, DateFormatModes.Full) : string.Empty;
        }

        private bool CheckIfNeedChangeMissionStatus(UserReadContext user, long id)
        {
            AllianceMissionForUser mission = user.Alliance.Missions.GetUserAllianceMission(user.Alliance.Id, id);
            return mission != null && mission.State == AllianceMissionState.Completed;
        }

        public void SetMissionId(long id)
        {
            _missionId = id;
        }

        private void SetTitleText()
        {
            // Completed takes precedence over the timer, and a running mission with no time left
            // gets the is-completing title.
            if(MissionCompleted.Value)
            {
                TextTitle.Set(Localizer.Instance.Localize("forms-allianceMissionForm-missionCompleted"));
            }
            else if(ShowTimer)
            {
                TextTitle.Set(Localizer.Instance.Localize("forms-allianceMissionForm-completionTime"));
            }
            else
            {
                TextTitle.Set(Localizer.Instance.Localize("forms-allianceMissionForm-missionIsCompleting"));
            }
        }

        private void SetMissionText(AllianceMissionStatsType missionType)
        {
            // Stats types without a case leave Text as it was.
            switch (missionType)
            {
                case AllianceMissionStatsType.TroopsTrained:
                    Text.Set(Localizer.Instance.Localize("forms-allianceMissionForm-introText-trainTroops"));
                    break;
                case AllianceMissionStatsType.RaidLocationsCompleted:
                    Text.Set(Localizer.Instance.Localize("forms-allianceMissionForm-introText-completeRaidLocations"));
                    break;
                case AllianceMissionStatsType.ResourcesRobbed:
                    Text.Set(Localizer.Instance.Localize("forms-allianceMissionForm-introText-robberResources"));
                    break;
                case AllianceMissionStatsType.DailyQuestsCompleted:
                    Text.Set(Localizer.Instance.Localize("forms-allianceMissionForm-introText-completeDailyQuests"));
                    break;
                case AllianceMissionStatsType.TroopsKilled:
                    Text.Set(Localizer.Instance.Localize("forms-allianceMissionForm-introText-killTroops"));
                    break;
                case AllianceMissionStatsType.EmittersCaptured:
                    Text.Set(Localizer.Instance.Localize("forms-allianceMissionForm-introText-captureEmitter"));
                    break;
            }
        }

        public void OnComplete()
        {
            // Both branches close the current form first; only a mission with a reward then opens
            // the black market on its own items tab.
            if(HasReward.Value)
            {
                AppViewModel.Forms.CloseSync();
                AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketContext.State
                {
                    TabToOpen = BlackMarketContext.Tab.OwnItems
                });
            }
            else
            {
                AppViewModel.Forms.CloseSync();
            }
        }
    }
}
