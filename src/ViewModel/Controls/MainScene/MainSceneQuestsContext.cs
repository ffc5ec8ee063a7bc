/*
 * Drives the main scene's quest widgets. Refresh rebuilds visibility flags, counters and titles
 * from the user's quest, alliance, VIP and global-event data. It also stores references to the
 * in-progress daily quest with the earliest deadline and to the first-deposit quest.
 * RefreshOnNormalized then turns those references and the event data into countdown text. The
 * click handlers open the matching forms, reading the user only long enough to pick a tab or a
 * building.
 */
using System;
using System.Linq;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Bank;
using Assets.ViewModel.Forms.DailyQuests;
using Assets.ViewModel.Forms.GlobalMission;
using Assets.ViewModel.Forms.PVPQuest;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Forms.Quests;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.Settings;
using Assets.ViewModel.Forms.SideMissions;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.DailyQuests;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.Quests;
using Assets.ViewModel.Base.Forms.Tournaments;

namespace Assets.ViewModel.Controls.MainScene
{
	public class MainSceneQuestsContext : RefreshableContext
	{
		/// <summary>
		/// Quest id whose completion hides the join-alliance button.
		/// </summary>
		private const int JoinAllianceQuestId = 122;
		/// <summary>
		/// Building type id that OnJoinAlliAnceClick looks up in the sector.
		/// </summary>
		private const int EmbassyTypeId = 101;

		/// <summary>
		/// Set in Refresh and read in SetDailyQuestDuration; the UserRef lets the quest be fetched
		/// again from a later user read.
		/// </summary>
		private UserRef<QuestState> _currentQuestState;
		private UserRef<QuestState> _aggressivePackState;

		public readonly StringProperty CompletedQuestsAmount = new StringProperty();
		public readonly IntProperty DailyQuests = new IntProperty();

		public readonly IntProperty AggressivePackIconIndex = new IntProperty();

		public readonly StringProperty RecommendedQuestTitle = new StringProperty();
		public readonly StringProperty CurrentDailyQuestDuration = new StringProperty();
		public readonly StringProperty CurrentGlobalMissionDuration = new StringProperty();
		public readonly StringProperty AggressivePackTimer = new StringProperty();
		public readonly StringProperty GlobalMissionIconUrl = new StringProperty();
		public readonly StringProperty GlobalMissionDuration = new StringProperty();
		public readonly StringProperty PvpQuestDuration = new StringProperty();
		public readonly StringProperty TreasureBoxDuration = new StringProperty();

		public readonly BoolProperty TempQuestsExistance = new BoolProperty();
		public readonly IntProperty QuestBackgroundType = new IntProperty();
		public readonly BoolProperty CompletedDailyQuests = new BoolProperty();
		public readonly BoolProperty DailyQuestsAmountBlockVisibility = new BoolProperty();
		public readonly BoolProperty ShowDailyQuests = new BoolProperty();
		public readonly BoolProperty ShowJoinAllianceButton = new BoolProperty();
		public readonly BoolProperty ShowGlobalMission = new BoolProperty();
		public readonly BoolProperty ShowPvpQuest = new BoolProperty();
		public readonly BoolProperty ShowAggressivePack = new BoolProperty();
		public readonly BoolProperty ShowBraredexIDQuest = new BoolProperty();
		public readonly BoolProperty ShowFBQuest = new BoolProperty();
		public readonly BoolProperty ShowTreasureBox = new BoolProperty();
		public readonly BoolProperty ShowSideMission = new BoolProperty();
		public readonly BoolProperty ShowTournament = new BoolProperty();

		/// <summary>
		/// The way into the running tournaments: one opens its form, several the selector.
		/// </summary>
		public readonly TournamentSectorButtonContext TournamentButton = new TournamentSectorButtonContext();

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Quests.DailyQuestsChanged);
			Subscriber.Enable(user.Quests.StatesChanged);
			Subscriber.Enable(user.Alliance.Missions.OnChanged);

