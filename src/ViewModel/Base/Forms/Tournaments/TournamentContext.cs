using System;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.ViewModel.Forms.Ratings;
using UnityEngine;
using Assets.Model.Base.Gameplay.Quests.Completions;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    /// <summary>
    /// Form context for a single tournament. Its state names the tournament quest and the tab to
    /// open, and each tab context receives that quest state through ITournamentTabContext.
    /// </summary>
    public class TournamentContext : FormContext<TournamentContext.State>
    {
        public readonly TabsContext Tabs;
        public readonly BoolProperty UserPointsExistance = new BoolProperty();
        public readonly BoolProperty AlliancePointsExistance = new BoolProperty();
        public readonly BoolProperty AllianceMembersRankingActivity = new BoolProperty();

        public TournamentContext()
        {
            // One context is built per Tab value, in enum order, so a tab's index in Tabs equals
            // its integer value. Refresh relies on this when it casts TabToOpen to an index.
            var tabs = (Tab[])Enum.GetValues(typeof(Tab));
            var contextes = new IContext[tabs.Length];
            for (var i = 0; i < tabs.Length; i++)
            {
                contextes[i] = CreateContextByTab(tabs[i]);
            }
            Tabs = new TabsContext(contextes);
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Without a state or a quest reference there is nothing to show, so the form closes
            // itself rather than staying empty.
            if (CurrentState == null || CurrentState.TournamentUserRef.IsNull)
            {
                AppViewModel.Forms.CloseSync();
                return;
            }

            CheckEmptyState();
            var questState = CurrentState.TournamentUserRef.Get(user);
            var quest = user.Quests[questState.QuestId];
            // The quest description can be missing for this state. In that case the title, help
            // text and tabs are left untouched.
            if (quest == null)
            {
                return;
            }
            
            SetUpTournamentHelper(quest);
            // Quest state changes trigger a resubscribe and refresh of the form.
            Subscriber.Enable(user.Quests.QuestStateChanged, questState);
            TitleText.Set(quest.Name);
            InitTabs(user, CurrentState.TournamentUserRef);
        }

        protected void InitTabs(UserReadContext user, UserRef<QuestState> questStateRef)
        {
            if (questStateRef.IsNull)
            {
                return;
            }
            foreach (var tabContext in Tabs.OfType<ITournamentTabContext>())
            {
                tabContext.Set(user, questStateRef);
            }
        }

        protected override void Refresh(UserReadContext user)
        {
            if (CurrentState == null || CurrentState.TournamentUserRef.IsNull) return;

            // The requested tab is reapplied on every refresh, not only once when the form opens.
            Tabs.Index = (int)CurrentState.TabToOpen;
            var questState = CurrentState.TournamentUserRef.Get(user);
            var quest = user.Quests[questState.QuestId];
            if (quest == null)
            {
                return;
            }

            UserPointsExistance.Set(quest.TournamentUserPointsBonuses != null);
            AlliancePointsExistance.Set(quest.TournamentAlliancePointsBonuses != null);
            // The alliance members tab is only active when the user is in an alliance and the
            // quest has alliance point bonuses or a bonus coefficient scale for this state.
            AllianceMembersRankingActivity.Set(user.Alliance != null && user.Alliance.HasAlliance && (this.AlliancePointsExistance || TournamentHelper.GetAlliancePointsToBonusCoeffScale(quest, questState)!=null));
        }

        private void SetUpTournamentHelper(Quest quest)
        {
            // The helper's tournament type is shifted by one to match TournamentStatsType. For
            // example, a helper type of 0 maps to enum value 1.
            var questTournamentStatsType = (TournamentStatsType)(TournamentHelper.GetTournamentType(quest)+1);
            // A quest counts as multiplier-based when it has either bonus coefficient. That check
            // comes before the alliance check, which comes before the per-stat switch.
            var isMultiplayerTournament = quest.TournamentAlliancePointsToBonusCoeff != null ||
                                          quest.TournamentPointsToBonusCoeff != null;
            var tournamentForAlliances = quest.TournamentForAlliances;

            string titleKey, descriptionKey;
            if (isMultiplayerTournament)
            {
                titleKey = "controls-formHelper-tournamentForm-MultiplierTournament";
                descriptionKey = "controls-formHelper-tournamentForm-MultiplierTournament_shortPart";
            }
            else if (tournamentForAlliances)
            {
                titleKey = "controls-formHelper-tournamentForm-AllianceTournament";
                // Alliance tournaments reuse the league tournament help text.
                descriptionKey = "controls-formHelper-tournamentForm-LeagueTournament_shortPart";
            }
            else 
            switch (questTournamentStatsType)
            {
                case TournamentStatsType.PvP:
                    titleKey = "controls-formHelper-tournamentForm-pvpTournament";
                    descriptionKey = "controls-formHelper-tournamentForm-pvpTournament_shortPart";
                    break;
                case TournamentStatsType.PvE:
                    titleKey = "controls-formHelper-tournamentForm-pveTrainedTournament";
                    descriptionKey = "controls-formHelper-tournamentForm-pveTrainedTournament_shortPart";
                    break;
                case TournamentStatsType.ResourcesRobbed:
                    titleKey = "controls-formHelper-tournamentForm-resourcesRobbedTournament";
                    descriptionKey = "controls-formHelper-tournamentForm-resourcesRobbedTournament_shortPart";
                    break;
                case TournamentStatsType.BuildingsFinished:
                case TournamentStatsType.TechnologiesFinished:
                    titleKey = "controls-formHelper-tournamentForm-sectorDevelopmentTournament";
                    descriptionKey = "controls-formHelper-tournamentForm-sectorDevelopmentTournament_shortPart";
                    break;
                case TournamentStatsType.ExperienceGained:
                    titleKey = "controls-formHelper-tournamentForm-experienceGainedTournament";
                    descriptionKey = "controls-formHelper-tournamentForm-experienceGainedTournament_shortPart";
                    break;
                case TournamentStatsType.TowerTroopsKilled:
                    titleKey = "controls-formHelper-tournamentForm-towerTroopsKilledTournament";
                    descriptionKey = "controls-formHelper-tournamentForm-towerTroopsKilledTournament_shortPart";
                    break;
                case TournamentStatsType.TroopsTrained:
                    titleKey = "controls-formHelper-tournamentForm-troopsTrainedTournament";
                    descriptionKey = "controls-formHelper-tournamentForm-troopsTrainedTournament_shortPart";
                    break;
                case TournamentStatsType.DynamicMinePvP:
                    titleKey = "controls-formHelper-tournamentForm-dynamicMinePvP";
                    descriptionKey = "controls-formHelper-tournamentForm-dynamicMinePvP_shortPart";
                    break;
                case TournamentStatsType.DynamicMineResourcesCollected:
                    titleKey = "controls-formHelper-tournamentForm-dynamicMineResourcesCollected";
                    descriptionKey = "controls-formHelper-tournamentForm-dynamicMineResourcesCollected_shortPart";
                    break;
                case TournamentStatsType.DragonMonsterKilled:
                    titleKey = "controls-formHelper-tournamentForm-dragonMonsterKilled";
                    descriptionKey = "controls-formHelper-tournamentForm-dragonMonsterKilled_shortPart";
                    break;
                case TournamentStatsType.DragonAbilityFinished:
                    titleKey = "controls-formHelper-tournamentForm-dragonAbilityFinished";
                    descriptionKey = "controls-formHelper-tournamentForm-dragonAbilityFinished_shortPart";
                    break;
                // For any stat type without a case, both keys are empty, so the help and title
                // texts are set to empty.
                default:
                    titleKey = string.Empty;
                    descriptionKey = string.Empty;
                    break;
            }

            // The short description key goes to HelpText and the title key goes to ExtraHelpText.
            HelpText.Set(descriptionKey);
            ExtraHelpText.Set(titleKey);
        }

        private static IContext CreateContextByTab(Tab tab)
        {
            switch (tab)
            {
                case Tab.Description:
                    return new TournamentInfoContext();
                case Tab.PersonalRating:
                    return new TournamentPersonalRatingsContext();
                case Tab.AllianceRating:
                    return new TournamentAllianceRatingsContext();
                case Tab.AllianceMembersRating:
                    return new TournamentAllianceMembersRatingContext();
            }
            // Reached only for a Tab value with no case. TabsContext then receives a null context
            // at that position.
            return null;
        }

        public enum Tab
        {
            Description,
            PersonalRating,
            AllianceRating,
            AllianceMembersRating,
        }

        public class State
        {
            public Tab TabToOpen;
            public UserRef<QuestState> TournamentUserRef;
        }
    }
}
