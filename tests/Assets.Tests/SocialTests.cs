#if WEB_IN_BUILD
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Base.Gameplay.Messages;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.AutoRefresh;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.AllianceBroadcastMessage;
using Assets.ViewModel.Base.Forms.AllianceCity;
using Assets.ViewModel.Base.Forms.AllianceMission;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.ViewModel.Base.Forms.GlobalEvents;
using Assets.ViewModel.Base.Forms.Tournaments;
using Assets.ViewModel.Base.Forms.Embassy.Members;
using Assets.ViewModel.Base.Forms.RanksPermissions;
using Assets.ViewModel.Base.Forms.SelectAvatar;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Controls.MainScene;
using Assets.ViewModel.Forms.AllianceDescription;
using Assets.ViewModel.Forms.AllianceSettings;
using Assets.ViewModel.Forms.Chat;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy.EmbassyItems;
using Assets.ViewModel.Popups.GlobalMap;
using Assets.ViewModel.Base.Forms.UserInfo;
using Assets.ViewModel.Forms.UserInfo;
using Assets.ViewModel.Forms.MailBlackList;
using Assets.ViewModel.Forms.MailDialog;
using Assets.ViewModel.Forms.MailForm;
using Assets.ViewModel.Forms.Ratings;
using Assets.ViewModel.Stormfall.Forms.Embassy;
using Assets.ViewModel.Popups;
using Assets.Views.Base.Popups;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.Views.Base.Popups.GlobalMap;
using Assets.Views.Controls.MainScene.Navigation;
using Xunit;
using static Assets.Tests.StartFixture;
using ChatTab = Assets.ViewModel.Forms.Chat.ChatTab;
using GlobalMapSectorMenuPopup = Assets.Views.Popups.GlobalMap.GlobalMapSectorMenuPopup;
using MissingGoldMoneyPopup = Assets.Views.Popups.MissingGoldMoneyPopup;
using PurchaseConfirmationPopup = Assets.Views.Popups.PurchaseConfirmationPopup;

namespace Assets.Tests
{
    /// <summary>
    /// The social jobs as a user taps through them in the running program, against the stand-in's
    /// other users, alliance, mail, chat and ratings.
    /// </summary>
    [Collection("Start")]
    public class SocialTests
    {
        // The stand-in's other users (ServerData.json)
        private const long Northgate = 2;
        private const long Ironhold = 3;
        private const long Redfield = 4;
        private const long Wolves = 1;
        private const long Academy = 2;
        private const AllianceAchievementTypeId DrillMasters = AllianceAchievementTypeId.TroopsTrained;

        private readonly StartFixture _start;

        public SocialTests(StartFixture start)
        {
            _start = start;
        }

