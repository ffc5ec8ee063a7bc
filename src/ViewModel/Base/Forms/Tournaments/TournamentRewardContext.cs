/*
 * Fills the tournament reward panel, which has two tabs: personal contribution and alliance
 * contribution. Set stores a reference to the quest state, chooses the starting tab, fills the
 * contribution values, the emblem and the visibility flags, and builds the rewards for that tab. A
 * later change of TabIndex fires TabIndexOnChange after OnEnabled has subscribed it. That handler
 * opens a fresh user read, resolves the stored reference again, and rebuilds the caption, the
 * description, the coefficient and the reward list.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Artifacts;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Forms.Embassy.Emblem;
using Assets.Model;
using Assets.Model.Base.Gameplay.Quests.Completions;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class TournamentRewardContext : SimpleContext, ISettableContext2<QuestState>
    {
        public readonly StringProperty Caption = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty PersonalContributionValue = new StringProperty();
        public readonly StringProperty AllianceContributionValue = new StringProperty();
        public readonly IntProperty TabIndex = new IntProperty();
        public readonly DoubleProperty BonusScaleCoef = new DoubleProperty();
        public readonly BoolProperty PersonalContributionVisibility = new BoolProperty();
        public readonly BoolProperty AllianceContributionExistance = new BoolProperty();
        public readonly BoolProperty RewardVisibility = new BoolProperty();
        public readonly Collection<TournamentTrophyGroupItemContext> Rewards = new Collection<TournamentTrophyGroupItemContext>();
        public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();

        public enum Tab
        {
            PersonalContribution = 0,
            AllianceContribution = 1
        }

        /// <summary>
        /// This reference lets a tab change, long after Set, find the same quest state again
        /// through a new user read.
        /// </summary>
        private UserRef<QuestState> _questStateRef;

        public void Set(UserReadContext user, QuestState questState)
        {
            if (questState.Completions == null || questState.Completions[0].Tournament == null)
                return;

            // The reference is stored before the quest lookup, so it is kept even when that lookup
            // fails.
            _questStateRef = UserRef.Make(user, questState);

            Quest quest = user.Quests[questState.QuestId];

            if (quest == null)
                return;

            QuestCompletionTournament tournamentData = questState.Completions[0].Tournament;

            // SetTabIndex only writes when the tab differs, so the direct call afterwards fills
            // the rewards even when the index has not changed.
            SetTabIndex(quest);
            TabIndexOnChange();

            PersonalContributionValue.Set(TournamentHelper.GetTotalCollectedUserPoints(tournamentData.GatheredUserPoints));
            AllianceContributionValue.Set(tournamentData.AllianceOverallPoints);

            SetAllianceAvatar(user);

            PersonalContributionVisibility.Set(quest.TournamentUserPointsBonuses != null);
            AllianceContributionExistance.Set(TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState) != null);
            // The alliance part needs both the before-middle check and existing alliance bonuses.
            // The personal flag alone is enough to show rewards.
            RewardVisibility.Set(PersonalContributionVisibility || 
                TournamentHelper.IsUserBeforeTournamentMiddle(user, tournamentData) && AllianceContributionExistance);
        }

        private void SetAllianceAvatar(UserReadContext user)
        {
            if (user.Alliance == null)
                return;

            UserNote userNote = AppModel.UserNotes[user.Id];
            if (userNote?.AllianceId == null)
                return;

            var allianceNote = AppModel.AllianceNotes[userNote.AllianceId.Value];
            if (allianceNote == null)
                return;

            var data = new AllianceEmblemData().Set(allianceNote.Logo, allianceNote.Id);
            AllianceEmblem.Set(data, allianceNote.Name);
        }
         
        private void SetTabIndex(Quest quest)
        {
            // Personal contribution is chosen when the quest defines user point bonuses, and
            // alliance contribution otherwise.
            int tab = quest.TournamentUserPointsBonuses != null ? (int)Tab.PersonalContribution : (int)Tab.AllianceContribution;

            if (tab != this.TabIndex)
                this.TabIndex.Set(tab);
        }

        protected override void OnEnabled()
        {
            // Removing the handler before adding it keeps one subscription, even when the context
            // is enabled more than once.
            TabIndex.OnChange -= TabIndexOnChange;
            TabIndex.OnChange += TabIndexOnChange;
        }

        private void TabIndexOnChange()
        {
            var tab = (Tab)TabIndex.Value;
            // The user read is disposed when the rewards have been updated.
            using (var user = AppModel.ReadUserOrUseCurrent())
                UpdateRewardsInfo(user, tab);
        }
         
        /// <summary>
        /// Caption and description are set for the tab before any checks, so they change even when
        /// the rest of the method returns early.
        /// </summary>
        private void UpdateRewardsInfo(UserReadContext user, Tab tab)
        {
            Caption.Set(TournamentRewardHelper.GetCaption(tab));
            Description.Set(TournamentRewardHelper.GetDescription(tab));

            QuestState questState = _questStateRef.Get(user);
            if (questState == null)
                return;
            Quest quest = user.Quests[questState.QuestId];

            if (questState.Completions == null || questState.Completions[0].Tournament == null)
                return;

            if (quest == null)
                return;

            QuestCompletionTournament tournamentData = questState.Completions[0].Tournament;

            // The tab decides both the bonus table and the point source: the user's summed points
            // for the personal tab, and the alliance total for the other.
            List<BonusScale> bonusScales = tab == Tab.PersonalContribution ? quest.TournamentUserPointsBonuses : quest.TournamentAlliancePointsBonuses;
            long collectedPoints = tab == Tab.PersonalContribution
                         ? TournamentHelper.GetTotalCollectedUserPoints(tournamentData.GatheredUserPoints)
                         : tournamentData.AllianceOverallPoints;

            // The coefficient comes from the user, quest and state, and it does not depend on
            // which tab is open.
            double bonusScaleCoeff = TournamentHelper.GetTournamentMultiplier(user, quest, questState);
            BonusScaleCoef.Set(bonusScaleCoeff);

            var trophyGroupParams = new TournamentTrophyGroupParams
            {
                BonusScales = bonusScales,
                QuestState = questState,
                Quest = quest,
                BonusScaleCoeff = bonusScaleCoeff,
                CollectedPoints = collectedPoints
            };

            List<TournamentTrophyGroupItemContext.Params> templates = new List<TournamentTrophyGroupItemContext.Params>();
            // The helper returns the trophy parameters and also adds to the templates list through
            // the ref argument.
            List<TournamentTrophyGroupItemContext.Params> trophies = TournamentRewardHelper.GetTournamentTrophyParams(user, trophyGroupParams, ref templates);

            // The templates are appended after the trophies, so they appear at the end of the
            // reward list.
            trophies.AddRange(templates);
            Rewards.Set(user, trophies);
        }
    }
}