			// Registers for normalization, which RefreshOnNormalized handles to update the
			// countdowns.
			Subscriber.EnableOnNormalized(user); 
			Subscriber.Enable(user.Quests.StatesChanged);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			// SetDailyQuestDuration relies on the references stored by the last Refresh.
			SetDailyQuestDuration(user);
			SetGlobalMissionDuration(user);
			SetPvpQuestDuration(user);
			SetTreasureBoxDuration(user);
		}

		protected override void Refresh(UserReadContext user)
		{
			// Shown while the join-alliance quest is not completed and the level is at least the
			// alliance minimum; with a minimum of 5, level 4 hides it.
			ShowJoinAllianceButton.Set(!user.Quests.CompletedFluentQuests.Contains(JoinAllianceQuestId)
			                  && !(user.Experience.Level < StaticData.Current.AllianceData.MinimumMemberLevel));
			var completedQuestsCount = user.Quests.GetCompletedQuests().Count();
			
		    // The counter type picks the background, and the text shows the completed count.
		    var counterType = QuestsHelper.GetQuestCounterType(user, completedQuestsCount);
		    CompletedQuestsAmount.Set(QuestsHelper.GetQuestCounterText(completedQuestsCount));
			QuestBackgroundType.Set((int)counterType);

			var currentQuest = user.Quests.GetRecommendedQuest();
			var currentQuestTitle = string.Empty;

			if (currentQuest != null)
			{
				// The quest's required scene object, if any, lets the title name that object's
				// type.
				var specialSceneObject = RequiredSceneObjectHelper.GetRequiredSceneObject(user, new UserRef<QuestState>(user, currentQuest));
				var quest = user.Quests[currentQuest.QuestId];

				currentQuestTitle = user.Quests.GetQuestTitle(currentQuest, quest, specialSceneObject == null ? null : specialSceneObject.Type);

				// Static shared state: set to the building and level of the first completion, or
				// null when that completion is not by building. With no recommended quest, the
				// previous value is kept.
				if (currentQuest.Completions != null && currentQuest.Completions[0].ByBuilding != null)
				{
					QuestsUtils.RecommendedQuestParameters = new QuestsUtils.RecommendedQuestBuildingParameters()
						                                         {
							                                         BuildingTypeId = currentQuest.Completions[0].ByBuilding.SotId,
							                                         Level = currentQuest.Completions[0].ByBuilding.Level
						                                         };
				}
				else
					QuestsUtils.RecommendedQuestParameters = null;
			}

			RecommendedQuestTitle.Set(currentQuestTitle);

			var braredexIDQuest = user.Quests.BraredexIdState;
			ShowBraredexIDQuest.Set(braredexIDQuest != null && braredexIDQuest.StateId != QuestStateId.Completed);

			var availableAggressivePackQuest = user.Quests.GetFirstDepositState();
			// Kept for the pack timer; the icon index changes only while the pack is shown.
			_aggressivePackState = new UserRef<QuestState>(user, availableAggressivePackQuest);
			ShowAggressivePack.Set(!_aggressivePackState.IsNull);
			if (ShowAggressivePack.Value)
				AggressivePackIconIndex.Set(AggressivePackHelper.GetAggressivePackIconIndex(availableAggressivePackQuest.PrototypeId));

			if (user.Quests.DailyQuestData != null)
			{
				var quests = user.Quests.GetDailyQuests().ToList();
				int amountDaily = 0;
				int amountAlliance = 0;
				int amountVip = 0;
				var isInAlliance = user.Alliance.UserInAlliance;

				// Only New quests count toward the badge, and quests with no matching description
				// are skipped. Alliance quests count only in an alliance, VIP ones only with an
				// active VIP state. For example, 2 daily, 1 alliance quest outside an alliance and
				// 1 VIP quest with VIP give 3.
				foreach (var quest in quests.Where(q => q.StateId == QuestStateId.New))
				{
					var daily = StaticData.Current.DailyQuestData.QuestDescriptions.SingleOrDefault(q => q.QuestId == quest.PrototypeId - 180000);
					if (daily == null) continue;
					if (daily.Kind == DailyQuestKind.Daily)
						amountDaily++;
					if (daily.Kind == DailyQuestKind.Alliance && isInAlliance)
						amountAlliance++;
					else if (daily.Kind == DailyQuestKind.Vip && user.Vip.ActiveState != null)
						amountVip++;
				}

				DailyQuests.Set(amountDaily + amountAlliance + amountVip);
				// True when at least one daily quest is completed.
				CompletedDailyQuests.Set(quests.Count(q => q.StateId == QuestStateId.Completed) != 0);

				var inProgressQuests = quests.Where(q => q.StateId == QuestStateId.InProgress).ToList();

				// With several in-progress quests, the one with the earliest deadline is kept. A
				// quest with no deadline is never picked, and if the first quest has none it stays
				// chosen. With one quest or none, that quest or null is kept.
				if (inProgressQuests.Count() > 1)
				{
					var minDeadlineQuest = inProgressQuests[0];
					foreach (var quest in inProgressQuests)
					{
						if (quest.TimeDeadline != null && (minDeadlineQuest.TimeDeadline != null && quest.TimeDeadline.Value < minDeadlineQuest.TimeDeadline.Value))
							minDeadlineQuest = quest;
					}

					_currentQuestState = new UserRef<QuestState>(user, minDeadlineQuest);
				}
				else
					_currentQuestState = new UserRef<QuestState>(user, inProgressQuests.FirstOrDefault());

				// Shown whenever daily quest data exists, even when there are no quests.
				ShowDailyQuests.Set(true);
			}
			else
				ShowDailyQuests.Set(false);

			var showGlobalMission = GlobalEventsHelper.CheckIfGlobalStateCanBeShown(user);
			ShowGlobalMission.Set(showGlobalMission);
			if (showGlobalMission)
				GlobalMissionIconUrl.Set(GlobalEventsHelper.GetGlobalMissionBonusIcon(user));

			var fbQuest = user.Quests.FacebookIdState;
			ShowFBQuest.Set(fbQuest != null && fbQuest.StateId != QuestStateId.Completed);

			ShowPvpQuest.Set(PvpQuestHelper.CheckIfPvpQuestCanBeShown(user));

			// && binds before ||, so the block shows when any quest is completed or the badge
			// count is positive.
			DailyQuestsAmountBlockVisibility.Set(CompletedDailyQuests || DailyQuests != null && DailyQuests.Value > 0);
			ShowTreasureBox.Set(GlobalEventsHelper.CheckIfTreasureBoxCanBeShown(user));

			var tournaments = Assets.ViewModel.Base.Common.Misc.TournamentHelper.GetTournamentsToShow(user).ToList();
			// The selector lists the alliance's missions too
			var events = tournaments.Count + user.Alliance.Missions.GetAllianceMissions().Count();
			// One tournament plus one alliance mission gives 2 events, so the selector state with
			// amount 2; one tournament alone gives the simple button. Alliance missions with no
			// tournament leave the button hidden.
			ShowTournament.Set(tournaments.Count > 0);
			if (tournaments.Count > 0)
				TournamentButton.Set(user, new TournamentSectorButtonContext.Params
				{
					State = tournaments[0],
					ButtonState = events > 1 ? TournamentSectorButtonContext.TournamentButtonState.SelectorOnSector : TournamentSectorButtonContext.TournamentButtonState.SimpleButton,
					TournamentsAmount = events,
					AnyCompletedExistance = tournaments.Any(t => t.StateId == QuestStateId.Completed)
				});
		}

		/// <summary>
		/// Builds the pack timer and the daily countdown from the references stored by Refresh.
		/// </summary>
		private void SetDailyQuestDuration(UserReadContext user)
		{
			TimeSpan duration;

			var quest = _currentQuestState.Get(user);
			var aggressivePackQuest = _aggressivePackState.Get(user);

			if (aggressivePackQuest != null && aggressivePackQuest.TimeDeadline != null)
			{
				// Uses server UTC time, unlike the daily countdown below, which uses normalization
				// time. Once the deadline passes, the timer is no longer set and keeps its last
				// text.
				var aggressivePackTimerRemaining = aggressivePackQuest.TimeDeadline.Value - AppModel.ServerTime.UtcNow;
				if (aggressivePackTimerRemaining.TotalSeconds > 0)
				{
					AggressivePackTimer.Set(DateFormatHelper.GetDateTimeString(aggressivePackTimerRemaining, 
						DateFormatModes.Short));
				}
			}
				

			if (quest != null && quest.TimeDeadline != null)
			{
				// A deadline of 18:00 at normalization time 16:30 gives 1:30. At one second or
				// less, the text is cleared and the reference reset, so later calls take the
				// refresh-time branch.
				duration = quest.TimeDeadline.Value - user.Normalization.Time;
				if (duration.TotalSeconds > 1)
					CurrentDailyQuestDuration.Set(DateFormatHelper.GetDateTimeString(duration, DateFormatModes.Short));
				else
				{
					CurrentDailyQuestDuration.Set(string.Empty);
					_currentQuestState.Reset();
				}
			}
			else
			{
				if (user.Quests.DailyQuestData == null) return;
				var lastDate = user.Quests.DailyQuestData.LastRefreshTime;
				// The next refresh is the last refresh plus the static delay; with a last refresh
				// at 08:00 and 24 hours, the countdown shows 12 hours at 20:00.
				var dailyQuestRefreshTime = lastDate.AddHours(StaticData.Current.DailyQuestData.RefreshDelayHours);
				duration = dailyQuestRefreshTime - user.Normalization.Time;
				if(duration.TotalSeconds > 1)
					CurrentDailyQuestDuration.Set(DateFormatHelper.GetDateTimeString(duration, DateFormatModes.Short));
				else
				{
					// Once the refresh time has passed, counts down to the next midnight of
					// normalization time instead; at 22:30 it shows 1:30.
					var timeOfDay = user.Normalization.Time.Date.AddDays(1);
					duration = timeOfDay - user.Normalization.Time;
					CurrentDailyQuestDuration.Set(DateFormatHelper.GetDateTimeString(duration, DateFormatModes.Short));
				}
			}

			var completedDailyQuestsAmount = user.Quests.CheckCompletedDailyQuestsAmount();
			// When the check returns true, the countdown is cleared whichever branch set it above.
			if (completedDailyQuestsAmount) CurrentDailyQuestDuration.Set(string.Empty);
		}

		private void SetGlobalMissionDuration(UserReadContext user)
		{
			if (user.GlobalEvents.GlobalMission == null) return;
			var time = GlobalEventsHelper.GetMissionTime(user);
			// A null or non-positive time gives empty text, so no countdown is shown.
			var durationText = time != null && time.Value.TotalSeconds > 0
				                   ? DateFormatHelper.GetDateTimeString(time.Value, DateFormatModes.ThreeValues, false, false)
				                   : string.Empty;

			GlobalMissionDuration.Set(durationText);
		}

		private void SetPvpQuestDuration(UserReadContext user)
		{
			if (user.GlobalEvents.PvP == null) return;
			var time = PvpQuestHelper.GetMissionTime(user);
			var durationText = time != null && time.Value.TotalSeconds > 0
				                   ? DateFormatHelper.GetDateTimeString(time.Value, DateFormatModes.ThreeValues, false, false)
				                   : string.Empty;

			PvpQuestDuration.Set(durationText);
		}

		private void SetTreasureBoxDuration(UserReadContext user)
		{
			// Skipped only when neither a treasure nor a gift discount exists; either one yields
			// the shared countdown.
			if (user.GlobalEvents.Treasure == null && user.GlobalEvents.GiftDiscount == null) return;
			var time = GlobalEventsHelper.GetTreasureBoxOrGiftDiscountTime(user);
			var durationText = time != null && time.Value.TotalSeconds > 0
				                   ? DateFormatHelper.GetDateTimeString(time.Value, DateFormatModes.ThreeValues, false, false)
				                   : string.Empty;

			TreasureBoxDuration.Set(durationText);
		}

		public void OnQuestsButtonClick()
		{
			AppViewModel.Forms.Open(FormType.QuestsForm, new QuestsContext.State());
		}

		public void OnOpenDailyQuests()
		{
			AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuestsContext.State());
		}

		public void OnOpenGlobalMission()
		{
			QuestState state;
			// The user is read only to take the mission state; the form opens after the read is
			// disposed.
			using (var user = AppModel.ReadUser())
				state = user.GlobalEvents.GlobalMission;

			if (state == null) return;

			// Opens on the mission description while it is in progress, otherwise on the personal tab with its rewards.
			var activeTab = (state.StateId == QuestStateId.InProgress) ? GlobalMissionContext.Tab.Description : GlobalMissionContext.Tab.PersonalInfo;

			AppViewModel.Forms.Open(FormType.GlobalMissionForm, new GlobalMissionContext.State { TabToOpen = activeTab });
		}

		public void OnOpenPvpQuest()
		{
			QuestState state;
			using (var user = AppModel.ReadUser())
				state = user.GlobalEvents.PvP;

			if (state == null) return;

			// Same tab choice as the global mission: the description while in progress, personal
			// info otherwise.
			var activeTab = (state.StateId == QuestStateId.InProgress) ? PvpQuestContext.Tab.Description : PvpQuestContext.Tab.PersonalInfo;

			AppViewModel.Forms.Open(FormType.PvpQuestForm, new PvpQuestContext.State { TabToOpen = activeTab });
		}

		public void OnJoinAlliAnceClick()
		{
			UserRef<SceneObject> embassy;

			// First throws when the sector has no building of the embassy type.
			using (var user = AppModel.ReadUser())
				embassy = new UserRef<SceneObject>(user,
				                                   user.Sector.Buildings.First(o => o.TypeId == EmbassyTypeId));

			AppViewModel.Forms.Open(FormType.EmbassyForm,
			                        new EmbassyContext.State(embassy)
				                        {
					                        TabToOpen = EmbassyContext.Tab.Alliances,
					                        AlliancesTab = AlliancesSubTabsContext.Tab.EnterToAlliance
				                        });
		}

		public void OnBraredexIDQuestClick()
		{
			// Opens Settings on the Profile tab, the same target as OnFBQuestClick.
			AppViewModel.Forms.Open(FormType.SettingsForm,
									new SettingsContext.State
									{
										TabToOpen = SettingsContext.Tab.Profile
									});
		}

		public void OnAggressivePackClick()
		{
			AppViewModel.Forms.Open(FormType.AggressivePackItemsForm, 
			                        new Assets.ViewModel.Base.Forms.AggressivePackItems.AggressivePackFormContext.State {ShowBackButton = true});
		}

		public void OnTreasureBoxOpenHandler()
		{
			AppViewModel.Forms.Open(FormType.TreasureBoxForm, null);
		}

		public void OnFBQuestClick()
		{
			AppViewModel.Forms.Open(FormType.SettingsForm,
									new SettingsContext.State
									{
										TabToOpen = SettingsContext.Tab.Profile
									});
		}

		public void OnSideMissionClick()
		{
			SideMissionContext.Open();
		}
	}
}
