/*
 * List entry for a tournament quest in the global events selector. Set keeps a user reference to
 * the quest state, lets the base apply the shared data, then fills the tournament fields.
 * Subscribe adds the quest state's change event, so Refresh refills those fields. The duration
 * overrides feed the base with the tournament deadline, and a click opens the tournament form with
 * the same reference.
 */
using System;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Tournaments;

namespace Assets.ViewModel.Base.Forms.GlobalEvents
{
    /// <summary>
    /// Global event list entry for a tournament, holding the tournament quest state through a
    /// user reference; a click opens the tournament form.
    /// </summary>
    public class GlobalEventTournamentItemContext : GlobalEventSelectorItemContext
    {
        private UserRef<QuestState> _tournamentRef;

        public override void Set(UserReadContext user, Params data)
        {
            // Without a state the entry keeps its previous reference and values.
            if (data.State == null)
                return;

            // The reference is stored before base.Set runs; each override below returns early or
            // gives a default while it is null.
            _tournamentRef = new UserRef<QuestState>(user, data.State);

            base.Set(user, data);
            SetInfo(user);
        }

        protected override void Subscribe(UserReadContext user)
        {
            base.Subscribe(user);
            if (!_tournamentRef.IsNull)
                Subscriber.Enable(user.Quests.QuestStateChanged, _tournamentRef.Get(user));
        }

        protected override void Refresh(UserReadContext user)
        {
            SetInfo(user);
        }

        protected override TimeSpan GetDurationTime(UserReadContext user)
        {
            if (_tournamentRef.IsNull)
                return default(TimeSpan);

            // A tournament without a deadline counts as zero time.
            return TournamentHelper.GetTournamentDeadlineTime(user, _tournamentRef.Get(user)) ?? default(TimeSpan);
        }

        protected override string GetDurationTitle(UserReadContext user)
        {
            // The deadline title appears only once a duration text exists; an empty duration gives
            // an empty title.
            return string.IsNullOrEmpty(Duration.Value) ? string.Empty : TournamentHelper.GetTimeDeadlineText(false);
        }

        private void SetInfo(UserReadContext user)
        {
            if (_tournamentRef.IsNull)
                return;

            var state = _tournamentRef.Get(user);
            var tournament = state == null ? null : user.Quests[state.QuestId];
            // Only the first completion's tournament data is read. A missing quest, state,
            // completions list or tournament data leaves every field unchanged.
            if (tournament == null || state.Completions == null || state.Completions[0].Tournament == null)
                return;

            var stateId = TournamentHelper.GetTournamentStateId(user, state);
            // The gathered points are totalled and cast to int; that value is both shown and used
            // for the reward check.
            var points = (int)TournamentHelper.GetTotalCollectedUserPoints(state.Completions[0].Tournament.GatheredUserPoints);

            Name.Set(tournament.Name);
            TypeId.Set(TournamentHelper.GetTournamentType(tournament));
            // The icon colour comes from the first statistics weight only, and without weights the
            // previous index stays.
            if (tournament.StatisticsWeights != null && tournament.StatisticsWeights.Count > 0)
                IconIndex.Set(TournamentHelper.GetTournamentIconColorIndex(tournament.StatisticsWeights[0].StatsType));
            CollectedPoints.Set(points);
            RewardExistance.Set(TournamentRewardHelper.CheckRewardExistance(user, tournament, state, points));
            TournamentMultiplierValue.Set(TournamentHelper.GetTournamentMultiplier(user, tournament, state));
            StateId.Set((int)stateId);
            // Every state except Completed counts as active.
            IsActive.Set(stateId != QuestStateId.Completed);
            Duration.Set(GetDurationTimeString(user));
        }

        protected override void ClickListItem()
        {
            if (_tournamentRef.IsNull)
                return;

            AppViewModel.Forms.Open(FormType.TournamentForm, new TournamentContext.State
            {
                TournamentUserRef = _tournamentRef
            });
        }
    }
}
