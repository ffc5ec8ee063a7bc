#if WEB_IN_BUILD
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Animations;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Forms.MailForm;
using Assets.Views.Base.Common.Animations;
using Assets.Views.Common;
using Assets.Views.Controls.MainScene.Navigation;
using Xunit;
using static Assets.Tests.StartFixture;
using BattleResult = Assets.Model.Base.Gameplay.Troops.BattleResult;

namespace Assets.Tests
{
    /// <summary>
    /// J16: the military reports of the stand-in's data, and the replay of their battles.
    /// </summary>
    [Collection("Start")]
    public class BattleTests
    {
        // The reports of the stand-in's data (ServerData.json): Redfield's lost attack on the user,
        // and the robbery of an empty sector, which has no battle.
        private const long RedfieldAttack = 3;
        private const long EmptySectorRobbery = 5;

        private readonly StartFixture _start;

        public BattleTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// Bottom menu → mail → military reports: the report without a battle shows no replay
        /// button and its details open the battle result; the replay button of Redfield's attack
        /// plays it in the battle scene from the report's troops to the report's losses, and the
        /// back button returns to the main scene, where the mail opens again on the reports.
        /// </summary>
        [Fact]
        public void ReportReplaysItsBattleAndReturns()
        {
            MilitaryReportItemContext empty = null, attack = null;
            _start.OnMainThread(() => Opened<BottomMenuView>().Context.OnShowMailClick());
            _start.WaitFor(() => (empty = Report(EmptySectorRobbery)) != null && (attack = Report(RedfieldAttack)) != null, "the reports");
            Assert.False(empty.BattleCaBeShow.Value);
            Assert.True(attack.BattleCaBeShow.Value);

            _start.OnMainThread(empty.ShowDetails);
            _start.WaitFor(() => Form<BattleResultContext>() != null, "the battle result");
            Assert.Equal(SceneId.Main, AppViewModel.CurrentScene);
            _start.OnMainThread(() => AppViewModel.Forms.CloseSync());

            _start.OnMainThread(attack.OnShowBattle);
            BattleController battle = null;
            var finished = false;
            _start.WaitFor(() => AppViewModel.CurrentScene == SceneId.BattleGround
                && (battle = UnityEngine.Object.FindObjectOfType<BattleController>()) != null, "the battle scene");
            _start.OnMainThread(() => battle.OnBattleFinished += () => finished = true);
            _start.WaitFor(() => finished, "the battle to end");
            _start.OnMainThread(() =>
            {
                // The user defended 100 infantry and 40 heavy infantry, and lost 30 and 40.
                Assert.Equal(140, battle.Context.LeftTotalTroops.Value);
                Assert.Equal(70, battle.Context.LeftAliveTroops.Value);
                Assert.Equal("100", battle.Context.RightTotalTroops.Value);
                Assert.Equal("15", battle.Context.RightAliveTroops.Value);
                Assert.Equal(2, battle.Context.SubBattles.Count);
                AppViewModel.Forms.OnFormStateChanged += OnFormStateChanged;
                battle.Context.BackToMainScene();
            });

            // The replay's opener queued the mail, which the main scene opens again.
            _start.WaitFor(() => _mailReopened, "the mail again");
            _start.OnMainThread(() => AppViewModel.Forms.OnFormStateChanged -= OnFormStateChanged);
            Assert.True(_start.ReadUser(u => u.Messages.Repository.GetMessage(RedfieldAttack).Header.IsRead));
            _start.CloseAll();
        }

        private bool _mailReopened;

        private void OnFormStateChanged(IFormState form)
        {
            _mailReopened |= form.Type == FormType.MailForm && form.IsOpened && AppViewModel.CurrentScene == SceneId.Main;
        }

        private static MilitaryReportItemContext Report(long messageId)
        {
            var mail = Form<MailContext>();
            return mail == null ? null : mail.MilitaryReports.Reports.FirstOrDefault(r => r.MessageId.Value == messageId);
        }
    }

    /// <summary>
    /// The replay's splitting of a report's battle (BattleContext.CreateBattleData, with the battle
    /// view's parameters: 5 units a side, 3 against one, 6 half-rounds, a total fatality from 3
    /// losers, half of the losses to a fatality), on the player's main thread as the replay does.
    /// </summary>
    [Collection("Start")]
    public class BattleSplittingTests
    {
        private readonly StartFixture _start;

        public BattleSplittingTests(StartFixture start)
        {
            _start = start;
        }

        private BattleContext Split(bool youAttack, bool youWin, string own, string ownLost, string their, string theirLost, int fatalityChance = 0)
        {
            var context = new BattleContext();
            var report = new BattleResult { TroopsInitial = Troops(own), TroopsLosses = Troops(ownLost), OpponentTroopsInitial = Troops(their), OpponentTroopsLosses = Troops(theirLost) };
            _start.OnMainThread(() => context.CreateBattleData(report, youAttack, youWin, 5, 3, 6, 3, fatalityChance, 0.5f));
            return context;
        }