        /// <summary>
        /// J17: the own profile shows the user; a taken name is refused with other names to pick
        /// and keeps the rename item, a free one spends it; another user's profile loads that
        /// user's note; choosing the avatar already worn sends nothing, another is worn, and its
        /// command brings the contact note made on the other user to the stand-in.
        /// </summary>
        [Fact]
        public void ProfileRenameAvatarAndContactNote()
        {
            string name = null, rate = null;
            string ownName = _start.ReadUser(u => u.Sector.Name);
            int items = _start.OnMainThread(() => ItemCount(BlackMarketItemId.ItemRenameSector));
            _start.OnMainThread(() =>
            {
                AppViewModel.Forms.OpenSync(FormType.UserInfoForm, new UserInfoContext.State { UserId = AppModel.UserId });
                var profile = Form<UserInfoContext>();
                name = profile.Name.Value;
                rate = profile.CleanMoneySpeed.Value;
                profile.OnChangeName();
            });
            Assert.Equal(ownName, name);
            Assert.False(string.IsNullOrEmpty(rate), "the profile's mining rates");

            ChangeNameContext rename = null;
            _start.WaitFor(() => (rename = Form<ChangeNameFormContext>()?.ChangeName) != null, "the rename form");
            _start.OnMainThread(() =>
            {
                rename.NewName.Set("Northgate");
                rename.OnUseItem();
            });
            _start.WaitFor(() => rename.IsAlreadyUsed.Value && !rename.ChangingInProgress.Value, "the taken name");
            Assert.Contains("Northgate1", rename.AvailableVariants.Value);
            _start.OnMainThread(() => Assert.Equal(items, ItemCount(BlackMarketItemId.ItemRenameSector)));

            string newName = "Rename" + DateTime.UtcNow.Ticks % 100000;
            _start.OnMainThread(() =>
            {
                rename.NewName.Set(newName);
                rename.OnUseItem();
            });
            _start.WaitFor(() => AppViewModel.Forms.CurrentForm == null, "the rename to finish");
            _start.OnMainThread(() =>
            {
                Assert.Equal(items - 1, ItemCount(BlackMarketItemId.ItemRenameSector));
                AppViewModel.Alerts.CloseAllPopups();
            });
            Assert.Equal(newName, _start.Served.Sector.Name);

            // Another user's card, in the mail's list of dialogs: the profile and a contact note
            var card = OpenDialogs().First(d => d.UserNote.UserId == Redfield).UserNote;
            _start.OnMainThread(card.OnAvatarClick);
            _start.WaitFor(() => Form<UserInfoContext>()?.Name.Value == "Redfield", "the other user's profile");
            _start.OnMainThread(card.OnNoteAddClick);
            ContactsNoteContext note = null;
            _start.WaitFor(() => (note = Opened<ContactsNotePopup>()?.Context) != null, "the contact note");
            _start.OnMainThread(() =>
            {
                note.Comment.Set("  trades titanite ");
                note.OnSubmit();
                AppViewModel.Forms.CloseSync();
            });

            // The avatar: the one worn is refused at once, another is worn (its command carries
            // the contact note)
            SelectAvatarContext avatars = null;
            string worn = _start.Served.Sector.Avatar;
            _start.OnMainThread(() => AppViewModel.Forms.OpenSync(FormType.SelectAvatarForm));
            _start.WaitFor(() => (avatars = Form<SelectAvatarFormContext>()?.Context) != null && avatars.Avatars.Count > 0, "the avatars");
            _start.OnMainThread(() =>
            {
                avatars.Avatars.First(a => a.SpriteIndex.Value.ToString() == worn).OnClick();
                avatars.OnUseItem();
            });
            _start.WaitFor(() => Opened<AlertPopup>() != null, "the already-worn message");
            var other = avatars.Avatars.First(a => a.SpriteIndex.Value.ToString() != worn).SpriteIndex.Value.ToString();
            _start.OnMainThread(() =>
            {
                Assert.Equal(worn, _start.Served.Sector.Avatar);
                AppViewModel.Alerts.CloseAllPopups();
                avatars.Avatars.First(a => a.SpriteIndex.Value.ToString() == other).OnClick();
                avatars.OnUseItem();
            });
            _start.WaitFor(() => _start.Served.Sector.Avatar == other && AppViewModel.Forms.CurrentForm == null, "the new avatar");
            var favorite = _start.Served.KnownUsersData.FavoriteUsers.Single(f => f.UserId == Redfield);
            Assert.Equal("trades titanite", favorite.Comment);
            _start.CloseAll();
        }

