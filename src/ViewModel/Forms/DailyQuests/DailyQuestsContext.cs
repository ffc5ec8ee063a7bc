/*
 * Backs the daily quests form, which shows personal, alliance and VIP quests on three tabs.
 * Changing TabIndex runs SetTab. SetTab checks alliance membership or VIP status before it calls
 * LoadQuests, and if the check fails it opens a dialog that restores the previous tab and can open
 * the embassy or black market form. LoadQuests rebuilds Items for one kind and counts new,
 * in-progress and completed quests of every kind for the tab badges and progress flags. Item
 * events for started, completed and collected quests adjust these values or reload the list, and
 * RefreshOnNormalized keeps the refresh timer text current.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Vip;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Forms.DailyQuests
{
	public class DailyQuestsContext : FormContext<DailyQuestsContext.State>
	{
		public class State
		{
			/// <summary>
			/// Picks the tab shown when the form subscribes; Subscribe turns it into TabIndex as
			/// the kind's numeric value minus one.
			/// </summary>
			public DailyQuestKind Type = DailyQuestKind.Daily;	
		}

		/// <summary>
		/// Holds only the items of the kind last loaded, while the counters and completion flags
		/// below cover all kinds.
		/// </summary>
		public readonly Collection<DailyQuestItemContext> Items = new Collection<DailyQuestItemContext>();
		public readonly IntProperty TabIndex = new IntProperty();
		public readonly StringProperty Time = new StringProperty();
		public readonly StringProperty TimerTitle = new StringProperty();
		public readonly BoolProperty VipsEnabled = new BoolProperty();
		public readonly StringProperty VipTitle = new StringProperty();
		public readonly BoolProperty CompletedPersonalQuests = new BoolProperty();
		public readonly BoolProperty CompletedCommonQuests = new BoolProperty();
		public readonly BoolProperty CompletedVipQuests = new BoolProperty();
		public readonly BoolProperty ShowPersonalQuestProgress = new BoolProperty();
		public readonly BoolProperty ShowCommonQuestProgress = new BoolProperty();
		public readonly BoolProperty ShowVipQuestProgress = new BoolProperty();
		public readonly BoolProperty NoDailyQuests = new BoolProperty();
		/// <summary>
		/// Count of quests still in the New state for each kind, shown on the tabs; OnQuestStarted
		/// lowers it at once before a reload recounts it.
		/// </summary>
		public readonly IntProperty PersonalQuestsCount = new IntProperty();
		public readonly IntProperty CommonQuestsCount = new IntProperty();
		public readonly IntProperty VipQuestsCount = new IntProperty();
		/// <summary>
		/// Set while items are built, once an in-progress quest of the loaded kind is met, so items
		/// built after it get a disabled start button; LoadQuests clears it again at its end.
		/// </summary>
		private bool _someQuestInProgress;
		/// <summary>
		/// True when the model has neither daily quest states nor daily quest data; the list and
		/// the timer texts are then left as they were.
		/// </summary>
		private bool _noQuests;
		/// <summary>
		/// The last tab that LoadQuests actually loaded; both refusal dialogs switch back to it.
		/// </summary>
		private int _prevTabIndex;
		/// <summary>
		/// Reference to the first building of type 101 in the user's sector, passed to the embassy
		/// form when a player without an alliance picks the alliance tab.
		/// </summary>
		private UserRef<SceneObject> _embassyFormRef;

		protected override void Initialize(UserReadContext user)
		{
			TitleText.Set(Localizer.Instance.Localize("forms-dailyQuestsForm-formTitle"));
			// Every TabIndex change runs SetTab, including the resets made by the refusal dialogs.
			TabIndex.OnChange += SetTab;
			var embassyBuilding = user.Sector.GetBuildingsByType(101).FirstOrDefault();
			_embassyFormRef = new UserRef<SceneObject>(user, embassyBuilding);
			VipsEnabled.Set(VipWrapper.VipFeatureEnabled(user));
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Quests.DailyQuestsChanged);
			Subscriber.Enable<QuestState>(user.Quests.QuestStateChanged);
			Subscriber.EnableOnNormalized(user);
			// Tab 0 is personal, 1 alliance and 2 VIP, matching the switch in SetTab.
			TabIndex.Set((int)CurrentState.Type - 1);
		}

		private void SetTab()
		{
			AppViewModel.MainScene.Context.Wizard.Utils.CheckDailyQuestsTabs((DailyQuestKind)TabIndex.Value + 1);
			switch (TabIndex.Value)
			{
				case 0: // personal
					using (var user = AppModel.ReadUser())
						LoadQuests(user, DailyQuestKind.Daily);
					break;
				case 1: // alliance
					using (var user = AppModel.ReadUser())
						TryShowAllianceTab(user);
					break;
				case 2: // vip
					// With VIP disabled the VIP tab loads nothing, and the method returns before
					// VipTitle is updated.
					if (VipsEnabled == false)
						return;
					using (var user = AppModel.ReadUser())
						TryShowVipTab(user);
					break;
			}
			var dailyQuestKind = (DailyQuestKind)TabIndex.Value + 1;
			VipTitle.Set(GetVipTitle(dailyQuestKind));
		}

		protected override void Refresh(UserReadContext user)
		{
			// The kind is derived from TabIndex, so a refresh reloads whichever tab is showing.
			var dailyQuestKind = (DailyQuestKind)TabIndex.Value + 1;
			LoadQuests(user, dailyQuestKind);
			VipTitle.Set(GetVipTitle(dailyQuestKind));
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			// Without any quests the timer keeps its previous texts.
			if (_noQuests) return;
			var timeToText = string.Empty;
			// Once the completed-quest limit is reached, the title shows the limit message and
			// Time is set to an empty string.
			var questsLimitReached = user.Quests.CheckCompletedDailyQuestsAmount();
			var titleText =
				questsLimitReached ?
					Localizer.Instance.Localize("forms-dailyQuestsForm-completedQuestsLimitReached") :
					Localizer.Instance.Localize("forms-dailyQuestsForm-timeDurationText");

			if (questsLimitReached == false)
			{
				var dailyQuestData = user.Quests.DailyQuestData;
				var delta = TimeSpan.Zero;
				// Time left is the last refresh plus RefreshDelayHours minus the normalized time;
				// with a refresh at 10:00, a 24 hour delay and a time of 20:00 the same day, delta
				// is 14 hours.
				if (dailyQuestData != null)
					delta = dailyQuestData.LastRefreshTime.AddHours(StaticData.Current.DailyQuestData.RefreshDelayHours) - user.Normalization.Time;

				if (delta.TotalSeconds > 0)
					timeToText = DateFormatHelper.GetDateTimeString(delta, DateFormatModes.Full, true);
				else {
					// If that moment has passed or there is no data, the timer counts down to the
					// next midnight of the normalized time instead; at 20:00 that is 4 hours.
					var dateTime = user.Normalization.Time.Date.AddDays(1);
					delta = dateTime - user.Normalization.Time;
					timeToText = DateFormatHelper.GetDateTimeString(delta, DateFormatModes.Full, true);
				}
			}
			Time.Set(timeToText);
			TimerTitle.Set(titleText);
		}

		private void TryShowVipTab(UserReadContext user)
		{
			// An active VIP state loads the VIP quests; otherwise a dialog offers the black
			// market.
			if (user.Vip.ActiveState != null)
			{
				LoadQuests(user, DailyQuestKind.Vip);
				return;
			}

			var message = Localizer.Instance.Localize("forms-dailyQuestsForm-alert-vipStatusIsNotActive");
			AppViewModel.Dialogs.OpenMessageBox(
					message,
					DialogResult.Ok | DialogResult.Cancel,
					result: res =>
					{
						// Restores the last loaded tab whichever button is pressed; only Ok opens
						// the black market on its items tab.
						TabIndex.Set(_prevTabIndex);
						if (res == DialogResult.Ok)
							AppViewModel.Forms.Open(FormType.BlackMarketForm,
						new BlackMarket.BlackMarketContext.State
						{
							ItemsState = new BlackMarket.BlackMarketItemsContext.State { TabToOpen = BlackMarket.BlackMarketItemsContext.Tab.Items }
						});
					},
					title: null,
					dialogMode: 0);
		}

		private void TryShowAllianceTab(UserReadContext user)
		{
			// Only alliance members load alliance quests; everyone else gets a dialog offering the
			// embassy.
			if (user.Alliance.UserInAlliance)
			{
				LoadQuests(user, DailyQuestKind.Alliance);
				return;
			}

			AppViewModel.Dialogs.OpenMessageBox(
				Localizer.Instance.Localize("popups-dailyQuestUserWithoutAlliancePopup-userNotInAlliance"),
				DialogResult.Ok | DialogResult.Cancel,
				result: res =>
					{
						// Restores the last loaded tab; Ok opens the embassy on the alliance-entry
						// subtab with the building reference taken in Initialize.
						TabIndex.Set(_prevTabIndex);
						if (res == DialogResult.Ok)
							AppViewModel.Forms.Open(FormType.EmbassyForm,
						new Embassy.EmbassyContext.State(_embassyFormRef)
						{
							TabToOpen = Embassy.EmbassyContext.Tab.Alliances,
							AlliancesTab = Embassy.AlliancesSubTabsContext.Tab.EnterToAlliance
						});
					},
				title: null,
				dialogMode: 0);
		}

		/// <summary>
		/// Rebuilds Items for one kind and recomputes the counters and flags of every kind from all
		/// daily quest states.
		/// </summary>
		void LoadQuests(UserReadContext user, DailyQuestKind kind)
		{
			// Recorded before the empty check, so a load that finds no quests still counts as the
			// last tab shown.
			_prevTabIndex = TabIndex.Value;
			var personalQuestsCount = 0;
			var commonQuestsCount = 0;
			var vipQuestsCount = 0;

			var questsDictionary = user.Quests.GetDailyQuests();
			var states = questsDictionary.ToList();
			var personalQuestInProgres = false;
			var commonQuestInProgres = false;
			var vipQuestInProgres = false;

			// Quests count as absent only when there are no states and also no data; with data but
			// no states, an empty list is built and NoDailyQuests is set.
			_noQuests = states.Count == 0 && user.Quests.DailyQuestData == null;
			if (_noQuests) return;

			// The completion flags are cleared first because the loop below only ever sets them to
			// true.
			ResetFlags();

			// The Select is lazy: its body, counters included, runs only when ToList enumerates it
			// inside Items.Set, so the counts are published after that call.
			var items = states.Select(questState =>
			{
				var item = new DailyQuestItemContext();
				// Descriptions are matched by PrototypeId minus 180000, so prototype 180007
				// matches QuestId 7; a state without a description is dropped, and SingleOrDefault
				// throws if two descriptions share the id.
				var questDescription =
					StaticData.Current.DailyQuestData.QuestDescriptions.SingleOrDefault(q =>
						q.QuestId == questState.PrototypeId - 180000);

				if (questDescription == null)
					return null;

				// Counting happens for every kind before the kind filter below, so all tab
				// counters are right whichever tab is loaded.
				switch (questDescription.Kind)
				{
					case DailyQuestKind.Daily:
						switch (questState.StateId)
						{
							case QuestStateId.New:
								personalQuestsCount++;
								break;
							case QuestStateId.InProgress:
								personalQuestInProgres = true;
								break;
							case QuestStateId.Completed:
								CompletedPersonalQuests.Set(true);
								break;
						}
						break;
					case DailyQuestKind.Alliance:
						// Alliance quests are counted only while the user is in an alliance.
						if (user.Alliance.UserInAlliance)
						{
							switch (questState.StateId)
							{
								case QuestStateId.New:
									commonQuestsCount++;
									break;
								case QuestStateId.InProgress:
									commonQuestInProgres = true;
									break;
								case QuestStateId.Completed:
									CompletedCommonQuests.Set(true);
									break;
							}
						}
						break;
					case DailyQuestKind.Vip:
						switch (questState.StateId)
						{
							case QuestStateId.New:
								// New VIP quests add to the counter only while VIP is active;
								// in-progress and completed ones are tracked regardless.
								if (user.Vip.ActiveState != null)
									vipQuestsCount++;
								break;
							case QuestStateId.InProgress:
								vipQuestInProgres = true;
								break;
							case QuestStateId.Completed:
								CompletedVipQuests.Set(true);
								break;
						}
						break;
				}

				// Only states of the requested kind become items.
				if (questDescription.Kind != kind)
					return null;

				if (questState.StateId == QuestStateId.InProgress)
					_someQuestInProgress = true;

				item.Set(questDescription, new UserRef<QuestState>(user, questState), user.Quests[questState.QuestId]);
				// Start is enabled only for New quests, and only while no in-progress quest has
				// been met so far in this pass.
				item.SetStartButtonEnabled(questState.StateId == QuestStateId.New && !_someQuestInProgress);
				item.OnQuestStarted += OnQuestStarted;
				
				// Completed quests get no completion handler; for the others, completion
				// re-enables start buttons.
				if (questState.StateId != QuestStateId.Completed)
					item.OnQuestCompleted += OnQuestCompleted;
				
				item.OnRewardCollected += OnRewardCollected;
				return item;
			});

			Items.Set(items.Where(i => i != null).ToList());
			NoDailyQuests.Set(Items.Count == 0);
			PersonalQuestsCount.Set(personalQuestsCount);
			CommonQuestsCount.Set(commonQuestsCount);
			VipQuestsCount.Set(vipQuestsCount);
			// A progress indicator shows only for a kind that has a quest in progress and none
			// completed.
			ShowPersonalQuestProgress.Set(personalQuestInProgres && CompletedPersonalQuests == false);
			ShowCommonQuestProgress.Set(commonQuestInProgres && CompletedCommonQuests == false);
			ShowVipQuestProgress.Set(vipQuestInProgres && CompletedVipQuests == false);
			// Cleared so the next load starts without the in-progress lock.
			_someQuestInProgress = false;
		}

		private void OnQuestStarted(DailyQuestKind kind)
		{
			// Lowers the kind's New counter at once (3 becomes 2), then reloads that kind, which
			// recounts from the model.
			switch (kind)
			{
				case DailyQuestKind.Daily:
					PersonalQuestsCount.Set(PersonalQuestsCount.Value - 1);
					break;
				case DailyQuestKind.Alliance:
					CommonQuestsCount.Set(CommonQuestsCount.Value - 1);
					break;
				case DailyQuestKind.Vip:
					VipQuestsCount.Set(VipQuestsCount.Value - 1);
					break;
			}

			using (var user = AppModel.ReadUser())
			   LoadQuests(user, kind);
		}

		/// <summary>
		/// Returns the VIP bonus caption for the personal and alliance tabs; the VIP kind yields an
		/// empty string without a localization lookup.
		/// </summary>
		private static string GetVipTitle(DailyQuestKind dailyQuestKind)
		{
			var key = string.Empty;
			switch (dailyQuestKind)
			{
				case DailyQuestKind.Daily:
					key = "forms-dailyQuestsForm-vipBonusForPersonalQuest";
					break;
				case DailyQuestKind.Alliance:
					key = "forms-dailyQuestsForm-vipBonusForAllianceQuest";
					break;
			}
			return key.Equals(string.Empty) ? string.Empty : Localizer.Instance.Localize(key);
		}

		/// <summary>
		/// Re-enables start on every shown item, marks the kind as completed and hides its progress
		/// indicator without reloading.
		/// </summary>
		private void OnQuestCompleted(DailyQuestKind kind)
		{
			foreach (var item in Items)
				item.SetStartButtonEnabled(true);

			switch (kind)
			{
				case DailyQuestKind.Daily:
					CompletedPersonalQuests.Set(true);
					ShowPersonalQuestProgress.Set(false);
					break;
				case DailyQuestKind.Alliance:
					ShowCommonQuestProgress.Set(false);
					CompletedCommonQuests.Set(true);
					break;
				case DailyQuestKind.Vip:
					ShowVipQuestProgress.Set(false);
					CompletedVipQuests.Set(true);
					break;
			}
		}
		
		/// <summary>
		/// Reloads the kind of the item that was collected, so the list and the counters match the
		/// model.
		/// </summary>
		private void OnRewardCollected(DailyQuestKind kind)
		{
			using (var user = AppModel.ReadUser())
			    LoadQuests(user, kind);
		}
		/// <summary>
		/// LoadQuests calls this before recounting, since the counting loop can only set the flags.
		/// </summary>
		private void ResetFlags()
		{
			CompletedPersonalQuests.Set(false);
			CompletedCommonQuests.Set(false);
			CompletedVipQuests.Set(false);
		}
	}
}
