#if WEB_IN_BUILD
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Assets.Model;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.LoyalityProgram.Commands;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Network.GameServer;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.DailyQuests;
using Assets.ViewModel.Base.Forms.Quests;
using Assets.ViewModel.Base.Forms.Tournaments;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Controls.Wizard;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.GlobalMission;
using Assets.ViewModel.Forms.News;
using Assets.ViewModel.Forms.PVPQuest;
using Assets.ViewModel.Forms.Settings;
using Assets.ViewModel.Forms.TreasureBox;
using Assets.ViewModel.Popups;
using Assets.Views.Common;
using Assets.Views.Controls.MainScene.Navigation;
using Assets.Views.Popups;
using Xunit;
using Object = UnityEngine.Object;

namespace Assets.Tests
{
    /// <summary>
    /// Quests, daily quests, events, level-up, loyalty, treasure box, the intro tutorial and news
    /// as a user taps them in the running start, against the stand-in's copy of the user.
    /// </summary>
    [Collection("Start")]
    public class QuestsTests
    {
        private readonly StartFixture _start;

        /// <summary>
        /// The main scene has started its tutorial manager, which watches the screens opened; the
        /// intro tutorial it began is skipped, as a user can (its own test starts it again).
        /// </summary>
        public QuestsTests(StartFixture start)
        {
            _start = start;
            WaitFor(() => Wizard.Initialized, "the tutorial manager");
            _start.OnMainThread(() => Wizard.SkipWizard());
        }

        private void WaitFor(Func<bool> done, string what)
        {
            for (var i = 0; i < 200; i++)
            {
                var ok = false;
                _start.OnMainThread(() => ok = done());
                if (ok)
                    return;
                Thread.Sleep(50);
            }
            Assert.Fail("timed out waiting for " + what);
        }