        /// <summary>
        /// J20: in a dialog of the mail, a message of spaces is not sent and a real one reaches the
        /// stand-in's mail of the user; blacklisting the other user takes the dialog off the list,
        /// and taking the user off the blacklist brings it back.
        /// </summary>
        [Fact]
        public void MailDialogMessageAndBlackList()
        {
            var dialog = OpenDialogs().First(d => d.UserNote.UserId == Ironhold);
            MailDialogContext chat = null;
            _start.OnMainThread(dialog.OpenDialogWithIndex);
            _start.WaitFor(() => (chat = Form<MailDialogContext>()) != null && chat.TargetUser.UserId == Ironhold, "the dialog");
            var mail = _start.Served.MessageData.Messages;
            int sent = mail.Count;
            int shown = chat.DialogMessages.Count;
            _start.OnMainThread(() =>
            {
                chat.TextMessageToSend.Set("   ");
                chat.SendMessegeToTargetUser();
            });
            _start.OnMainThread(() =>
            {
                Assert.Equal(sent, mail.Count);
                // Mail filed at the stand-in since the last refresh has moved its ids on.
                _start.Served.MessageData.NextMesssageId += 5;
                chat.TextMessageToSend.Set("Count me in");
                chat.SendMessegeToTargetUser();
            });
            _start.WaitFor(() => chat.DialogMessages.Count == shown + 1, "the message in the dialog");
            Assert.Equal("Count me in", mail.Last().Body.Text);
            Assert.Equal(Ironhold, mail.Last().Body.UserIdTo);
            Assert.Equal(mail.Last().Header.Id, _start.ReadUser(u => u.Messages.Messages.Last().Header.Id));

            _start.OnMainThread(chat.AddTargetUserToBlackList);
            _start.WaitFor(() => Opened<AlertPopup>() != null, "the blacklist question");
            _start.OnMainThread(() => Opened<AlertPopup>().Context.FirstButtonClickCallback());
            _start.WaitFor(() => Form<MailDialogContext>() == null, "the dialog to close");
            Assert.Contains(Ironhold, _start.Served.MessageData.BlackList);
            Assert.DoesNotContain(OpenDialogs(), d => d.UserNote.UserId == Ironhold);

            BlackListItemContext blocked = null;
            _start.OnMainThread(() => Form<MailContext>().ShowBlackList());
            _start.WaitFor(() => (blocked = Form<MailBlackListContext>()?.BlackList.FirstOrDefault(b => b.UserNote.UserId == Ironhold)) != null, "the blacklist");
            _start.OnMainThread(blocked.RemoveFromBlackList);
            _start.WaitFor(() => !_start.Served.MessageData.BlackList.Contains(Ironhold), "the user off the blacklist");
            _start.CloseAll();
        }

        /// <summary>
        /// J18: in the user's alliance (created from the embassy when the user has none) the
        /// members show the user as leader; a setting and a rank's permission are saved at the
        /// stand-in; a broadcast without text is not sent, one with text counts against the
        /// leader's daily limit.
        /// </summary>
        [Fact]
        public void AllianceMembersSettingsRankAndBroadcast()
        {
            long allianceId = _start.EnsureAlliance();
            var served = _start.Server.Methods.AllianceGameData(allianceId);

            EmbassyContext embassy = null;
            _start.OnMainThread(() => Menu().OnShowAllianceClick());
            _start.WaitFor(() => (embassy = Form<EmbassyContext>()) != null && embassy.TabIndex.Value == (int)EmbassyContext.Tab.AllianceInfo, "the alliance's info");
            _start.OnMainThread(embassy.AllianceInfoTab.OnMembersOpen);
            _start.WaitFor(() => Form<AllianceMembersContext>()?.Members.List.Any(m => m.UserId == AppModel.UserId) == true, "the members");

            // A setting: the alliance's description
            string description = "Tested " + DateTime.UtcNow.Ticks;
            var settings = OpenSettings();
            _start.OnMainThread(() =>
            {
                settings.DescriptionText.Set(description);
                settings.SaveSettings();
            });
            _start.WaitFor(() => served.AppearanceData.ExtendedDescription == description, "the saved setting");
            // Saved, the settings go back to the embassy (else the ranks opened now would close)
            _start.WaitFor(() => Form<AllianceSettingsContext>() == null, "the settings to close");

            // A rank: the recruits' right to see the statistics
            var wasAllowed = served.PermissionData.PermissionByRank[AllianceMemberRankId.Recruit] & AlliancePermissionType.Statistics;
            RanksPermissionsContext ranks = null;
            _start.OnMainThread(settings.SetMembersCredentials);
            _start.WaitFor(() => (ranks = Form<RanksPermissionsContext>()) != null && ranks.PermissionsItems.List.Any(), "the ranks");
            _start.OnMainThread(() =>
            {
                ranks.PermissionsItems.List.First(r => r.RankId.Value == (int)AllianceMemberRankId.Recruit)
                    .Permissions.List.First(p => p.Type == AlliancePermissionType.Statistics).OnClick();
                ranks.SaveChanges();
            });
            _start.WaitFor(() => (served.PermissionData.PermissionByRank[AllianceMemberRankId.Recruit] & AlliancePermissionType.Statistics) != wasAllowed
                && Form<RanksPermissionsContext>() == null, "the saved rank");

            // A broadcast to the recruits (nothing opens the recipients' popup: opened here as an
            // opener would)
            int broadcasts = served.MessageData == null ? 0 : served.MessageData.LeaderDailyMessagesSent;
            AllianceBroadcastMessageContext broadcast = null;
            _start.OnMainThread(() =>
            {
                AppViewModel.Forms.CloseSync();
                AppViewModel.Popups.OpenSync(PopupType.AllianceMessageRecipientsPopup, new AllianceMessageRecipientsContext.State(1));
                Opened<Assets.Views.Base.Popups.AllianceMessageRecipientsPopup>().Context.OnWrite();
            });
            _start.WaitFor(() => (broadcast = Form<AllianceBroadcastMessageContext>()) != null, "the broadcast form");
            _start.OnMainThread(broadcast.OnSend);
            _start.OnMainThread(() =>
            {
                Assert.Equal(broadcasts, served.MessageData == null ? 0 : served.MessageData.LeaderDailyMessagesSent);
                broadcast.TextMessageToSend.Set("Muster at the embassy");
                broadcast.OnSend();
            });
            _start.WaitFor(() => served.MessageData != null && served.MessageData.LeaderDailyMessagesSent == broadcasts + 1, "the broadcast");
            _start.CloseAll();
        }

