#if WEB_IN_BUILD
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.LoyalityProgram.Commands;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel;
using Assets.ViewModel.Base.Common.Login;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.DailyQuests;
using Assets.ViewModel.Base.Forms.GlobalEvents;
using Assets.ViewModel.Base.Forms.Quests;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.Tournaments;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Controls.Wizard;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.GlobalMission;
using Assets.ViewModel.Forms.News;
using Assets.ViewModel.Forms.PVPQuest;
using Assets.ViewModel.Forms.Settings;
using Assets.ViewModel.Popups;
using Assets.Views.Controls.MainScene.Navigation;
using Assets.Views.Popups;
using Xunit;
using static Assets.Tests.StartFixture;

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
            _start.WaitForMainScene();
            _start.SkipTutorial();
        }

        private static MainSceneQuestsContext TopMenuQuests
        {
            get { return Opened<TopMenuView>().Context.QuestsInfo; }
        }

        private static WizardManager Wizard
        {
            get { return AppViewModel.MainScene.Context.Wizard; }
        }

        /// <summary>
        /// J22: the completed quest's reward is taken from the list: the state is gone and the
        /// resources and experience land on both sides; the experience reaches level 2, whose
        /// popup shows its gift and whose skill point both sides add. A second tap before the list
        /// is rebuilt closes nothing twice.
        /// </summary>
        [Fact]
        public void CompletedQuestRewardLandsOnBothSidesAndTheLevelUpShowsItsGift()
        {
            var money = _start.ReadUser(u => u.Resources.Raw.Money);
            var level = _start.ReadUser(u => u.Experience.Level);
            var servedMoney = _start.Served.Account.Resources.Money;
            var skillPoints = _start.ReadUser(u => u.Skills.Points);
            _start.OnMainThread(() => TopMenuQuests.OnQuestsButtonClick());
            var list = _start.Form<QuestsContext>(FormType.QuestsForm);
            _start.OnMainThread(() =>
            {
                var completed = list.QuestsCollection.First(i => i.IsCompleted.Value && i.QuestPrototypeId.Value == 200302);
                completed.OnClaimReward();
                completed.OnClaimReward();
            });
            _start.WaitFor(() => !_start.Served.QuestData.OpenedStates.Any(s => s.PrototypeId == 200302), "the quest closed on the server");
            _start.WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.LevelUpPopup, "the level-up popup");
            _start.OnMainThread(() =>
            {
                var levelUp = Opened<LevelUpPopup>().Context;
                Assert.Equal("20", levelUp.Gifts.First().Value.Value);
                levelUp.ClosePopup();
            });
            Assert.Null(_start.ReadUser(u => u.Quests.GetStateByPrototype(200302)));
            Assert.Equal(money + 500, _start.ReadUser(u => u.Resources.Raw.Money), 3);
            Assert.Equal(servedMoney + 500, _start.Served.Account.Resources.Money, 3);
            Assert.Equal(level + 1, _start.ReadUser(u => u.Experience.Level));
            Assert.Equal(level + 1, _start.Served.Account.Level);
            Assert.Equal(skillPoints + 1, _start.ReadUser(u => u.Skills.Points));
            Assert.Equal(_start.ReadUser(u => u.Skills.Points), _start.Served.SkillData.SkillPoints);
            _start.CloseAll();
        }

        /// <summary>
        /// A building quest's details, opened from the quests list, offer its go-to, which closes the
        /// forms and moves the sector to the quest's building (the command centre), shown selected.
        /// </summary>
        [Fact]
        public void BuildingQuestsGoToLeadsToItsBuilding()
        {
            _start.OnMainThread(() => TopMenuQuests.OnQuestsButtonClick());
            var list = _start.Form<QuestsContext>(FormType.QuestsForm);
            _start.OnMainThread(() => list.QuestsCollection.First(i => i.QuestPrototypeId.Value == 200301).OnOpenQuestInfo());
            var info = _start.Form<StormfallQuestInfoContext>(FormType.QuestInfoForm);
            _start.WaitFor(() => info.QuestTransfer.Value != null, "the quest's go-to");
            _start.OnMainThread(() =>
            {
                Assert.Equal(QuestsUtils.GetGoToText(QuestsUtils.QuestTargetType.Building), info.QuestTransfer.Value.GoToButtonText.Value);
                info.QuestTransfer.Value.ClickTransfer();
            });
            _start.WaitFor(() => AppViewModel.Forms.CurrentForm == null && Sector.CommandCenter.Context.Value.ShowSelection.Value, "the command centre selected");
            _start.CloseAll();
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
            var daily = _start.Form<DailyQuestsContext>(FormType.DailyQuestsForm);
            var uranium = _start.ReadUser(u => u.Resources.Raw.Uranium);
            Func<string, DailyQuestItemContext> item = title => daily.Items.First(i => i.Title.Value == title);
            _start.OnMainThread(() => item("Escort a convoy").OnStartQuest());
            _start.WaitFor(() => item("Escort a convoy").StateIndex.Value == (int)DailyQuestItemContext.CurrentStateEnum.InProgress, "the quest in progress");
            var started = _start.Served.QuestData.OpenedStates.Single(s => s.PrototypeId == 180002);
            Assert.Equal(30, (started.TimeDeadline.Value - started.TimeStarted.Value).TotalMinutes, 3);
            _start.OnMainThread(() => Assert.False(item("Patrol the sector").StartButtonEnabled.Value));

            var gold = _start.ReadUser(u => u.Resources.Raw.GoldMoney);
            var servedGold = _start.Served.Account.Resources.GoldMoney;
            _start.OnMainThread(() =>
            {
                using (var user = AppModel.ReadUser())
                    new BuyDailyBoostCmd(UserRef.Make(user, user.Quests.GetStateByPrototype(180002))).Execute();
            });
            _start.WaitFor(() => item("Escort a convoy").StateIndex.Value == (int)DailyQuestItemContext.CurrentStateEnum.Completed, "the boosted quest completed");
            Assert.Equal(QuestStateId.Completed, started.StateId);
            Assert.Equal(gold - _start.ReadUser(u => u.Resources.Raw.GoldMoney), servedGold - _start.Served.Account.Resources.GoldMoney, 3);

            _start.OnMainThread(() => item("Escort a convoy").OnGetReward());
            _start.CloseAll();
            _start.WaitFor(() => !_start.Served.QuestData.OpenedStates.Contains(started), "the reward taken");
            Assert.Equal(uranium + 300, _start.ReadUser(u => u.Resources.Raw.Uranium), 3);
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
            var mission = _start.Form<GlobalMissionContext>(FormType.GlobalMissionForm);
            _start.OnMainThread(() => mission.TabIndex.Set((int)GlobalMissionContext.Tab.Ratings));
            _start.WaitFor(() => mission.Ratings.RatingList.Count == 1, "the mission's rating");
            _start.OnMainThread(() =>
            {
                Assert.Equal("120", mission.Ratings.RatingList.Single().Points.Value);
                Assert.Equal("1", mission.Ratings.PlaceInRating.Value);
            });
            _start.CloseAll();

            _start.OnMainThread(() => TopMenuQuests.OnOpenPvpQuest());
            var pvp = _start.Form<PvpQuestContext>(FormType.PvpQuestForm);
            _start.OnMainThread(() => pvp.TabIndex.Set((int)PvpQuestContext.Tab.Ratings));
            _start.WaitFor(() => pvp.Ratings.RatingList.Count == 1, "the PvP rating");
            _start.OnMainThread(() => Assert.Equal("40", pvp.Ratings.RatingList.Single().Points.Value));
            _start.CloseAll();

            Assert.Contains(WizardKindId.GlobalMission, _start.Served.QuestData.WizardData.CompletedWizards);
            Assert.Contains(WizardKindId.PvP, _start.Served.QuestData.WizardData.CompletedWizards);
            _start.OnMainThread(() => TopMenuQuests.OnOpenGlobalMission());
            _start.Form<GlobalMissionContext>(FormType.GlobalMissionForm);
            _start.OnMainThread(() => Assert.NotEqual(WizardType.GlobalMission, Wizard.ActiveWizardType));
            _start.CloseAll();
        }

        /// <summary>
        /// J22 tournaments: the top menu's tournament button shows the running tournament and
        /// opens it; its personal rating holds the player with the points gathered, its alliance
        /// rating the alliances' places; its description's embassy button opens the embassy's
        /// alliances.
        /// </summary>
        [Fact]
        public void TournamentOpensFromItsButtonWithItsRating()
        {
            _start.WaitFor(() => TopMenuQuests.ShowTournament.Value, "the tournament button");
            _start.OnMainThread(() =>
            {
                Assert.Equal("Builders' cup", TopMenuQuests.TournamentButton.Name.Value);
                Assert.Equal(30, TopMenuQuests.TournamentButton.CollectedPoints.Value);
                TopMenuQuests.TournamentButton.OpenTournament();
            });
            var tournament = _start.Form<TournamentContext>(FormType.TournamentForm);
            _start.OnMainThread(() => tournament.Tabs.SelectTab((int)TournamentContext.Tab.PersonalRating));
            var ratings = (TournamentPersonalRatingsContext)tournament.Tabs[(int)TournamentContext.Tab.PersonalRating];
            _start.WaitFor(() => ratings.RatingList.Count == 1, "the tournament's rating");
            _start.OnMainThread(() => Assert.Equal("30", ratings.RatingList.Single().Points.Value));

            _start.OnMainThread(() => tournament.Tabs.SelectTab((int)TournamentContext.Tab.AllianceRating));
            var alliances = (TournamentAllianceRatingsContext)tournament.Tabs[(int)TournamentContext.Tab.AllianceRating];
            _start.WaitFor(() => alliances.RatingList.Count == 1, "the tournament's alliance rating");
            _start.OnMainThread(() =>
            {
                var first = alliances.RatingList.Single();
                Assert.True(first.ShowCup.Value && first.PlaceIndex.Value == 0);
                Assert.Equal("240", first.Points.Value);
                Assert.StartsWith("Iron Wolves", first.AllianceNote.Name.Value);
            });

            // The description's embassy button opens the embassy on its alliances.
            _start.OnMainThread(() => tournament.Tabs.SelectTab((int)TournamentContext.Tab.Description));
            _start.OnMainThread(((TournamentInfoContext)tournament.Tabs[(int)TournamentContext.Tab.Description]).InProgressInfo.Progress.OnOpenEmbassyForm);
            var embassy = _start.Form<EmbassyContext>(FormType.EmbassyForm);
            _start.WaitFor(() => embassy.TabIndex.Value == (int)EmbassyContext.Tab.Alliances, "the embassy's alliances");
            _start.CloseAll();
        }

        /// <summary>
        /// A member of Iron Wolves: the tournament's alliance points bonuses turn its members' tab
        /// on, which lists the alliance's members on the stand-in with their points, best first.
        /// </summary>
        [Fact]
        public void TournamentMembersTabListsTheAlliancesMembersWithTheirPoints()
        {
            _start.AsNewUser(() =>
            {
                _start.JoinOpenAlliance(1);
                // The alliance's mission stands beside the tournament: the button opens the selector.
                _start.WaitFor(() => TopMenuQuests.TournamentButton.TournamentsAmount.Value == 2, "the tournament button's events");
                _start.OnMainThread(() => TopMenuQuests.TournamentButton.OpenTournament());
                GlobalEventSelectorItemContext cup = null;
                _start.WaitFor(() => (cup = Form<TournamentSelectorContext>()?.Tournaments.OfType<GlobalEventTournamentItemContext>().FirstOrDefault()) != null, "the tournament in the selector");
                _start.OnMainThread(cup.Click);
                var tournament = _start.Form<TournamentContext>(FormType.TournamentForm);
                _start.WaitFor(() => tournament.AllianceMembersRankingActivity.Value, "the members' tab");
                _start.OnMainThread(() => tournament.Tabs.SelectTab((int)TournamentContext.Tab.AllianceMembersRating));
                var members = (TournamentAllianceMembersRatingContext)tournament.Tabs[(int)TournamentContext.Tab.AllianceMembersRating];
                // Earlier tests' new users who joined stay members, with no points.
                var served = _start.Server.Methods.AllianceGameData(1).MembershipData.Members;
                Assert.Contains(_start.OnMainThread(() => AppModel.UserId), served.Select(m => m.UserId));
                _start.WaitFor(() => members.Members.Count() == served.Count, "the members' points");
                _start.OnMainThread(() =>
                {
                    var sector = User(u => u.Sector.Name);
                    Assert.Equal(new[] { "Northgate 150", "Ironhold 60", sector + " 30" }, members.Members.Take(3).Select(m => m.Name.Value + " " + m.Points.Value));
                    Assert.Equal(new[] { false, false, true }, members.Members.Take(3).Select(m => m.IsYou.Value));
                    Assert.All(members.Members.Skip(3), m => Assert.Equal("0", m.Points.Value));
                });
                _start.CloseAll();
            });
        }

        /// <summary>
        /// J24 daily loyalty: the bottom menu's loyalty prize is taken (the days' items land on
        /// both sides, the button hides); taken again, the stand-in refuses and nothing changes.
        /// </summary>
        [Fact]
        public void DailyLoyaltyPrizeIsTakenOnce()
        {
            BottomMenuContext menu = null;
            _start.OnMainThread(() => menu = Opened<BottomMenuView>().Context);
            _start.OnMainThread(() => Assert.True(menu.ShowLoyaltyButton.Value));
            Func<int> items = () => _start.ReadUser(u => u.BlackMarket.GetItemsCount(1000) + u.BlackMarket.GetItemsCount(1001));
            var before = items();
            _start.OnMainThread(menu.OnLoyaltyClick);
            _start.WaitFor(() => AppViewModel.Popups.OpenedPopupType == PopupType.LoyaltyPopup, "the loyalty popup");
            _start.OnMainThread(() =>
            {
                var loyalty = Opened<LoyaltyPopup>().Context;
                Assert.Equal(10, loyalty.Second.Count.Value);
                loyalty.OnClick();
            });
            _start.WaitFor(() => !menu.ShowLoyaltyButton.Value, "the prize taken");
            Assert.Equal(before + 2, items());
            Assert.Equal(new[] { false, false }, _start.Served.LoyalityProgramData.DaysWithPrize.Take(2));
            Assert.Equal(2, _start.Served.BlackMarketData.BlackMarketItems.Count(i => (int)i.Id == 1000 || (int)i.Id == 1001));

            Assert.Equal(ErrorCode.LoyalityProgram_UserHasNoPrizes, _start.Refused(error => () => new GiveLoyaltyProgramPrizeCmd().IfError(error).Execute()));
            Assert.Equal(before + 2, items());
            _start.CloseAll();
        }

        /// <summary>
        /// J26 news: the settings' news tab lists the stand-in's announcements; one opens, the next
        /// one follows (the last has no next) and its link opens the warehouse.
        /// </summary>
        [Fact]
        public void NewsListsTheAnnouncementsAndOpensThem()
        {
            _start.OnMainThread(() => AppViewModel.Forms.Open(FormType.SettingsForm, new SettingsContext.State { TabToOpen = SettingsContext.Tab.News }));
            var settings = _start.Form<SettingsContext>(FormType.SettingsForm);
            _start.WaitFor(() => settings.News.NewsList.Count == 2, "the news list");
            _start.OnMainThread(() =>
            {
                Assert.Equal("Welcome, commander", settings.News.NewsList.First().Title.Value);
                settings.News.NewsList.First().OnClick();
            });
            var news = _start.Form<NewsContext>(FormType.NewsForm);
            _start.OnMainThread(() =>
            {
                Assert.Equal("Build up your sector and join the fight.", news.Text.Value);
                Assert.True(news.ShowNext.Value);
                news.OnNext();
            });
            _start.WaitFor(() => news.NewsTitle.Value == "Treasure hunt", "the next announcement");
            _start.OnMainThread(() =>
            {
                Assert.False(news.ShowNext.Value);
                Assert.True(news.ShowGoto.Value);
                news.OnGoto();
            });
            var building = _start.Form<BuildingInfoContext>(FormType.BuildingInfoForm);
            Assert.NotNull(building);
            _start.CloseAll();
        }

        /// <summary>
        /// A tutorial running at a restart is switched off with the main scene it belonged to, so
        /// it closes none of the next session's forms.
        /// </summary>
        [Fact]
        public void TutorialRunningAtARestartIsSwitchedOff()
        {
            var scene = _start.OnMainThread(() =>
            {
                Wizard.ResetWizardManager();
                Wizard.Init();
                return AppViewModel.MainScene.Context;
            });
            _start.WaitFor(() => Wizard.HasAnActiveWizard, "a running tutorial");
            var running = _start.OnMainThread(() => Wizard.ActiveWizard);
            _start.OnMainThread(() => AppViewModel.RestartAndContinue(LoginParams.Default()));
            _start.WaitFor(() => AppViewModel.MainScene.TryGetContext() != scene, "the restart");
            _start.WaitForMainScene();
            Assert.False(running.Enabled);
            _start.CloseAll();
        }

        /// <summary>
        /// J25 the intro tutorial, begun for the new user: its first step points at the mine the
        /// first tutorial quest asks for; the tap opens the mine's info (a second tap on the same
        /// step does nothing), the upgrade there moves it to the boost step, and the boost ends the
        /// construction, which completes the quest on both sides. The quests step opens the list,
        /// the reward step's tap with the claim takes the reward on both sides, and the
        /// recommended-quest and quest-info steps lead to the second quest's building step, where a
        /// restart resumes it (the user signed in before) and its skip leaves the scene usable.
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
            _start.WaitFor(() => Wizard.ActiveWizardType == WizardType.Intro && Wizard.ActiveWizard.Step == WizardStep.SectorBuilding
                && (popup = Opened<WizardPopup>().Context).ShowAssistant.Value, "the first step");
            _start.OnMainThread(() =>
            {
                Assert.Equal(Localizer.Instance.Localize("controls-wizardPopup-startBuild"), popup.Text.Value);
                popup.OnClick();
                popup.OnClick();
            });
            var mine = _start.Form<BuildingInfoContext>(FormType.BuildingInfoForm);
            _start.OnMainThread(() =>
            {
                Assert.Single(AppViewModel.Forms.CurrentChain);
                Assert.Equal(WizardStep.BuildingInfoBoost, Wizard.ActiveWizard.Step);
                mine.BuildingInfo.UpgradeObject.OnActionClick();
            });
            var served = _start.Served.Sector.SectorScene.SceneObjects.Single(o => o.TypeId == 102);
            _start.WaitFor(() => served.ConstructionInfo.ConstructionFinishTime != null, "the upgrade on the server");
            _start.WaitFor(() => popup.ShowAssistant.Value && popup.Text.Value == Localizer.Instance.Localize("controls-wizardPopup-boostBuildFromBuildingInfo"), "the boost step");
            _start.OnMainThread(mine.BuildingInfo.UpgradeObject.OnBoostClick);
            _start.WaitFor(() => Wizard.ActiveWizard.Step == WizardStep.SectorNavigationQuests && popup.ArrowIndex.Value == (int)WizardPopupContext.ArrowType.Right, "the quests step");
            Assert.Equal(QuestStateId.Completed, _start.ReadUser(u => u.Quests.GetStateByPrototype(200101).StateId));
            Assert.Equal(QuestStateId.Completed, _start.Served.QuestData.OpenedStates.Single(s => s.PrototypeId == 200101).StateId);
            Assert.Equal(2, served.ConstructionInfo.Level);

            _start.OnMainThread(popup.OnClick);
            var list = _start.Form<QuestsContext>(FormType.QuestsForm);
            _start.WaitFor(() => Wizard.ActiveWizard.Step == WizardStep.Reward && !popup.ShowAssistant.Value, "the reward step");
            var money = _start.ReadUser(u => u.Resources.Raw.Money);
            var servedMoney = _start.Served.Account.Resources.Money;
            _start.OnMainThread(() =>
            {
                popup.OnClick();
                list.QuestsCollection.First(i => i.QuestPrototypeId.Value == 200101).OnClaimReward();
            });
            _start.WaitFor(() => Wizard.ActiveWizard.Step == WizardStep.PreRecommendedQuest && popup.ShowAssistant.Value, "the recommended quest's step");
            Assert.Equal(money + 1000, _start.ReadUser(u => u.Resources.Raw.Money), 3);
            _start.OnMainThread(popup.OnClick);
            _start.WaitFor(() => Wizard.ActiveWizard.Step == WizardStep.QuestInfo && !popup.ShowAssistant.Value, "the quest info step");
            _start.OnMainThread(popup.OnClick);
            // The list closed: the claims it gathered are sent.
            _start.WaitFor(() => Wizard.ActiveWizard.Step == WizardStep.SectorBuilding && AppViewModel.Forms.CurrentForm == null, "the second quest's building step");
            _start.WaitFor(() => _start.Served.QuestData.OpenedStates.All(s => s.PrototypeId != 200101), "the reward on the server");
            Assert.Equal(servedMoney + 1000, _start.Served.Account.Resources.Money, 3);

            // A restart here resumes the intro at the second quest's building step, with its skip.
            var scene = _start.OnMainThread(() => AppViewModel.MainScene.Context);
            _start.OnMainThread(() => AppViewModel.RestartAndContinue(LoginParams.Default()));
            _start.WaitFor(() => AppViewModel.MainScene.TryGetContext() != scene, "the restart");
            _start.WaitForMainScene();
            Assert.NotNull(_start.ReadUser(u => u.Experience.PrevSignInTime));
            _start.WaitFor(() => Wizard.ActiveWizardType == WizardType.Intro && Wizard.ActiveWizard.Step == WizardStep.SectorBuilding
                && (popup = Opened<WizardPopup>().Context).ShowSkipButton.Value, "the resumed step");
            _start.OnMainThread(popup.SkipVizard);
            _start.WaitFor(() => AppViewModel.Popups.OpenedPopupType == null, "the tutorial skipped");
            _start.OnMainThread(() => TopMenuQuests.OnQuestsButtonClick());
            _start.Form<QuestsContext>(FormType.QuestsForm);
            _start.CloseAll();
        }
    }
}
#endif
