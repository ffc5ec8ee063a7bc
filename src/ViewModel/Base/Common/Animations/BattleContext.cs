using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using BattleResult = Assets.Model.Base.Gameplay.Troops.BattleResult;
using Troops = Assets.Model.Gameplay.Troops.Troops;
using TroopsTypeId = Assets.Model.Gameplay.Troops.TroopsTypeId;

namespace Assets.ViewModel.Base.Common.Animations
{
    /// <summary>
    /// The replay of the battle of a military report (AppViewModel.MainScene.BattleMessageId).
    /// Nothing is fought again: each troop type of the report is a unit with its count and its
    /// losses; the units are split into sub-battles (one unit of the smaller side against up to
    /// maxUnitPerEnemy of the other); defenders strike on even half-rounds and attackers on odd
    /// ones, and each unit's losses are spread over the hits it takes, so that a unit the report
    /// shows lost dies on its last hit.
    /// </summary>
    public class BattleContext : SimpleContext
    {
        public readonly LongProperty LeftAliveTroops = new LongProperty();
        public readonly LongProperty LeftTotalTroops = new LongProperty();
        public readonly StringProperty RightAliveTroops = new StringProperty();
        public readonly StringProperty RightTotalTroops = new StringProperty();

        public bool YouIsAttacker { get; private set; }
        public bool IsVictory { get; private set; }

        /// <summary>
        /// The user's side lost no troops.
        /// </summary>
        public bool IsLoseless { get; private set; }

        /// <summary>
        /// The losing side is wiped out, with at least totalFatalityEnemiesMinCount units, and the
        /// winner lost no whole unit: the winner's first unit ends the battle with one fatality.
        /// </summary>
        public bool TotalFatality { get; private set; }

        public AdvisersReportHelper.Notes RightNote { get; private set; }

        public List<SubBattleConfig> SubBattles { get; private set; }

        /// <summary>
        /// The battle is played again from the start (the repeat button).
        /// </summary>
        public event Action OnPlay;

        /// <summary>
        /// The back button: the battle view fades out and then calls ToMainScene.
        /// </summary>
        public event Action OnBackToMainSceneEvent;

        public BattleContext()
        {
            SubBattles = new List<SubBattleConfig>();
        }

        public void Play()
        {
            if (OnPlay != null)
                OnPlay();
        }

        public void BackToMainScene()
        {
            if (OnBackToMainSceneEvent != null)
                OnBackToMainSceneEvent();
            else
                ToMainScene();
        }

        public void ToMainScene()
        {
            AppViewModel.MainScene.CloseBattle();
        }

        /// <summary>
        /// Builds the sub-battles of the report again (each playback uses up the losses).
        /// </summary>
        public void CreateBattleData(int maxUnitsPerSide, int maxUnitPerEnemy, int maxHalfRounds,
            int totalFatalityEnemiesMinCount, int simpleFatalityChance, float simpleFatalityFactor)
        {
            Message message;
            using (var user = AppModel.ReadUserOrUseCurrent())
                message = user.Messages.Repository.GetMessage(AppViewModel.MainScene.BattleMessageId);

            RightNote = AdvisersReportHelper.GetNotes(message);
            var br = message.Body.BattleResult;
            CreateBattleData(br, (message.Header.RefUserId ?? AppModel.UserId) == br.AttackerUserId, AdvisersReportHelper.GetWonState(message),
                maxUnitsPerSide, maxUnitPerEnemy, maxHalfRounds, totalFatalityEnemiesMinCount, simpleFatalityChance, simpleFatalityFactor);
        }