        /// <summary>
        /// J19: the user's alliance shows no emitters yet; another alliance, opened from the
        /// alliances' rating, is visited, refuses a join request from a user who is in an alliance
        /// and shows its two towers, whose notes its visit loaded.
        /// </summary>
        [Fact]
        public void AllianceEmittersAndJoinRefusal()
        {
            _start.EnsureAlliance();
            EmbassyContext embassy = null;
            _start.OnMainThread(() => Menu().OnShowAllianceClick());
            _start.WaitFor(() => (embassy = Form<EmbassyContext>()) != null && embassy.TabIndex.Value == (int)EmbassyContext.Tab.AllianceInfo, "the alliance's info");
            _start.OnMainThread(embassy.AllianceInfoTab.OnEmittersOpen);
            _start.WaitFor(() => Form<StormfallAllianceEmittersContext>()?.ShowNewbieInfo.Value == true, "the alliance's emitters");

            // The stand-in's alliance, from the rating of alliances in the embassy
            RatingItemContext wolves = null;
            _start.OnMainThread(() => Menu().OnShowAllianceClick());
            _start.WaitFor(() => (embassy = Form<EmbassyContext>()) != null, "the embassy");
            _start.OnMainThread(() => embassy.TabIndex.Set((int)EmbassyContext.Tab.Alliances));
            _start.WaitFor(() => (wolves = embassy.Alliances.DefaultAlliances.RatingItems.FirstOrDefault(r => r.AllianceNote.AllianceId == Wolves)) != null, "the alliances' rating");
            _start.OnMainThread(wolves.OnClick);
            AllianceDescriptionContex description = null;
            _start.WaitFor(() => (description = Form<AllianceDescriptionContex>()) != null && description.AllianceInfoControl.AllianceInfoHeader.AllianceName.Value == "Iron Wolves", "the visited alliance");
            var members = _start.Server.Methods.AllianceGameData(Wolves).MembershipData.Members.Count;
            _start.OnMainThread(description.OnSendRequest);
            _start.WaitFor(() => Opened<AlertPopup>() != null, "the refused join request");
            Assert.Equal(members, _start.Server.Methods.AllianceGameData(Wolves).MembershipData.Members.Count);
            _start.OnMainThread(() =>
            {
                AppViewModel.ErrorAlerts.CloseAllPopups();
                description.AllianceInfoControl.OnEmittersOpen();
            });
            _start.WaitFor(() => Form<StormfallAllianceEmittersContext>()?.ShowList.Value == true
                && Form<StormfallAllianceEmittersContext>().Emitters.Count == 2, "the other alliance's emitters");
            _start.CloseAll();
        }

