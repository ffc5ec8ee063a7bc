#if WEB_IN_BUILD
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Model;
using Assets.Model.Base.Gameplay.Troops;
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
            _start.OnMainThread(() => Opened<BottomMenuView, BottomMenuContext>().OnShowMailClick());
            Until(() => (empty = Report(EmptySectorRobbery)) != null && (attack = Report(RedfieldAttack)) != null, "the reports");
            Assert.False(empty.BattleCaBeShow.Value);
            Assert.True(attack.BattleCaBeShow.Value);

            _start.OnMainThread(empty.ShowDetails);
            Until(() => Form<BattleResultContext>() != null, "the battle result");
            Assert.Equal(SceneId.Main, AppViewModel.CurrentScene);
            _start.OnMainThread(() => AppViewModel.Forms.CloseSync());

            _start.OnMainThread(attack.OnShowBattle);
            BattleController battle = null;
            var finished = false;
            Until(() => AppViewModel.CurrentScene == SceneId.BattleGround
                && (battle = UnityEngine.Object.FindObjectOfType<BattleController>()) != null, "the battle scene");
            _start.OnMainThread(() => battle.OnBattleFinished += () => finished = true);
            Until(() => finished, "the battle to end", 30);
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
            Until(() => _mailReopened, "the mail again", 20);
            _start.OnMainThread(() =>
            {
                AppViewModel.Forms.OnFormStateChanged -= OnFormStateChanged;
                using (var user = AppModel.ReadUser())
                    Assert.True(user.Messages.Repository.GetMessage(RedfieldAttack).Header.IsRead);
                AppViewModel.Forms.CloseSync();
            });
        }

        private bool _mailReopened;

        private void OnFormStateChanged(IFormState form)
        {
            _mailReopened |= form.Type == FormType.MailForm && form.IsOpened && AppViewModel.CurrentScene == SceneId.Main;
        }

        private MilitaryReportItemContext Report(long messageId)
        {
            var mail = Form<MailContext>();
            return mail == null ? null : mail.MilitaryReports.Reports.FirstOrDefault(r => r.MessageId.Value == messageId);
        }

        private static T Form<T>() where T : class, Assets.ViewModel.Common.Contextes.Core.IContext, new()
        {
            var form = AppViewModel.Forms.CurrentForm as BaseView<T>;
            return form == null ? null : form.Context;
        }

        private static T Opened<TView, T>() where TView : BaseView<T> where T : class, Assets.ViewModel.Common.Contextes.Core.IContext, new()
        {
            return UnityEngine.Object.FindObjectOfType<TView>().Context;
        }

        /// <summary>
        /// Polls the condition in the player's frames until it holds.
        /// </summary>
        private void Until(Func<bool> condition, string what, int seconds = 10)
        {
            var done = false;
            for (var end = DateTime.UtcNow.AddSeconds(seconds); !done && DateTime.UtcNow < end;)
            {
                _start.OnMainThread(() => done = condition());
                if (!done)
                    Thread.Sleep(50);
            }
            Assert.True(done, "waited in vain for " + what);
        }
    }
}
#endif