        private T Read<T>(Func<UserReadContext, T> read)
        {
            T value = default(T);
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                    value = read(user);
            });
            return value;
        }

        /// <summary>
        /// The context of the form on top once it is the one asked for.
        /// </summary>
        private TContext Form<TContext>(FormType type) where TContext : IContext, new()
        {
            TContext context = default(TContext);
            WaitFor(() => AppViewModel.Forms.CurrentForm != null && AppViewModel.Forms.CurrentForm.Type == type
                && (context = ((BaseView<TContext>)AppViewModel.Forms.CurrentForm).Context) != null, type.ToString());
            return context;
        }

        /// <summary>
        /// The command's fault code; the program's error alert it brings is closed.
        /// </summary>
        private ErrorCode Refused(Func<Action<IGameCmd>, Action> send)
        {
            var refused = new TaskCompletionSource<ErrorCode>();
            _start.OnMainThread(send(c => refused.TrySetResult(c.Response.FaultDto.ErrorCode)));
            Assert.True(refused.Task.Wait(TimeSpan.FromSeconds(10)));
            WaitFor(() => AppViewModel.ErrorAlerts.OpenedPopupType == PopupType.AlertPopup, "the error alert");
            _start.OnMainThread(() => AppViewModel.ErrorAlerts.CloseAllPopups());
            return refused.Task.Result;
        }

        private static MainSceneQuestsContext TopMenuQuests
        {
            get { return Object.FindObjectOfType<TopMenuView>().Context.QuestsInfo; }
        }

        private static WizardManager Wizard
        {
            get { return AppViewModel.MainScene.Context.Wizard; }
        }

        private UserGameData Served
        {
            get { return _start.Server.Methods.UserGameData; }
        }

        /// <summary>
        /// J22: the completed quest's reward is taken from the list: the state is gone and the
        /// resources and experience land on both sides; the experience reaches level 2, whose
        /// popup shows its gift. A second tap before the list is rebuilt closes nothing twice.
        /// </summary>
        [Fact]
        public void CompletedQuestRewardLandsOnBothSidesAndTheLevelUpShowsItsGift()
        {
            var money = Read(u => u.Resources.Raw.Money);
            var level = Read(u => u.Experience.Level);
            var servedMoney = Served.Account.Resources.Money;
            _start.OnMainThread(() => TopMenuQuests.OnQuestsButtonClick());
            var list = Form<QuestsContext>(FormType.QuestsForm);
            _start.OnMainThread(() =>
            {
                var completed = list.QuestsCollection.First(i => i.IsCompleted.Value && i.QuestPrototypeId.Value == 200302);
                completed.OnClaimReward();
                completed.OnClaimReward();
            });
            WaitFor(() => !Served.QuestData.OpenedStates.Any(s => s.PrototypeId == 200302), "the quest closed on the server");
            WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.LevelUpPopup, "the level-up popup");
            _start.OnMainThread(() =>
            {
                var levelUp = Object.FindObjectOfType<LevelUpPopup>().Context;
                Assert.Equal("20", levelUp.Gifts.First().Value.Value);
                levelUp.ClosePopup();
            });
            Assert.Null(Read(u => u.Quests.GetStateByPrototype(200302)));
            Assert.Equal(money + 500, Read(u => u.Resources.Raw.Money), 3);
            Assert.Equal(servedMoney + 500, Served.Account.Resources.Money, 3);
            Assert.Equal(level + 1, Read(u => u.Experience.Level));
            Assert.Equal(level + 1, Served.Account.Level);
            CloseAll();
        }

        /// <summary>
        /// J22 daily quests: a daily quest starts (the stand-in times it) and the others cannot start
        /// while it runs; a gold boost ends it on both sides, the price paid on both, and its
        /// reward is taken when the list closes.
        /// </summary>
        [Fact]
        public void DailyQuestStartsAndEndsWithItsBoost()
        {
            _start.OnMainThread(() => TopMenuQuests.OnOpenDailyQuests());
            var daily = Form<DailyQuestsContext>(FormType.DailyQuestsForm);
            var uranium = Read(u => u.Resources.Raw.Uranium);
            Func<string, DailyQuestItemContext> item = title => daily.Items.First(i => i.Title.Value == title);
            _start.OnMainThread(() => item("Escort a convoy").OnStartQuest());
            WaitFor(() => item("Escort a convoy").StateIndex.Value == (int)DailyQuestItemContext.CurrentStateEnum.InProgress, "the quest in progress");
            var started = Served.QuestData.OpenedStates.Single(s => s.PrototypeId == 180002);
            Assert.Equal(30, (started.TimeDeadline.Value - started.TimeStarted.Value).TotalMinutes, 3);
            _start.OnMainThread(() => Assert.False(item("Patrol the sector").StartButtonEnabled.Value));

            var gold = Read(u => u.Resources.Raw.GoldMoney);
            var servedGold = Served.Account.Resources.GoldMoney;
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                    new BuyDailyBoostCmd(UserRef.Make(user, user.Quests.GetStateByPrototype(180002))).Execute();
            });
            WaitFor(() => item("Escort a convoy").StateIndex.Value == (int)DailyQuestItemContext.CurrentStateEnum.Completed, "the boosted quest completed");
            Assert.Equal(QuestStateId.Completed, started.StateId);
            Assert.Equal(gold - Read(u => u.Resources.Raw.GoldMoney), servedGold - Served.Account.Resources.GoldMoney, 3);

            _start.OnMainThread(() => item("Escort a convoy").OnGetReward());
            CloseAll();
            WaitFor(() => !Served.QuestData.OpenedStates.Contains(started), "the reward taken");
            Assert.Equal(uranium + 300, Read(u => u.Resources.Raw.Uranium), 3);
        }

        /// <summary>
        /// J22 events: the global mission and the PvP quest open from the top menu with their
        /// ratings (the player, with the points the stand-in holds, in the player's league); each
        /// first visit's tutorial is recorded on the server and does not start again.
        /// </summary>
        [Fact]
        public void GlobalMissionAndPvpQuestOpenWithTheirRatings()
        {
            _start.OnMainThread(() => TopMenuQuests.OnOpenGlobalMission());
            var mission = Form<GlobalMissionContext>(FormType.GlobalMissionForm);
            _start.OnMainThread(() => mission.TabIndex.Set((int)GlobalMissionContext.Tab.Ratings));
            WaitFor(() => mission.Ratings.RatingList.Count == 1, "the mission's rating");
            _start.OnMainThread(() =>
            {
                Assert.Equal("120", mission.Ratings.RatingList.Single().Points.Value);
                Assert.Equal("1", mission.Ratings.PlaceInRating.Value);
            });
            CloseAll();

            _start.OnMainThread(() => TopMenuQuests.OnOpenPvpQuest());
            var pvp = Form<PvpQuestContext>(FormType.PvpQuestForm);
            _start.OnMainThread(() => pvp.TabIndex.Set((int)PvpQuestContext.Tab.Ratings));
            WaitFor(() => pvp.Ratings.RatingList.Count == 1, "the PvP rating");
            _start.OnMainThread(() => Assert.Equal("40", pvp.Ratings.RatingList.Single().Points.Value));
            CloseAll();

            Assert.Contains(WizardKindId.GlobalMission, Served.QuestData.WizardData.CompletedWizards);
            Assert.Contains(WizardKindId.PvP, Served.QuestData.WizardData.CompletedWizards);
            _start.OnMainThread(() => TopMenuQuests.OnOpenGlobalMission());
            Form<GlobalMissionContext>(FormType.GlobalMissionForm);
            _start.OnMainThread(() => Assert.NotEqual(WizardType.GlobalMission, Wizard.ActiveWizardType));
            CloseAll();
        }

        /// <summary>
        /// J22 tournaments: the top menu's tournament button shows the running tournament and
        /// opens it; its personal rating holds the player with the points gathered.
        /// </summary>
        [Fact]
        public void TournamentOpensFromItsButtonWithItsRating()
        {
            WaitFor(() => TopMenuQuests.ShowTournament.Value, "the tournament button");
            _start.OnMainThread(() =>
            {
                Assert.Equal("Builders' cup", TopMenuQuests.TournamentButton.Name.Value);
                Assert.Equal(30, TopMenuQuests.TournamentButton.CollectedPoints.Value);
                TopMenuQuests.TournamentButton.OpenTournament();
            });
            var tournament = Form<TournamentContext>(FormType.TournamentForm);
            _start.OnMainThread(() => tournament.Tabs.SelectTab((int)TournamentContext.Tab.PersonalRating));
            var ratings = (TournamentPersonalRatingsContext)tournament.Tabs[(int)TournamentContext.Tab.PersonalRating];
            WaitFor(() => ratings.RatingList.Count == 1, "the tournament's rating");
            _start.OnMainThread(() => Assert.Equal("30", ratings.RatingList.Single().Points.Value));
            CloseAll();
        }

        /// <summary>
        /// J24 daily loyalty: the bottom menu's loyalty prize is taken (the days' items land on
        /// both sides, the button hides); taken again, the stand-in refuses and nothing changes.
        /// </summary>
        [Fact]
        public void DailyLoyaltyPrizeIsTakenOnce()
        {
            BottomMenuContext menu = null;
            _start.OnMainThread(() => menu = Object.FindObjectOfType<BottomMenuView>().Context);
            _start.OnMainThread(() => Assert.True(menu.ShowLoyaltyButton.Value));
            Func<int> items = () => Read(u => u.BlackMarket.GetItemsCount(1000) + u.BlackMarket.GetItemsCount(1001));
            var before = items();
            _start.OnMainThread(menu.OnLoyaltyClick);
            WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.LoyaltyPopup, "the loyalty popup");
            _start.OnMainThread(() =>
            {
                var loyalty = Object.FindObjectOfType<LoyaltyPopup>().Context;
                Assert.Equal(10, loyalty.Second.Count.Value);
                loyalty.OnClick();
            });
            WaitFor(() => !menu.ShowLoyaltyButton.Value, "the prize taken");
            Assert.Equal(before + 2, items());
            Assert.Equal(new[] { false, false }, Served.LoyalityProgramData.DaysWithPrize.Take(2));
            Assert.Equal(2, Served.BlackMarketData.BlackMarketItems.Count(i => (int)i.Id == 1000 || (int)i.Id == 1001));

            Assert.Equal(ErrorCode.LoyalityProgram_UserHasNoPrizes, Refused(error => () => new GiveLoyaltyProgramPrizeCmd().IfError(error).Execute()));
            Assert.Equal(before + 2, items());
            CloseAll();
        }

        /// <summary>
        /// J26 news: the settings' news tab lists the stand-in's announcements; one opens, the next
        /// one follows (the last has no next) and its link opens the warehouse.
        /// </summary>
        [Fact]
        public void NewsListsTheAnnouncementsAndOpensThem()
        {
            _start.OnMainThread(() => AppViewModel.Forms.Open(FormType.SettingsForm, new SettingsContext.State { TabToOpen = SettingsContext.Tab.News }));
            var settings = Form<SettingsContext>(FormType.SettingsForm);
            WaitFor(() => settings.News.NewsList.Count == 2, "the news list");
            _start.OnMainThread(() =>
            {
                Assert.Equal("Welcome, commander", settings.News.NewsList.First().Title.Value);
                settings.News.NewsList.First().OnClick();
            });
            var news = Form<NewsContext>(FormType.NewsForm);
            _start.OnMainThread(() =>
            {
                Assert.Equal("Build up your sector and join the fight.", news.Text.Value);
                Assert.True(news.ShowNext.Value);
                news.OnNext();
            });
            WaitFor(() => news.NewsTitle.Value == "Treasure hunt", "the next announcement");
            _start.OnMainThread(() =>
            {
                Assert.False(news.ShowNext.Value);
                Assert.True(news.ShowGoto.Value);
                news.OnGoto();
            });
            var building = Form<BuildingInfoContext>(FormType.BuildingInfoForm);
            Assert.NotNull(building);
            CloseAll();
        }

        /// <summary>
        /// J24 treasure box: while the stand-in's treasure hunt runs, the bank button opens the box;
        /// a ball is played: the prize lands on both sides and the hunt is over for the user; a
        /// second play is refused.
        /// </summary>
        [Fact]
        public void TreasureBoxIsPlayedOnce()
        {
            WaitFor(() => TopMenuQuests.ShowTreasureBox.Value, "the treasure hunt");
            var gold = Read(u => u.Resources.Raw.GoldMoney);
            var servedGold = Served.Account.Resources.GoldMoney;
            _start.OnMainThread(() => new HeaderResourcesContext().OnBank());
            var box = Form<TreasureBoxContext>(FormType.TreasureBoxForm);
            _start.OnMainThread(() => box.MagicBalls[1].OnMagicBallClickHandler());
            WaitFor(() => !TopMenuQuests.ShowTreasureBox.Value, "the event over");
            Assert.Equal(gold + 25, Read(u => u.Resources.Raw.GoldMoney), 3);
            Assert.Equal(servedGold + 25, Served.Account.Resources.GoldMoney, 3);

            Assert.Equal(ErrorCode.Treasure_InvalidBoxRequest, Refused(error => () => new OpenTreasureBoxCmd(1, 300004).IfError(error).Execute()));
            CloseAll();
        }

        /// <summary>
        /// J25 the intro tutorial, begun for the new user: its first step points at the mine the
        /// first tutorial quest asks for; the tap opens the mine's info (a second tap on the same
        /// step does nothing), the upgrade there moves it to the boost step, and the boost ends the
        /// construction, which completes the quest on both sides. The quests step opens the list,
        /// the reward step's tap with the claim takes the reward on both sides, and the
        /// recommended-quest and quest-info steps lead to the second quest's building step.
        /// </summary>
        [Fact]
        public void IntroTutorialShowsItsStepsAndAdvancesAsTheUserDoesWhatTheyAsk()
        {
            _start.OnMainThread(() =>
            {
                Wizard.ResetWizardManager();
                Wizard.Init();
            });
            WizardPopupContext popup = null;
            WaitFor(() => Wizard.ActiveWizardType == WizardType.Intro && Wizard.ActiveWizard.Step == WizardStep.SectorBuilding
                && (popup = Object.FindObjectOfType<WizardPopup>().Context).ShowAssistant.Value, "the first step");
            _start.OnMainThread(() =>
            {
                Assert.Equal(Localizer.Instance.Localize("controls-wizardPopup-startBuild"), popup.Text.Value);
                popup.OnClick();
                popup.OnClick();
            });
            var mine = Form<BuildingInfoContext>(FormType.BuildingInfoForm);
            _start.OnMainThread(() =>
            {
                Assert.Single(AppViewModel.Forms.CurrentChain);
                Assert.Equal(WizardStep.BuildingInfoBoost, Wizard.ActiveWizard.Step);
                mine.BuildingInfo.UpgradeObject.OnActionClick();
            });
            var served = Served.Sector.SectorScene.SceneObjects.Single(o => o.TypeId == 102);
            WaitFor(() => served.ConstructionInfo.ConstructionFinishTime != null, "the upgrade on the server");
            WaitFor(() => popup.ShowAssistant.Value && popup.Text.Value == Localizer.Instance.Localize("controls-wizardPopup-boostBuildFromBuildingInfo"), "the boost step");
            _start.OnMainThread(mine.BuildingInfo.UpgradeObject.OnBoostClick);
            WaitFor(() => Wizard.ActiveWizard.Step == WizardStep.SectorNavigationQuests && popup.ArrowIndex.Value == (int)WizardPopupContext.ArrowType.Right, "the quests step");
            Assert.Equal(QuestStateId.Completed, Read(u => u.Quests.GetStateByPrototype(200101).StateId));
            Assert.Equal(QuestStateId.Completed, Served.QuestData.OpenedStates.Single(s => s.PrototypeId == 200101).StateId);
            Assert.Equal(2, served.ConstructionInfo.Level);

            _start.OnMainThread(popup.OnClick);
            var list = Form<QuestsContext>(FormType.QuestsForm);
            WaitFor(() => Wizard.ActiveWizard.Step == WizardStep.Reward && !popup.ShowAssistant.Value, "the reward step");
            var money = Read(u => u.Resources.Raw.Money);
            var servedMoney = Served.Account.Resources.Money;
            _start.OnMainThread(() =>
            {
                popup.OnClick();
                list.QuestsCollection.First(i => i.QuestPrototypeId.Value == 200101).OnClaimReward();
            });
            WaitFor(() => Wizard.ActiveWizard.Step == WizardStep.PreRecommendedQuest && popup.ShowAssistant.Value, "the recommended quest's step");
            Assert.Equal(money + 1000, Read(u => u.Resources.Raw.Money), 3);
            _start.OnMainThread(popup.OnClick);
            WaitFor(() => Wizard.ActiveWizard.Step == WizardStep.QuestInfo && !popup.ShowAssistant.Value, "the quest info step");
            _start.OnMainThread(popup.OnClick);
            // The list closed: the claims it gathered are sent.
            WaitFor(() => Wizard.ActiveWizard.Step == WizardStep.SectorBuilding && AppViewModel.Forms.CurrentForm == null, "the second quest's building step");
            WaitFor(() => Served.QuestData.OpenedStates.All(s => s.PrototypeId != 200101), "the reward on the server");
            Assert.Equal(servedMoney + 1000, Served.Account.Resources.Money, 3);
            CloseAll();
        }

        /// <summary>
        /// The tutorials the screens start stay out of the way; the program is left with no form
        /// or popup open.
        /// </summary>
        private void CloseAll()
        {
            _start.OnMainThread(() =>
            {
                Wizard.SkipWizard();
                AppViewModel.Forms.CloseSync();
                AppViewModel.Alerts.CloseAllPopups();
                AppViewModel.Popups.CloseAllPopups();
            });
        }
    }
}
#endif