        public void CreateBattleData(BattleResult br, bool youIsAttacker, bool isVictory, int maxUnitsPerSide, int maxUnitPerEnemy,
            int maxHalfRounds, int totalFatalityEnemiesMinCount, int simpleFatalityChance, float simpleFatalityFactor)
        {
            YouIsAttacker = youIsAttacker;
            IsVictory = isVictory;
            IsLoseless = br.TroopsLosses == null || br.TroopsLosses.IsEmpty;

            var own = Units(br.TroopsInitial, br.TroopsLosses, maxUnitsPerSide);
            var opponents = Units(br.OpponentTroopsInitial, br.OpponentTroopsLosses, maxUnitsPerSide);
            var attackers = youIsAttacker ? own : opponents;
            var defenders = youIsAttacker ? opponents : own;
            var attackerWon = youIsAttacker == isVictory;
            var winners = attackerWon ? attackers : defenders;
            var losers = attackerWon ? defenders : attackers;

            SubBattles = Split(attackers, defenders, maxUnitPerEnemy);
            TotalFatality = losers.Count >= totalFatalityEnemiesMinCount && losers.All(Dies) && !winners.Any(Dies);
            foreach (var subBattle in SubBattles)
                subBattle.SpreadLoses(maxHalfRounds, attackerWon, TotalFatality);

            // Any other battle opens with a fatality by chance: it takes a share of each loser's
            // losses (the last one, which the fatality takes), leaving at least one to its hits.
            var placed = SubBattles.SelectMany(s => attackerWon ? s.DefenderConfigs : s.AttackerConfigs).ToList();
            var simpleFatality = !TotalFatality && placed.Count > 0 && placed.All(unit => unit.Loses >= 2)
                && UnityEngine.Random.Range(0, 100) < simpleFatalityChance;
            if (simpleFatality)
            {
                foreach (var unit in placed)
                {
                    var share = Math.Min(Math.Max((long)(unit.Loses * simpleFatalityFactor), 1), unit.Loses - 1);
                    unit.RoundsLoses = Spread(unit.Loses - share, unit.RoundsLoses.Count);
                    unit.RoundsLoses.Add(share);
                }
            }
            if ((TotalFatality || simpleFatality) && winners.Count > 0)
                winners[0].Fatality = true;
        }

        /// <summary>
        /// One unit of each troop type, the largest first, at most maxUnits.
        /// </summary>
        private static List<BattleUnitConfig> Units(Troops initial, Troops losses, int maxUnits)
        {
            return Ids(initial).Union(Ids(losses))
                .Select(id => new BattleUnitConfig { Id = id, Health = Count(initial, id), Loses = Count(losses, id) })
                .OrderByDescending(unit => Math.Max(unit.Health, unit.Loses))
                .Take(maxUnits)
                .ToList();
        }

        private static IEnumerable<int> Ids(Troops troops)
        {
            return troops == null || troops.CountByType == null ? Enumerable.Empty<int>() : troops.CountByType.Keys;
        }

        private static long Count(Troops troops, int id)
        {
            return troops == null ? 0 : troops.Get((TroopsTypeId)id);
        }

        /// <summary>
        /// A unit of known count that loses it all.
        /// </summary>
        private static bool Dies(BattleUnitConfig unit)
        {
            return unit.Health > 0 && unit.Loses >= unit.Health;
        }

        /// <summary>
        /// Each unit of the smaller side opens a sub-battle; the other side's units join them in
        /// turn, at most maxUnitPerEnemy to each, and the rest stay out of the replay.
        /// </summary>
        private static List<SubBattleConfig> Split(List<BattleUnitConfig> attackers, List<BattleUnitConfig> defenders, int maxUnitPerEnemy)
        {
            var subBattles = new List<SubBattleConfig>();
            if (attackers.Count == 0 || defenders.Count == 0)
                return subBattles;

            var attackersFewer = attackers.Count <= defenders.Count;
            var few = attackersFewer ? attackers : defenders;
            var many = attackersFewer ? defenders : attackers;
            foreach (var unit in few)
            {
                var subBattle = new SubBattleConfig();
                (attackersFewer ? subBattle.AttackerConfigs : subBattle.DefenderConfigs).Add(unit);
                subBattles.Add(subBattle);
            }
            for (var i = 0; i < many.Count && i < few.Count * maxUnitPerEnemy; i++)
            {
                var subBattle = subBattles[i % few.Count];
                (attackersFewer ? subBattle.DefenderConfigs : subBattle.AttackerConfigs).Add(many[i]);
            }
            return subBattles;
        }

