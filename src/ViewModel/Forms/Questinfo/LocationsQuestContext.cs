/*
 * Quest info view model for location quests. Set lists the open raid locations at the given level,
 * or shows the eagle-nest button when the completion's raid level is -1. It does neither once the
 * quest is completed or when there is no raid data. Refresh only reruns CheckForComplition.
 * OnReportClick looks for a military report of a battle at one of the quest's raid locations and
 * opens it, or falls back to the mail form's military tab.
 */
using System.Linq;
using Assets.Model;
using Assets.Model.Common;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Raids.Data;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.CommandCenter.Locations;
using Assets.ViewModel.Forms.MailForm;
using Assets.ViewModel.Forms.Radar;

namespace Assets.ViewModel.Forms.Questinfo
{
    public class LocationsQuestContext : QuestBaseContext
    {
        #region Values

        public readonly Collection<LocationItemContext> QuestLocations = new Collection<LocationItemContext>();
        public readonly Collection<RaidLocationContext> QuestRaidLocation = new Collection<RaidLocationContext>();

        public readonly BoolProperty ShowOpenEagleNestButton = new BoolProperty();
        #endregion

        #region Initialization

        public void Set(UserReadContext user, int locationLevel, UserRef<QuestState> questState, Quest quest)
        {
            // Actions and the eagle-nest button start hidden, and only the branch below can turn
            // the button on.
            BaseSet(questState, quest, false);
            ShowQuestActions.Set(false);
            ShowOpenEagleNestButton.Set(false);
            var state = CurrentQuestState.Get(user);
            if (state.StateId != QuestStateId.Completed)
            {
                if (user.Raids != null && user.Raids.Locations != null)
                {
                    // Reads the first completion's raid level. A value of -1 takes the button
                    // branch instead of listing locations.
                    if (state.Completions[0].RaidLocation.RaidLocationLevel != -1)
                    {
                        // Keeps only locations at the given level that are not closed, each
                        // wrapped in its own RaidLocationContext.
                        this.QuestRaidLocation.Set(user.Raids.Locations.Where(r => r.Level == locationLevel && !r.Closed).ToList(), (l) => new RaidLocationContext().Set(user, l));
                    }
                    else
                    {
                        ShowOpenEagleNestButton.Set(true);
                    }
                }
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Quests.QuestStateChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            base.Refresh(user);
            CheckForComplition(user, CurrentQuestState.Get(user).StateId);
        }
        #endregion

        #region Updates

        /// <summary>
        /// Works when the mission is done, sets proper field
        /// </summary>
        public override void CheckForComplition(UserReadContext user, QuestStateId stateId)
        {
            base.CheckForComplition(user, stateId);
            if (stateId == QuestStateId.Completed)
            {
                Completed.Set(true);
                // Unlike the other quest contexts, the outro is passed through without a null
                // fallback.
                DescriptionText.Set(CurrentQuest.OutroText);
            }
        }

        public void OnReportClick()
        {
            long? messageId = null;
            // Only the message id is kept from the read block, so the forms open after the user
            // read is disposed.
            using (var user = AppModel.ReadUser())
            {
                // Matches on the completion's raid level, not on the level passed to Set.
                var level = CurrentQuestState.Get(user).Completions[0].RaidLocation.RaidLocationLevel;
                if (user.Raids != null && user.Raids.Locations != null)
                foreach (var location in user.Raids.Locations.Where(r => r.Level == level).ToList())
                {
                    // Takes the first military report whose battle result names this location. The
                    // loop stops at the first location that has one.
                    var userReport = user.Messages.GetAdviserReports(AdviserTypeId.Military).
                        Where(m => m.Body.BattleResult != null).FirstOrDefault(r => r.Body.BattleResult.SectorUserId == location.Id);
                    if (userReport != null)
                    {
                        messageId = userReport.Header.Id;
                        break;
                    }
                }
            }


            // Without a matching report, the military reports tab of the mail form opens instead.
            if (messageId.HasValue)
            {
                AppViewModel.Forms.Open(FormType.BattleResultForm, new BattleResultContext.State { MessageId = messageId.Value });
            }
            else
            {
                AppViewModel.Forms.Open(FormType.MailForm, new MailContext.State { Tab = MailContext.Tabs.MilitaryReports });
            }
        }

        public void OnOpenEagleNest()
        {
            AppViewModel.Forms.Open(FormType.RadarForm,  new RadarContext.State { TabToOpen = RadarContext.Tab.RaidLocations });
        }

        #endregion

        #region Types

        public enum LocationType
        {
            Raid,
            Resource
        }

        #endregion
    }
}