        /// <summary>
        /// J19: a new user joins the stand-in's alliance from the alliances' search; the embassy's
        /// city item and the map's city menu open the alliance's city on its technologies, and the
        /// tournament button opens the list of the tournament and the alliance's mission, whose
        /// item opens the mission's form. The account found is signed in again at the end.
        /// </summary>
        [Fact]
        public void JoinedAllianceCityAndMission()
        {
            _start.AsNewUser(() =>
            {
                _start.JoinOpenAlliance(Wolves);
                _start.WaitFor(() => User(u => u.Alliance.City.HasAllianceCity), "the alliance's city");

                // The embassy's city item
                AllianceCityShortInfoContext item = null;
                _start.OnMainThread(() => Menu().OnShowAllianceClick());
                _start.WaitFor(() => (item = Form<EmbassyContext>()?.AllianceInfoTab.AllianceCityInfo)?.ShowAllianceCity.Value == true, "the embassy's city");
                _start.OnMainThread(item.OnClick);
                AssertCityForm();

                // The map's city menu
                _start.OnMainThread(() => Menu().OnGoToMapClick());
                _start.WaitFor(() => AppViewModel.MainScene.Context.GlobalMap.AllianceCities.Contexts.Any(), "the city on the map");
                _start.OnMainThread(() => AppViewModel.MainScene.Context.GlobalMap.AllianceCities.Contexts.Single().OpenMenu());
                _start.WaitFor(() => Opened<GlobalMapAllianceCityMenuPopup>() != null, "the city's menu");
                _start.OnMainThread(() => Opened<GlobalMapAllianceCityMenuPopup>().Context.OnInCityClicked());
                AssertCityForm();

                // The tournament button: the tournament and the mission
                var button = _start.OnMainThread(() => Opened<TopMenuView>().Context.QuestsInfo.TournamentButton);
                _start.WaitFor(() => button.TournamentsAmount.Value == 2, "the tournament button's events");
                _start.OnMainThread(button.OpenTournament);
                GlobalEventSelectorItemContext mission = null;
                _start.WaitFor(() => Form<TournamentSelectorContext>()?.Tournaments.Count == 2
                    && (mission = Form<TournamentSelectorContext>().Tournaments.FirstOrDefault(t => t is GlobalEventAllianceMissionItemContext)) != null, "the events");
                _start.OnMainThread(mission.Click);
                _start.WaitFor(() => Form<AllianceMissionContext>()?.TabIndex.Value == (int)AllianceMissionContext.Tab.MissionInfo, "the mission's form");
                _start.CloseAll();
            });
        }

        /// <summary>
        /// A new game's user creates an alliance and, in its settings, buys room for more members:
        /// the price leaves the user on both sides and the stand-in's alliance takes the limit;
        /// bought again before the program knows it, the stand-in refuses and the price comes
        /// back. The settings' save brings the limit to the program; the next room costs more gold
        /// than is left, and the program's mini-bank answers instead of a send.
        /// </summary>
        [Fact]
        public void LeaderExtendsTheMembersLimit()
        {
            _start.AsNewUser(() =>
            {
                var served = _start.Server.Methods.AllianceGameData(_start.EnsureAlliance("Extended " + DateTime.UtcNow.Ticks % 100000));
                double gold = _start.Served.Account.Resources.GoldMoney;
                var settings = OpenSettings();
                Action buy = () =>
                {
                    _start.OnMainThread(settings.IncreaseMembersCapacity);
                    _start.WaitFor(() => Opened<PurchaseConfirmationPopup>() != null, "the price");
                    _start.OnMainThread(() => Opened<PurchaseConfirmationPopup>().Context.OnClick());
                };
                Func<double> ownGold = () => _start.ReadUser(u => u.Resources.Raw.GoldMoney);
                _start.WaitFor(() => settings.MembersMaxCurrent.Value == "20", "the limit in the settings");
                buy();
                _start.WaitFor(() => AppViewModel.Alerts.OpenedPopupType == PopupType.AlertPopup, "the bought room's message");
                _start.OnMainThread(() => AppViewModel.Alerts.CloseAllPopups());
                Assert.Equal(30, served.MembershipData.MembersLimit);
                Assert.Equal(gold - 200, _start.Served.Account.Resources.GoldMoney);
                Assert.Equal(gold - 200, ownGold());

                buy();
                _start.WaitFor(() => AppViewModel.ErrorAlerts.OpenedPopupType == PopupType.AlertPopup, "the refused second room");
                _start.WaitForEdits();
                Assert.Equal(gold - 200, _start.Served.Account.Resources.GoldMoney);
                Assert.Equal(gold - 200, ownGold());

                _start.OnMainThread(() =>
                {
                    AppViewModel.ErrorAlerts.CloseAllPopups();
                    settings.SaveSettings();
                });
                _start.WaitFor(() => User(u => u.Alliance.Membership.MembersLimit) == 30, "the limit in the program");
                // The save's answer goes back from the settings; opened again before it, they would be closed.
                _start.WaitFor(() => Form<AllianceSettingsContext>() == null, "the settings saved");
                settings = OpenSettings();
                _start.WaitFor(() => settings.MembersMaxCurrent.Value == "30", "the new limit in the settings");
                buy();
                _start.WaitFor(() => Opened<MissingGoldMoneyPopup>() != null, "the mini-bank");
                Assert.Equal(30, served.MembershipData.MembersLimit);
                Assert.Equal(gold - 200, _start.Served.Account.Resources.GoldMoney);
            });
        }

