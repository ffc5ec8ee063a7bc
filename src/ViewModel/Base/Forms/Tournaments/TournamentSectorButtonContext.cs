/*
 * Drives one tournament button on a sector, either bound to a single tournament quest state or
 * acting as a selector that stands for all tournaments. Set must run first: it fills the display
 * properties and stores the button mode and quest reference that Subscribe, RefreshOnNormalized
 * and OpenTournament read later. Later refreshes recompute only Duration, and in selector mode
 * they pick the tournament to time anew on each refresh.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.Model.Base.Gameplay.Quests.Completions;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    public class TournamentSectorButtonContext : RefreshableContext
    {
        /// <summary>
        /// Reference to the quest state shown in simple-button mode; in selector mode it is stored
        /// by Set but not read.
        /// </summary>
        private UserRef<QuestState> _tournamentRef;
        /// <summary>
        /// Mode chosen by the last successful Set; every other method branches on it.
        /// </summary>
        private TournamentButtonState _state;

        public readonly StringProperty DeadlineTimeText = new StringProperty();
        public readonly StringProperty Duration = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty CollectedPoints = new IntProperty();
        public readonly IntProperty TournamentStateId = new IntProperty();
        public readonly IntProperty TournamentsAmount = new IntProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly BoolProperty TournamentRewardExistance = new BoolProperty();
        public readonly BoolProperty AnyCompletedExistance = new BoolProperty();

        /// <summary>
        /// Input to Set: the quest state to show, the button mode, and two values copied straight
        /// into TournamentsAmount and AnyCompletedExistance.
        /// </summary>
        public struct Params
        {
            public QuestState State;
            public TournamentButtonState ButtonState;
            public int TournamentsAmount;
            public bool AnyCompletedExistance;
        }

        public enum TournamentButtonState
        {
            SelectorOnSector,
            SimpleButton
        }

        public TournamentSectorButtonContext()
        {
        }

        public void Set(UserReadContext user, Params data)
        {
            // If any guard here or on the next check fails, Set returns with all properties,
            // _state and _tournamentRef still holding their previous values.
            if(data.State == null || data.State.Completions == null || data.State.Completions[0].Tournament == null) return;
            var tournament = user.Quests[data.State.QuestId];
            // At least one statistics weight is required because the icon index below reads
            // StatisticsWeights[0].
            if(tournament == null || tournament.StatisticsWeights == null || tournament.StatisticsWeights.Count == 0) return;
            _state = data.ButtonState;
            _tournamentRef = new UserRef<QuestState>(user, data.State);
            switch(data.ButtonState)
            {
                case TournamentButtonState.SimpleButton:
                    TypeId.Set(TournamentHelper.GetTournamentType(tournament));
                    DeadlineTimeText.Set(TournamentHelper.GetTimeDeadlineText(data.State.StateId == QuestStateId.Completed));
                    Name.Set(tournament.Name);
                    // The point total is computed once and used both for display and for the
                    // reward check, so both agree.
                    var totalMyPoints = (int) TournamentHelper.GetTotalCollectedUserPoints(data.State.Completions[0].Tournament.GatheredUserPoints);
                    CollectedPoints.Set(totalMyPoints);
                    TournamentStateId.Set((int) data.State.StateId);
                    TournamentRewardExistance.Set(TournamentRewardHelper.CheckRewardExistance(user, tournament, data.State, totalMyPoints));
                    break;
                case TournamentButtonState.SelectorOnSector:
                    // The enum's value count minus one, e.g. 4 values give a TypeId of 3.
                    var enumValues = System.Enum.GetValues(typeof(TournamentStatsType)).Length - 1;
                    TypeId.Set(enumValues);
                    break;
            }
            // These four properties are set in both modes.
            Duration.Set(TournamentHelper.GetTournamentDuration(user, data.State));
            IconIndex.Set(TournamentHelper.GetTournamentIconColorIndex(tournament.StatisticsWeights[0].StatsType));
            AnyCompletedExistance.Set(data.AnyCompletedExistance);
            TournamentsAmount.Set(data.TournamentsAmount);
        }

        /// <summary>
        /// In simple mode the button listens for changes to its own quest state, and it takes
        /// normalized refreshes only while that state is not Completed. Selector mode always takes
        /// normalized refreshes.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            switch(_state)
            {
                case TournamentButtonState.SimpleButton:
                    if(_tournamentRef.IsNull) return;
                    var state = _tournamentRef.Get(user);
                    Subscriber.Enable(user.Quests.QuestStateChanged, state);
                    if(state.StateId != QuestStateId.Completed)
                        Subscriber.EnableOnNormalized();
                    break;
                case TournamentButtonState.SelectorOnSector:
                    Subscriber.EnableOnNormalized();
                    break;
            }
        }

        /// <summary>
        /// Only Duration changes here. If there is nothing to time, the refresh turns off
        /// normalized refreshes so it stops running.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            QuestState state = null;
            switch(_state)
            {
                case TournamentButtonState.SimpleButton:
                    if(_tournamentRef.IsNull)
                    {
                        Subscriber.DisableOnNormalized();
                        return;
                    }
                    state = _tournamentRef.Get(user);
                    break;
                case TournamentButtonState.SelectorOnSector:
                    // A null result from the helper is treated like an empty list.
                    var tournaments = (TournamentHelper.GetOrderedTournaments(user) ?? Enumerable.Empty<QuestState>()).ToList();
                    if(tournaments.Count == 0)
                    {
                        Subscriber.DisableOnNormalized();
                        return;
                    }
                    // Takes the first tournament in helper order that is not completed, or else
                    // the first one. For example, [Completed A, Active B, Active C] gives B, while
                    // all completed gives A.
                    state = tournaments.FirstOrDefault(t => t.StateId != QuestStateId.Completed) ?? tournaments[0];
                    break;
            }
            Duration.Set(TournamentHelper.GetTournamentDuration(user, state));
        }

        /// <summary>
        /// Simple mode opens the tournament form for the stored reference, and does nothing if no
        /// reference was set. Selector mode opens the selector form with no state.
        /// </summary>
        public void OpenTournament()
        {
            switch(_state)
            {
                case TournamentButtonState.SimpleButton:
                    if(!_tournamentRef.IsNull)
                    {
                        AppViewModel.Forms.Open(FormType.TournamentForm, new TournamentContext.State
                        {
                            TournamentUserRef = _tournamentRef
                        });
                    }
                    break;
                case TournamentButtonState.SelectorOnSector:
                    AppViewModel.Forms.Open(FormType.TournamentSelectorForm, null);
                    break;
            }
        }
    }
}