        /// <summary>
        /// Attackers are hit on even half-rounds, defenders on odd ones.
        /// </summary>
        private static bool IsHit(bool attacker, int halfRound)
        {
            return halfRound % 2 == (attacker ? 0 : 1);
        }

        /// <summary>
        /// The side's last hit before the given half-round, or -1.
        /// </summary>
        private static int LastHit(bool attacker, int before)
        {
            var halfRound = before - 1;
            while (halfRound >= 0 && !IsHit(attacker, halfRound))
                halfRound--;
            return halfRound;
        }

        /// <summary>
        /// totalLoses in count parts, the larger ones last.
        /// </summary>
        private static List<long> Spread(long totalLoses, int count)
        {
            return Enumerable.Range(0, count).Select(i => totalLoses / count + (i >= count - totalLoses % count ? 1 : 0)).ToList();
        }

        public class SubBattleConfig
        {
            public readonly List<BattleUnitConfig> AttackerConfigs = new List<BattleUnitConfig>();
            public readonly List<BattleUnitConfig> DefenderConfigs = new List<BattleUnitConfig>();

            /// <summary>
            /// A sub-battle lasts maxHalfRounds, or ends on the last hit of a side that is wiped out
            /// in it (the loser's first). A unit that dies falls on its last hit before that end, so
            /// that the other side still strikes it; where it can't (its whole side falls too), it
            /// stays to the end. A loss no hit shows (a unit never hit, or one that can't fall in
            /// time) is kept last, and the end of the sub-battle shows it. In a total fatality every
            /// loss is that one blow.
            /// </summary>
            public void SpreadLoses(int maxHalfRounds, bool attackerWon, bool totalFatality)
            {
                bool? endingSide = null;
                if (Units(!attackerWon).All(Dies))
                    endingSide = !attackerWon;
                else if (Units(attackerWon).All(Dies))
                    endingSide = attackerWon;
                var end = endingSide == null ? maxHalfRounds : LastHit(endingSide.Value, maxHalfRounds) + 1;

                foreach (var attacker in new[] { true, false })
                {
                    var sideFalls = Units(attacker).All(Dies);
                    foreach (var unit in Units(attacker))
                    {
                        var fall = !Dies(unit) ? -1 : attacker == endingSide ? end - 1 : sideFalls ? -1 : LastHit(attacker, end - 1);
                        unit.HalfRounds = totalFatality ? 1 : fall >= 0 ? fall + 1 : end;
                        var hits = totalFatality ? 0 : Enumerable.Range(0, unit.HalfRounds).Count(halfRound => IsHit(attacker, halfRound));
                        var shownAtEnd = unit.Loses > 0 && (hits == 0 || Dies(unit) && fall < 0);
                        unit.RoundsLoses = Spread(unit.Loses, hits + (shownAtEnd ? 1 : 0));
                    }
                }
            }

            private List<BattleUnitConfig> Units(bool attacker)
            {
                return attacker ? AttackerConfigs : DefenderConfigs;
            }
        }

        public class BattleUnitConfig
        {
            /// <summary>
            /// The troop type.
            /// </summary>
            public int Id;

            /// <summary>
            /// The count at the start (0 where the report does not tell it).
            /// </summary>
            public long Health;

            public long Loses;

            /// <summary>
            /// The half-rounds the unit takes part in, from the first.
            /// </summary>
            public int HalfRounds;

            /// <summary>
            /// The unit opens the battle with a fatality.
            /// </summary>
            public bool Fatality;

            /// <summary>
            /// The losses of each hit the unit takes, in order; a fatality takes the last one.
            /// </summary>
            public List<long> RoundsLoses = new List<long>();
        }
    }
}