        /// <summary>
        /// The leader (the user's own alliance) taps another user's sector on the map and invites
        /// the user: the invitation is on both sides. The menu opened again offers no invitation.
        /// </summary>
        [Fact]
        public void LeaderInvitesAnotherUserOnce()
        {
            var served = _start.Server.Methods.AllianceGameData(_start.EnsureAlliance());
            Func<GlobalMapSectorMenuContext> openMenu = () =>
            {
                var map = _start.OnMainThread(() =>
                {
                    Menu().OnGoToMapClick();
                    return AppViewModel.MainScene.Context.GlobalMap;
                });
                _start.WaitFor(() => map.Sectors.Contexts.Any(s => s.NoteId == Northgate), "the other user's sector");
                _start.OnMainThread(() => map.Sectors.Contexts.First(s => s.NoteId == Northgate).OpenMenu());
                GlobalMapSectorMenuContext menu = null;
                _start.WaitFor(() => (menu = Opened<GlobalMapSectorMenuPopup>()?.Context) != null && menu.User.UserId == Northgate && menu.IviteToAlliance.Value, "the sector's menu");
                return menu;
            };
            var first = openMenu();
            Assert.True(first.EnableInvitationButton.Value);
            _start.OnMainThread(first.OnInviteUserClick);
            _start.WaitFor(() => User(u => u.Alliance.Membership.Invitations.Any(i => i.UserId == Northgate)), "the invitation in the program");
            Assert.Contains(served.MembershipData.InvitationsSent, i => i.UserId == Northgate && i.InviterUserId == _start.OnMainThread(() => AppModel.UserId));

            Assert.False(openMenu().EnableInvitationButton.Value);
            _start.CloseAll();
        }

        /// <summary>
        /// A new game's user finds the data's academy among the alliances to join and enters it:
        /// the stand-in takes the user in as a trainee and lowers the room, and the user's next
        /// reply brings the membership to the program, which loads the alliance: the embassy then
        /// shows it.
        /// </summary>
        [Fact]
        public void UserJoinsTheAcademyAsTrainee()
        {
            _start.AsNewUser(() =>
            {
                RatingItemContext academy = null;
                _start.OnMainThread(() => Menu().OnShowAllianceClick());
                _start.WaitFor(() => (academy = Form<EmbassyContext>()?.Alliances.AlliancesSubTabs.EnterImmediatelyTab.Alliances
                    .FirstOrDefault(r => r.AllianceNote.AllianceId == Academy)) != null, "the academy among the alliances to join");
                Assert.True(academy.AllianceNote.ShowJoinAllianceButton.Value);
                var served = _start.Server.Methods.AllianceGameData(Academy);
                int room = served.AcademyData.CurrentCapacity;
                _start.OnMainThread(academy.AllianceNote.OnEnterImmediately);
                _start.WaitFor(() => _start.Served.AllianceData.AllianceId == Academy, "the trainee at the stand-in");
                Assert.Equal(AllianceMemberRankId.Trainee, _start.Served.AllianceData.RankId);
                Assert.Equal(room - 1, served.AcademyData.CurrentCapacity);

                // The user's next reply, as the user's thread sends it on its period
                _start.OnMainThread(() => new AutoRefreshCmd().Execute());
                _start.WaitFor(() => User(u => u.Alliance.UserAllianceId == Academy && u.Alliance.UserRankId == AllianceMemberRankId.Trainee), "the trainee in the program");
                _start.CloseAll();
                _start.OnMainThread(() => Menu().OnShowAllianceClick());
                _start.WaitFor(() => Form<EmbassyContext>()?.TabIndex.Value == (int)EmbassyContext.Tab.AllianceInfo
                    && Form<EmbassyContext>().AllianceInfoTab.AllianceInfoHeader.AllianceName.Value == "Red Academy", "the academy in the embassy");
            });
        }