        // "1:100 2:50": troop type and count
        private static Troops Troops(string counts)
        {
            var troops = new Troops();
            foreach (var pair in counts.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(':')))
                troops.AddTroops(int.Parse(pair[0]), long.Parse(pair[1]));
            return troops;
        }

        private static IEnumerable<BattleContext.BattleUnitConfig> Units(BattleContext context, bool attackers)
        {
            return context.SubBattles.SelectMany(s => attackers ? s.AttackerConfigs : s.DefenderConfigs);
        }

        /// <summary>
        /// Each unit of the smaller side opens a sub-battle and the other side's largest units join
        /// them in turn, at most 3 to one; a side with no troops gives no battle to play.
        /// </summary>
        [Fact]
        public void SmallerSideOpensTheSubBattlesAndTheOtherJoinsInTurn()
        {
            var two = Split(true, true, "1:100 2:50", "", "1:90 2:80 6:70 10:60 3:50", "");
            Assert.Equal(new[] { "1:1,6,3", "2:2,10" }, two.SubBattles.Select(s => s.AttackerConfigs.Single().Id + ":" + string.Join(",", s.DefenderConfigs.Select(u => u.Id))));

            var one = Split(false, true, "1:100 2:80 6:70 10:60 3:50", "", "1:90", "");
            Assert.Equal(new[] { 1, 2, 6 }, one.SubBattles.Single().DefenderConfigs.Select(u => u.Id));

            Assert.Empty(Split(true, true, "1:100", "", "", "").SubBattles);
        }

        /// <summary>
        /// Every loss of the report is spread over the unit's hits (attackers are hit on even
        /// half-rounds, defenders on odd ones) or kept for the end; each hit has an enemy still
        /// there to strike it, and a unit that falls falls on its last hit or at the end: whether
        /// the loser is wiped out, both sides fall in a sub-battle, or the enemy's count is unknown.
        /// </summary>
        [Theory]
        [InlineData(true, true, "1:100 2:40", "1:30 2:40", "1:60 6:25 10:15", "1:60 6:10 10:15")]
        [InlineData(false, true, "2:40", "2:40", "1:60", "1:60")]
        [InlineData(false, false, "1:100", "1:100", "", "1:70 6:5")]
        public void LossesAreSpreadOverHitsThatHaveAStriker(bool youAttack, bool youWin, string own, string ownLost, string their, string theirLost)
        {
            var context = Split(youAttack, youWin, own, ownLost, their, theirLost);
            Assert.NotEmpty(context.SubBattles);
            foreach (var subBattle in context.SubBattles)
                foreach (var attacker in new[] { true, false })
                    foreach (var unit in attacker ? subBattle.AttackerConfigs : subBattle.DefenderConfigs)
                    {
                        var enemies = attacker ? subBattle.DefenderConfigs : subBattle.AttackerConfigs;
                        var hits = Enumerable.Range(0, unit.HalfRounds).Where(h => h % 2 == (attacker ? 0 : 1)).ToList();
                        Assert.Equal(unit.Loses, unit.RoundsLoses.Sum());
                        Assert.All(hits, h => Assert.Contains(enemies, enemy => enemy.HalfRounds > h));
                        Assert.InRange(unit.RoundsLoses.Count - hits.Count, 0, 1);
                        if (unit.Health > 0 && unit.Loses >= unit.Health)
                            Assert.True(hits.Contains(unit.HalfRounds - 1) || unit.RoundsLoses.Count > hits.Count);
                    }
        }

        /// <summary>
        /// A wiped-out loser of 3 units or more falls to one fatality of the winner's first unit,
        /// unless the winner lost a whole unit; another battle may open with a fatality, which
        /// takes half of each loser's losses last and leaves the rest to its hits, but not when a
        /// loser has fewer than 2 losses to share.
        /// </summary>
        [Fact]
        public void FatalitiesTakeTheLosersLosses()
        {
            var total = Split(true, true, "1:150 6:40", "1:10", "1:50 2:30 10:20", "1:50 2:30 10:20");
            Assert.True(total.TotalFatality);
            Assert.True(Units(total, true).First(u => u.Id == 1).Fatality);
            Assert.All(Units(total, false), u => Assert.Equal(new[] { u.Loses }, u.RoundsLoses));
            Assert.False(Split(true, true, "1:150 6:40", "6:40", "1:50 2:30 10:20", "1:50 2:30 10:20").TotalFatality);

            var simple = Split(false, true, "1:100 2:40", "1:30", "1:60 6:25 10:15", "1:60 6:10 10:15", 100);
            Assert.False(simple.TotalFatality);
            Assert.True(Units(simple, false).First(u => u.Id == 1).Fatality);
            Assert.All(Units(simple, true), u => Assert.Equal(u.Loses / 2, u.RoundsLoses.Last()));
            Assert.All(Units(simple, true), u => Assert.True(u.RoundsLoses.Take(u.RoundsLoses.Count - 1).Sum() >= 1));

            Assert.DoesNotContain(Units(Split(false, true, "1:100", "", "1:60 6:25", "1:60 6:1", 100), false), u => u.Fatality);
        }
    }
}
#endif
