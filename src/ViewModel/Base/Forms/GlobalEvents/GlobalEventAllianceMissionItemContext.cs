/*
 * Shows one alliance mission as an entry in the global event selector. Its banner, points, state,
 * active flag and remaining time are filled from the mission found by the event id. It refreshes
 * on mission events, and a click opens the alliance mission form for that mission.
 */
using System;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.AllianceMissionForm;
using Assets.ViewModel.Base.Forms.Tournaments;
using Assets.Model.Common.Misc;
using Assets.ViewModel.Base.Forms.AllianceMission;

namespace Assets.ViewModel.Base.Forms.GlobalEvents
{
    public class GlobalEventAllianceMissionItemContext : GlobalEventSelectorItemContext
    {
        /// <summary>
        /// The base Set runs first, so EventId is already available when SetInfo runs on the next
        /// line.
        /// </summary>
        public override void Set(UserReadContext user, Params data)
        {
            base.Set(user, data);
            SetInfo(user, data.EventId);
        }

        protected override void Subscribe(UserReadContext user)
        {
            base.Subscribe(user);
            Subscriber.Enable(user.Alliance.Missions.OnMissionChanged);
            Subscriber.Enable(user.Alliance.Missions.OnChanged);
        }


        protected override void Refresh(UserReadContext user)
        {
            SetInfo(user, EventId);
        }

        protected override long? GetEventId(Params data)
        {
            return data.EventId;
        }

        /// <summary>
        /// Time left is counted only while the mission is in progress, as DateTo minus the
        /// normalized time. A missing mission, or one in any other state, gives zero.
        /// </summary>
        protected override TimeSpan GetDurationTime(UserReadContext user)
        {
            var allinaceMission = user.Alliance.Missions.GetAllianceMission(EventId);
            if (allinaceMission == null)
                return TimeSpan.Zero;
            var isInProgress = (allinaceMission.MissionState == AllianceMissionState.InProgress);
            return isInProgress ? 
                allinaceMission.DateTo - user.Normalization.Time : default(TimeSpan);
        }

        /// <summary>
        /// The deadline title is shown only when the duration text is non-empty. Otherwise the
        /// title is empty.
        /// </summary>
        protected override string GetDurationTitle(UserReadContext users)
        {
            var duration = Duration.Value ?? string.Empty;
            return !string.IsNullOrEmpty(duration) ?
                TournamentHelper.GetTimeDeadlineText(false) : string.Empty;
        }

        private void SetInfo(UserReadContext user, long missionId)
        {
            var mission = user.Alliance.Missions.GetAllianceMission(missionId);

            // If no mission has this id, all displayed values stay as they were.
            if (mission == null)
                return;

            IconUrl.Set(AllianceMissionsHelper.GetBannerPreviewName(mission.StatsType));
            Name.Set(Localizer.Instance.Localize("forms-allianceMissionForm-formTitle"));
            // The progress value is cast to int for display.
            CollectedPoints.Set((int)user.Alliance.Missions.GetAllProgress(mission));
            // A reward is flagged once at least one step has been completed.
            RewardExistance.Set(mission.LastCompletedStep > 0);
            Duration.Set(GetDurationTimeString(user));
            QuestStateText.Set(GlobalEventsHelper.GetAllianceMissionStateText(mission.MissionState));
            StateId.Set((int)mission.MissionState);
            // Every state except Completed counts as active.
            IsActive.Set(mission.MissionState != AllianceMissionState.Completed);
        }

        protected override void ClickListItem()
        {
            AppViewModel.Forms.Open(FormType.AllianceMissionForm, new AllianceMissionContext.State { MissionId = EventId });
        }
    }
}