        /// <summary>
        /// A new game's user joins the stand-in's alliance; the embassy's tile of the achievement
        /// the alliance has reached marks the user's bonus, its popup's reward button takes it:
        /// the skill points are given on both sides and the button goes off.
        /// </summary>
        [Fact]
        public void MemberTakesAnAchievementBonus()
        {
            _start.AsNewUser(() =>
            {
                _start.JoinOpenAlliance(Wolves);
                AchieveItemContext tile = null;
                _start.OnMainThread(() => Menu().OnShowAllianceClick());
                _start.WaitFor(() => (tile = Form<EmbassyContext>()?.AllianceInfoTab.Achievements.FirstOrDefault(a => a.TypeId.Value == (int)DrillMasters)) != null
                    && tile.HasUserBonus.Value, "the achievement's tile");
                int points = _start.Served.SkillData.SkillPoints;
                AllianceAchievementPopupContext popup = null;
                _start.OnMainThread(tile.OnCliCk);
                _start.WaitFor(() => (popup = Opened<AllianceAchievementPopup>()?.Context) != null && popup.ShowRewardButton.Value, "the reward button");
                _start.OnMainThread(popup.GetReward);
                _start.WaitFor(() => !popup.ShowRewardButton.Value && User(u => u.Skills.Points) == points + 2, "the bonus in the program");
                Assert.Equal(points + 2, _start.Served.SkillData.SkillPoints);
                Assert.Equal(1, _start.Served.StatsData.AllianceAchievements.Single(a => a.TypeId == DrillMasters).BonusAppliedLevel);
                Assert.False(tile.HasUserBonus.Value);
            });
        }

        /// <summary>
        /// The city form open on the data's city, whose technology shows its level.
        /// </summary>
        private void AssertCityForm()
        {
            AllianceCityInfoContext city = null;
            _start.WaitFor(() => (city = Form<AllianceCityInfoContext>()) != null && city.AllianceCityInfoTabContext.Name.Value == "Wolfhold", "the alliance city");
            _start.OnMainThread(() => city.Tabs.Index = (int)AllianceCityInfoContext.Tab.Technologies);
            _start.WaitFor(() => city.AllianceCityTechnologiesTabContext.Technologies.List.Any(t => t.Level.Value == 2), "the city's technologies");
            _start.CloseAll();
        }

        /// <summary>
        /// Bottom menu → the leader's embassy → its settings.
        /// </summary>
        private AllianceSettingsContext OpenSettings()
        {
            AllianceSettingsContext settings = null;
            _start.OnMainThread(() => Menu().OnShowAllianceClick());
            _start.WaitFor(() => Form<EmbassyContext>()?.ShowSettings.Value == true, "the leader's embassy");
            _start.OnMainThread(() => Form<EmbassyContext>().OpenSettings());
            _start.WaitFor(() => (settings = Form<AllianceSettingsContext>()) != null, "the settings");
            return settings;
        }

        /// <summary>
        /// J21: in the chat a message of spaces is not sent; a message in the global and one in the
        /// alliance tab reach the stand-in's rooms and come back with the rooms' next load.
        /// </summary>
        [Fact]
        public void GlobalAndAllianceChat()
        {
            _start.EnsureAlliance();
            ChatContext chat = null;
            _start.OnMainThread(() => Menu().OnShowChatClick());
            _start.WaitFor(() => (chat = Form<ChatContext>()) != null && chat.IsAllianceChatExist.Value, "the chat");

            string global = "Radio check " + DateTime.UtcNow.Ticks, alliance = "Wolves, muster " + DateTime.UtcNow.Ticks;
            _start.OnMainThread(() =>
            {
                chat.TabIndex.Set((int)ChatTab.Global);
                chat.Message.Set("   ");
                chat.SendMessageCallback();
                Assert.Equal(string.Empty, chat.Message.Value);
                chat.Message.Set(global);
                chat.SendMessageCallback();
            });
            _start.WaitFor(() => chat.Message.Value == string.Empty, "the global message to be sent");
            _start.OnMainThread(() =>
            {
                chat.TabIndex.Set((int)ChatTab.Alliance);
                chat.Message.Set(alliance);
                chat.SendMessageCallback();
            });
            _start.WaitFor(() => chat.Message.Value == string.Empty, "the alliance message to be sent");

            // The rooms' next load, as the user's thread sends it on its period
            _start.OnMainThread(() => new AutoRefreshCmd().Execute());
            _start.WaitFor(() => chat.GlobalChatMessages.Any(m => m.Message.Value == global)
                && chat.AllianceChatMessages.Any(m => m.Message.Value == alliance), "the messages in the rooms");
            _start.CloseAll();
        }

        /// <summary>
        /// J23: the attackers' rating lists the stand-in's users and the user at its place; asking
        /// for a page past the end adds nothing; the user's own ratings give the same place.
        /// </summary>
        [Fact]
        public void RatingsWithTheUsersOwnPlace()
        {
            RatingsContext ratings = null;
            RatingItemContext own = null;
            _start.OnMainThread(() => Menu().OnShowRatingClick());
            _start.WaitFor(() => (ratings = Form<RatingsContext>()) != null
                && (own = ratings.PersonalRatings.RatingItems.FirstOrDefault(r => r.UserNote.UserId == AppModel.UserId)) != null, "the rating");
            var listed = ratings.PersonalRatings.RatingItems.Select(r => r.UserNote.SectorName.Value).ToArray();
            Assert.Equal(new[] { "Northgate", "Ironhold", "Redfield" }, listed.Take(3));
            Assert.Equal("4", own.PlaceNumber.Value);

            _start.OnMainThread(() => ratings.PersonalRatings.LastScrollPosition.Set(50));
            _start.WaitFor(() => !ratings.PersonalRatings.ShowOverlay.Value, "the page past the end");
            Assert.Equal(listed.Length, ratings.PersonalRatings.RatingItems.Count);

            _start.OnMainThread(ratings.PersonalRatings.ShowMyRating);
            _start.WaitFor(() => Form<OwnRatingContext>() != null && AppModel.Ratings[AppModel.UserId, RatingPeriod.AllTime] != null, "the user's own ratings");
            Assert.Equal(4, AppModel.Ratings[AppModel.UserId, RatingPeriod.AllTime].AttackerRating.Place);
            _start.CloseAll();
        }

        /// <summary>
        /// Opens the mail on its dialogs and returns the dialogs listed.
        /// </summary>
        private DialogsListItem[] OpenDialogs()
        {
            DialogsListItem[] dialogs = null;
            // As the bottom menu opens the mail (on the reports), then the tab of the dialogs
            _start.OnMainThread(() =>
            {
                AppViewModel.Forms.OpenSync(FormType.MailForm, new MailContext.State { Tab = MailContext.Tabs.MilitaryReports });
                Form<MailContext>().TabIndex.Set((int)MailContext.Tabs.Mail);
            });
            _start.WaitFor(() => (dialogs = Form<MailContext>().Dialogs.Dialogs.ToArray()).Length > 0, "the mail's dialogs");
            return dialogs;
        }

        private static int ItemCount(BlackMarketItemId id)
        {
            return User(u => u.BlackMarket.GetItemsCount((int)id));
        }

        /// <summary>
        /// The mailbox groups: the user's own battle report that references another user is a
        /// report, another user's battle is collaboration.
        /// </summary>
        [Fact]
        public void OwnBattleReportReferencingAnotherUserIsAReport()
        {
            _start.OnMainThread(() =>
            {
                Func<long, int> group = attacker => new ElvesUnityMessageTraits().GetGroupId(new Message
                {
                    Header = new MessageHeader { RefUserId = Northgate },
                    Body = new MessageBody { TypeId = MessageTypeId.BattleResult, BattleResult = new BattleResult { AttackerUserId = attacker, DefenderUserId = Redfield } }
                });
                Assert.Equal(1, group(AppModel.UserId));
                Assert.Equal(3, group(Northgate));
            });
        }
    }
}
#endif
