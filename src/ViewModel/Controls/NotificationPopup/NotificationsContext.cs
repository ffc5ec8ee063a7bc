/*
 * Turns the user's queued game notifications into popup state that a view binds to. Refresh
 * dequeues notifications while the popup is available. For each one, UpdateContent clears the
 * previous flags and references, and SetNotificationType then picks, by type id, which object
 * reference to cast out of the notification and which helper fills the text, icons, rewards or
 * black market info. While availability is off, the queue is left in place, and OnClose is raised
 * when a new quest or daily quest award reaches its head. OnClick acts on the type id and
 * references kept from the last shown notification, while OpenForm works only from the
 * notification it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.CommandCenter;
using Assets.ViewModel.Forms.DailyQuests;
using Assets.ViewModel.Forms.MailForm;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Forms.SideMissions;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.DailyQuests;

namespace Assets.ViewModel.Controls.NotificationPopup
{
	public class NotificationsContext : RefreshableContext
	{
		#region Fields
		/// <summary>
		/// Type id and object id of the last notification passed to UpdateContent; OnClick switches
		/// on the type id, and several Set*Info methods cast the object id to int as a lookup key.
		/// </summary>
		private UiNotificationTypeId _notificationTypeId;
		private long _typeId;

		/// <summary>
		/// References cast out of the current notification by the Set*Ref methods; each stays null
		/// unless the notification's type case sets it, and the Set*Info methods check IsNull
		/// before use.
		/// </summary>
		private UserRef<Unit> _unitRef;
		private UserRef<TroopsOrder> _orderRef;
		private UserRef<SceneObject> _soRef;
		private UserRef<QuestState> _questStateRef;
		private UserRef<Skill> _skillRef;
		private UserRef<Message> _messageRef; 

		/// <summary>
		/// Gate for Refresh: while false, nothing is dequeued and notifications wait in the user's
		/// queue.
		/// </summary>
		private bool _availability;
		/// <summary>
		/// Last queue head seen while the popup was unavailable, so
		/// CheckNeedToBreakCurrNotification reports each new head once.
		/// </summary>
		private Notification _currNotification;

		public readonly Collection<TrophyItemContext> QuestRewardsList = new Collection<TrophyItemContext>();
		
		public readonly IntProperty IconIndex = new IntProperty();
		public readonly IntProperty BuildingLevel = new IntProperty();

		public readonly BoolProperty PopupVisibility = new BoolProperty();
		public readonly BoolProperty QuestRewardsVisibility = new BoolProperty();
		public readonly BoolProperty DescriptionVisibility = new BoolProperty();
		public readonly BoolProperty BlackMarketInfoVisibility = new BoolProperty();
		public readonly BoolProperty BlackMarketInfoIconVisibility = new BoolProperty();
		public readonly BoolProperty AvatarVisibility = new BoolProperty();

		public readonly BoolProperty DescriptionIconVisibility = new BoolProperty();
		public readonly BoolProperty ObjectIconVisibility = new BoolProperty();
		public readonly BoolProperty QuestIconVisibility = new BoolProperty();
		public readonly BoolProperty SkillIconVisibility = new BoolProperty();
		public readonly BoolProperty DailyQuestIconVisibility = new BoolProperty();
		public readonly BoolProperty BiochipIconVisibility = new BoolProperty();
		public readonly BoolProperty TimeBoostIconVisibility = new BoolProperty();
		public readonly BoolProperty ResBoostIconVisibility = new BoolProperty();
		public readonly BoolProperty VipIconVisibility = new BoolProperty();
		public readonly BoolProperty SideMissionIconVisibility = new BoolProperty();
		public readonly StringProperty DescriptionText = new StringProperty();
		public readonly StringProperty ItemsQuantity = new StringProperty();
		public readonly Property<SceneObjectType> ObjectType = new Property<SceneObjectType>();
		public readonly ResourcesContext BoughtResources = new ResourcesContext();
		public readonly BoolProperty IsClickable = new BoolProperty();
		public readonly StringProperty GoToText = new StringProperty();
		#endregion

		public NotificationsContext()
		{
		}

		public event Action OnRefresh;
		public event Action OnClose;

		/// <summary>
		/// Refresh is driven by NotificationAdded, and the popup starts out available.
		/// </summary>
		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Notifications.NotificationAdded);
			SetAvailability(true);
		}

		protected override void Refresh(UserReadContext user)
		{
			// Returning here leaves every notification in the queue.
			if (AppViewModel.MainScene.Context.Wizard.Utils.IntroWizardActive)
				return;

			// While a wizard is shown, processing is deferred to RefreshOnNormalized instead of
			// being dropped.
			if (AppViewModel.MainScene.Context.Wizard.CheckIfWizardIsShown())
			{
				Subscriber.EnableOnNormalized();
				return;
			}

			// Drains the queue in one pass, and each dequeued notification overwrites the
			// properties set for the one before it. If an OnRefresh handler calls
			// SetAvailability(false), the next iteration stops, leaving the rest queued.
			while (user.Notifications.Peek() != null)
			{
				if (!_availability)
				{
					// Raised at most once per new queue head, and only when that head is a quest
					// or daily quest award, so the view can close the popup it is showing.
					if (CheckNeedToBreakCurrNotification(user) && OnClose != null)
						OnClose();
					return;
				}

				Notification notification = user.Notifications.Dequeue();
				UpdateContent(user, notification);

				if (OnRefresh != null && notification != null)
					OnRefresh();
			}
		}

		/// <summary>
		/// Runs while the deferral from Refresh is active; once no wizard is shown, it turns the
		/// deferral off and marks the context dirty so the queue gets another pass.
		/// </summary>
		protected override void RefreshOnNormalized(UserReadContext user)
		{
			if (AppViewModel.MainScene.Context.Wizard.CheckIfWizardIsShown())
				return;

			Subscriber.DisableOnNormalized();
			MarkAsDirty();
		}

		/// <summary>
		/// Returns true only when the queue head differs from the one stored last time and is an
		/// award notification. For example, with head A stored and head B now queued, B is stored
		/// and the result depends on B's type; a second call with B still at the head returns
		/// false.
		/// </summary>
		public bool CheckNeedToBreakCurrNotification(UserReadContext user)
		{
			if (_currNotification == user.Notifications.Peek())
				return false;

			_currNotification = user.Notifications.Peek();
			return _currNotification != null && IsQuestRewardNotification(_currNotification);
		}

		/// <summary>
		/// GlobalMissionAwardReceived is not counted here, though SetNotificationType handles it
		/// alongside these two types.
		/// </summary>
		private static bool IsQuestRewardNotification(Notification notification)
		{
			return notification.TypeId == UiNotificationTypeId.QuestAwardReceived ||
						 notification.TypeId == UiNotificationTypeId.DailyQuestAwardReceived;
		}

		public void CallRefresh()
		{
			MarkAsDirty();
		}

		public void SetAvailability(bool val)
		{
			_availability = val;
		}

		/// <summary>
		/// Visibility flags and references are cleared before the type-specific setters run, so a
		/// notification only shows what its own case turns on. DescriptionText and IconIndex are
		/// not cleared and keep old values until overwritten.
		/// </summary>
		private void UpdateContent(UserReadContext user, Notification notification)
		{
			if (notification == null)
				return;

			ResetObjRef();

			QuestRewardsVisibility.Set(false);
			DescriptionVisibility.Set(false);
			BlackMarketInfoVisibility.Set(false);
			HideAllIcons();
			SetNotificationInfo(notification);
			SetNotificationType(user, notification);
		}

		private void SetNotificationInfo(Notification notification)
		{
			if (notification == null)
				return;

			_notificationTypeId = notification.TypeId;
			_typeId = notification.ObjectId;
		}

		private void HideAllIcons()
		{
			BiochipIconVisibility.Set(false);
			AvatarVisibility.Set(false);
			DescriptionIconVisibility.Set(false);
			ObjectIconVisibility.Set(false);
			QuestIconVisibility.Set(false);
			SkillIconVisibility.Set(false);
			DailyQuestIconVisibility.Set(false);
			BlackMarketInfoIconVisibility.Set(false);
			VipIconVisibility.Set(false);
			TimeBoostIconVisibility.Set(false);
			ResBoostIconVisibility.Set(false);
			SideMissionIconVisibility.Set(false);
		}

		/// <summary>
		/// Only the unit, scene object, quest state and message references are reset here.
		/// </summary>
		private void ResetObjRef()
		{
			_unitRef.Reset();
			_soRef.Reset();
			_questStateRef.Reset();
			_messageRef.Reset();
		}

		/// <summary>
		/// Each case first casts out the reference its helper reads, since the helpers depend on
		/// the fields being set in that order. Types with no case get no text or icon, and only
		/// IsClickable is updated for them.
		/// </summary>
		private void SetNotificationType(UserReadContext user, Notification notification)
		{
			string notificationText = notification.Message; 
			switch (notification.TypeId)
			{
				case UiNotificationTypeId.AvatarChanged:
					SetDecription(notification.Message, string.Empty);
					SetUserAvatar();
					break;

				case UiNotificationTypeId.TradingUnitArrivedToMe:
				case UiNotificationTypeId.TradingUnitArrived:
				case UiNotificationTypeId.TradingUnitReturned:
				case UiNotificationTypeId.BattleUnitArrivedToMe:
				case UiNotificationTypeId.BattleUnitArrived:
				case UiNotificationTypeId.ReinforcementUnitArrived:
				case UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation:
				case UiNotificationTypeId.IntelligenceUnitArrived:
				case UiNotificationTypeId.UnitInBunker:
				case UiNotificationTypeId.UnitReturnedFromBunker:
				case UiNotificationTypeId.Reinforcement:
				case UiNotificationTypeId.UserAttacked:
				case UiNotificationTypeId.ReinforcementArrivedToMe:
				case UiNotificationTypeId.UnitArrivedBack:
					SetUnitRef(notification);
					SetDecription(notificationText, string.Empty);
					SetDescriptionIcon(notification.TypeId);
					break;

				case UiNotificationTypeId.PlayerAttacksEmitter:
					SetMessageRef(notification);
					// This overload fills the text only when the attacker's alliance name can be
					// resolved, so the text may stay hidden while the icon still shows.
					SetDecription(user, notificationText);
					SetDescriptionIcon(notification.TypeId);
					break;

				case UiNotificationTypeId.MorganaAttacksEmitter:
					SetMessageRef(notification);
					SetDecription(notificationText, string.Empty);
					SetDescriptionIcon(notification.TypeId);
					break;

				case UiNotificationTypeId.FinishConversionJob:
					SetDecription(notificationText, string.Empty);
					BiochipIconVisibility.Set(true);
					break;

				case UiNotificationTypeId.NickChanged:
				case UiNotificationTypeId.LoyalityPrizeObtained:
				case UiNotificationTypeId.TroopsResurrected:
				case UiNotificationTypeId.AntigenSent:
				case UiNotificationTypeId.ResourcesSentOnTower:
				case UiNotificationTypeId.GoldMoneySentOnTower:
				case UiNotificationTypeId.GoldMoneyAdded:
				case UiNotificationTypeId.TroopsMutated:
				case UiNotificationTypeId.BlackMarketUnitWasBought:
				case UiNotificationTypeId.BlackMarketDrawingWasBought:
				case UiNotificationTypeId.BlackMarketSkinWasBought:
				case UiNotificationTypeId.BlackMarketCaravansBoostWasBought:
				case UiNotificationTypeId.BlackMarketSkillPointWasBought:
				case UiNotificationTypeId.BlackMarketExtraUsersWasBought:
				case UiNotificationTypeId.BlackMarketItemBought:
				case UiNotificationTypeId.AllianceInviteSent:
				case UiNotificationTypeId.AllianceInvitationAccepted:
				case UiNotificationTypeId.AllianceRequestAccepted:
				case UiNotificationTypeId.MineResourcesCollected:
					SetDecription(notificationText, string.Empty);
					SetDescriptionIcon(notification.TypeId);
					break;

				case UiNotificationTypeId.BuildingCompleted:
					SetSoRef(notification);
					// _typeId is the fallback building type id used when the notification carries
					// no scene object reference.
					SetBuildingInfo(user, (int) _typeId, notificationText);
					break;

				case UiNotificationTypeId.ItemWasBoughtAndActivated:
				case UiNotificationTypeId.ItemActivated:
					SetBlackMarketItemInfo((int) _typeId, notificationText);
					break;

				case UiNotificationTypeId.PersonalDailyQuestCompleted:
				case UiNotificationTypeId.AllianceDailyQuestCompleted:
					SetQuestStateRef(notification);
					SetDailyQuestInfo(user, (int)_typeId, notificationText);
					break;

				case UiNotificationTypeId.QuestCompleted:
					SetQuestStateRef(notification);
					SetQuestInfo(user, (int)_typeId, notificationText);
					break;

				case UiNotificationTypeId.GlobalMissionCompleted:
					SetQuestStateRef(notification);
					SetGlobalMissiontInfo(user, notificationText, notification.TypeId);
					break;

				case UiNotificationTypeId.RaidStoryCompleted:
					SetQuestStateRef(notification);
					SetQuestInfo(user, (int)_typeId, notificationText);
					break;

				case UiNotificationTypeId.SkillResearchCompleted:
					SetSkillRef(notification);
					SetSkillInfo(user, notificationText);
					break;

				case UiNotificationTypeId.TechnologyResearchCompleted:
					SetSoRef(notification);
					SetObjInfo(user, notificationText);
					break;

				case UiNotificationTypeId.TrainingCompleted:
					SetOrderRef(notification);
					SetOrderInfo(user, notificationText);
					break;

				case UiNotificationTypeId.QuestAwardReceived:
				case UiNotificationTypeId.GlobalMissionAwardReceived:
				case UiNotificationTypeId.DailyQuestAwardReceived:
					SetQuestStateRef(notification);
					SetQuestRewardInfo(user, notificationText, notification.SelectedBonuses);
					break;
			}

			// Evaluated for every notification, including types with no case above.
			IsClickable.Set(NotificationHelper.CheckIfIsClickable(notification.TypeId));
		}

		private void SetDescriptionIcon(UiNotificationTypeId notificationTypeId)
		{
			IconIndex.Set(NotificationHelper.GetDescriptionIconIndex(notificationTypeId));
			DescriptionIconVisibility.Set(true);
		}

		private void SetUserAvatar()
		{
			IconIndex.Set(NotificationHelper.GetUserAvatarId());
			AvatarVisibility.Set(true);
		}

		/// <summary>
		/// An empty name means the text is used verbatim, with no string.Format, so braces in it
		/// are not parsed. With a name, {0} becomes the name; for example, "{0} is ready" with name
		/// "Lab" gives "Lab is ready".
		/// </summary>
		private void SetDecription(string text, string name)
		{
			string description = name.Equals(string.Empty) ? text : string.Format(text, name);
			DescriptionText.Set(description);
			DescriptionVisibility.Set(true);
		}

		/// <summary>
		/// Always formats, with {0} as the name and {1} as the level; for example, "{0} level {1}"
		/// with "Armor" and 3 gives "Armor level 3".
		/// </summary>
		private void SetDecription(string text, string name, int level)
		{
			string description = string.Format(text, name, level);
			DescriptionText.Set(description);
			DescriptionVisibility.Set(true);
		}

		#region Battle message alliance name collection
		/// <summary>
		/// Fills {0} of the text with the alliance name of the user whose id is the message's
		/// AttackerUserId. Nothing is shown when the message, the user note or its alliance id is
		/// missing.
		/// </summary>
		private void SetDecription(UserReadContext user, string text)
		{
			if (_messageRef.IsNull)
				return;

			Message msg = _messageRef.Get(user);
			if (msg == null)
				return;

			UserNote attackedUserNote = AppModel.UserNotes[msg.Body.BattleResult.AttackerUserId];
			if (attackedUserNote == null || !attackedUserNote.AllianceId.HasValue)
				return;

			// When the alliance note is not cached yet, AllianceVisitCmd is run and the lookup is
			// retried only on success, so the text may appear after the popup has already been
			// filled.
			if (!GetAllianceName(text, attackedUserNote.AllianceId.Value))
			{
				new AllianceVisitCmd(attackedUserNote.AllianceId.Value)
					.IfOk(cmd =>
					{
						GetAllianceName(text, attackedUserNote.AllianceId.Value);
					})
					.Execute();
			}
		}

		/// <summary>
		/// Returns false when the alliance note is not cached; on true, the description has already
		/// been set.
		/// </summary>
		private bool GetAllianceName(string text, long id)
		{
			AllianceNote note = AppModel.AllianceNotes[id];
			if (note == null)
				return false;

			SetDecription(text, note.Name);
			return true;
		}
		#endregion

		private void SetBuildingInfo(UserReadContext user, int typeId, string text)
		{
			// Prefers the scene object reference from the notification and otherwise looks up a
			// building by typeId in the sector; if neither yields an object, nothing is shown.
			SceneObject scObject = !_soRef.IsNull ? _soRef.Get(user) : user.Sector.GetBuilding(typeId);
			if (scObject == null)
				return;

			ObjectType.Set(scObject.Type);
			ObjectIconVisibility.Set(true);
			BuildingLevel.Set(BuildingFormatHelper.GetBuildingPreviewLevel(scObject));

			// The text receives {0} as the type name and {1} as the current level.
			string description = string.Format(text, scObject.Type.Name, scObject.Level);
			DescriptionText.Set(description);
			DescriptionVisibility.Set(true);
		}

		/// <summary>
		/// Requires the scene object reference from a TechnologyResearchCompleted notification; the
		/// object's type supplies both the text and the icon.
		/// </summary>
		private void SetObjInfo(UserReadContext user, string text)
		{
			if (_soRef.IsNull)
				return;

			SceneObject scObject = _soRef.Get(user);
			SetDecription(text, scObject.Type.Name);
			ObjectType.Set(scObject.Type);
			ObjectIconVisibility.Set(true);
		}

		/// <summary>
		/// The order's TypeId is resolved through static data to a scene object type, whose name
		/// fills {0} and whose image serves as the icon.
		/// </summary>
		private void SetOrderInfo(UserReadContext user, string text)
		{
			if (_orderRef.IsNull)
				return;

			TroopsOrder order = _orderRef.Get(user);
			SceneObjectType unitType = StaticData.GetObjectType(order.TypeId);
			SetDecription(text, unitType.Name);
			ObjectType.Set(unitType);
			ObjectIconVisibility.Set(true);
		}

		private void SetSkillInfo(UserReadContext user, string text)
		{
			if (_skillRef.IsNull)
				return;

			Skill skill = _skillRef.Get(user);
			SetDecription(text, skill.SkillType.Name, skill.ConstructionInfo.Level);
			int id;
			// IconIndex is updated only when IconUrl parses as a whole number; the skill icon is
			// shown either way.
			if (Int32.TryParse(skill.SkillType.IconUrl, out id))
				IconIndex.Set(id);
			SkillIconVisibility.Set(true);
		}

		private void SetQuestInfo(UserReadContext user, int questId, string text)
		{
			// Falls back to the quest state by id when the notification carries no reference. The
			// title also depends on the scene object the quest requires, and objType is null when
			// there is none.
			QuestState questState = !_questStateRef.IsNull ? _questStateRef.Get(user) : user.Quests.GetStateById(questId);
			if (questState == null)
				return;

			SceneObject sceneObj = RequiredSceneObjectHelper.GetRequiredSceneObject(user, new UserRef<QuestState>(user, questState));
			Quest quest = user.Quests[questState.QuestId];
			SceneObjectType objType = sceneObj == null ? null : sceneObj.Type;

			DescriptionText.Set(string.Format(text, user.Quests.GetQuestTitle(questState, quest, objType)));
			SetQuestIcon(user, questState);
			DescriptionVisibility.Set(true);
		}

		private void SetGlobalMissiontInfo(UserReadContext user, string text, UiNotificationTypeId typeId)
		{
			// Reads the current global mission from the user's global events, not from the
			// notification's reference, and puts its quest name in {0}.
			QuestState questState = user.GlobalEvents.GlobalMission;
			if (questState == null)
				return;

			Quest quest = user.Quests[questState.QuestId];
			DescriptionText.Set(string.Format(text, quest.Name));
			SetDescriptionIcon(typeId);
			DescriptionVisibility.Set(true);
		}

		private void SetDailyQuestInfo(UserReadContext user, int questId, string text)
		{
			QuestState questState = !_questStateRef.IsNull ? _questStateRef.Get(user) : user.Quests.GetStateById(questId);
			if (questState == null)
				return;

			// Static daily quest descriptions are keyed by the prototype id minus 180000, so
			// prototype 180007 matches QuestId 7. SingleOrDefault throws if more than one
			// description matches.
			DailyQuestDescription prototype = StaticData.Current.DailyQuestData.QuestDescriptions.SingleOrDefault(q => q.QuestId == (questState.PrototypeId - 180000));

			if (prototype == null)
				return;

			DescriptionText.Set(string.Format(text, prototype.Name));
			// The daily quest type id is converted to a zero-based icon index, so type 1 gives
			// index 0.
			IconIndex.Set(prototype.DailyQuestTypeId - 1);
			DailyQuestIconVisibility.Set(true);
			DescriptionVisibility.Set(true);
		}

		/// <summary>
		/// The text is shown verbatim, without formatting; the selected bonuses from the
		/// notification decide which rewards count as earned. If GetEarnedBonuses returns null,
		/// nothing is set.
		/// </summary>
		private void SetQuestRewardInfo(UserReadContext user, string text, List<int> selectableBonuses)
		{
			if (_questStateRef.IsNull)
				return;

			QuestState questState = _questStateRef.Get(user);
			Quest quest = user.Quests[questState.QuestId];
			QuestBonuses rewards = user.Quests.GetEarnedBonuses(quest, questState, selectableBonuses);

			if (rewards == null)
				return;
			
			DescriptionText.Set(text);
			// Replaces the reward list with small trophy items built from the earned bonuses.
			QuestRewardsList.Set(QuestRewardHelper.CreateTrophyItemContextList(rewards, QuestRewardHelper.RewardDisplayMode.Small, false));
			QuestRewardsVisibility.Set(true);
		}

		private void SetQuestIcon(UserReadContext user, QuestState questState)
		{
			List<Model.Base.Gameplay.Quests.Completions.QuestCompletion> completions = questState.Completions;
			// A quest whose first completion has no building, troops or technology requirement, or
			// that has no completions list, gets a plain quest icon. Otherwise, the same icon id
			// is used as a scene object type id.
			bool doesNotHaveCompletionReqs = (completions == null) ||
							(completions[0].ByBuilding == null && completions[0].ByTroops == null && completions[0].ByTechnology == null);
			if (doesNotHaveCompletionReqs)
			{
				QuestIconVisibility.Set(true);
				IconIndex.Set(user.Quests.GetQuestIconId(questState));
			}
			else
			{
				ObjectIconVisibility.Set(true);
				SceneObjectType sceneObjectType = StaticData.GetObjectType(user.Quests.GetQuestIconId(questState));
				ObjectType.Set(sceneObjectType);

				// Only building requirements carry a level into the preview; troop and technology
				// requirements use level 0.
				int level = completions[0].ByBuilding != null ? completions[0].ByBuilding.Level : 0;
				BuildingLevel.Set(BuildingFormatHelper.GetBuildingPreviewLevel(sceneObjectType, level));
			}

			if (completions == null)
			{
				SideMissionIconVisibility.Set(false);
				return;
			}

			// The side mission marker shows when any completion points to a raid location that has
			// a story id.
			SideMissionIconVisibility.Set(AotFixes.AotAny(questState.Completions.Where(completion => completion.RaidLocation != null && completion.RaidLocation.StoryId.HasValue)));
		}

		/// <summary>
		/// Shows an item's effect according to its black market category. Unknown items or
		/// uncategorised items return before any property is set.
		/// </summary>
		private void SetBlackMarketItemInfo(int typeId, string text)
		{
			BlackMarketItem blackMarketItem = StaticData.Current.BlackMarketData.GetType(typeId);
			if (blackMarketItem == null)
				return;

			BlackMarketItemHelper.ItemType? blackMarketItemType = BlackMarketItemHelper.GetItemType(blackMarketItem);
			if (blackMarketItemType == null)
				return;

			if (blackMarketItemType != null)
				switch ((BlackMarketItemHelper.ItemType)blackMarketItemType)
				{
					case BlackMarketItemHelper.ItemType.ResourceKit:
						// Resource kits show the kit's resources in BoughtResources instead of an
						// icon.
						BoughtResources.Set(blackMarketItem.ResourcesData.Resources, string.Empty, null, null);
						BlackMarketInfoVisibility.Set(true);
						break;
					case BlackMarketItemHelper.ItemType.ResourcesProductionAcceleartion:
						IconIndex.Set(BlackMarketItemHelper.GetAccelerationBoostIconId(blackMarketItem));
						ResBoostIconVisibility.Set(true);
						DescriptionVisibility.Set(true);
						break;
					case BlackMarketItemHelper.ItemType.ConstructionBoost:
						IconIndex.Set(BlackMarketItemHelper.GetAccelerationBoostIconId(blackMarketItem));
						ItemsQuantity.Set(BlackMarketItemHelper.GetConstructionTimeAcceleration(blackMarketItem));
						TimeBoostIconVisibility.Set(true);
						DescriptionVisibility.Set(true);
						break;
					case BlackMarketItemHelper.ItemType.VipItems:
						// VIP item icons are indexed by item id minus 900, so item 903 gives index
						// 3.
						IconIndex.Set(blackMarketItem.Id - 900);
						VipIconVisibility.Set(true);
						break;
					case BlackMarketItemHelper.ItemType.VipActivators:
					case BlackMarketItemHelper.ItemType.VipPoints:
						BlackMarketInfoVisibility.Set(true);
						break;
				}

			// Reached for every categorised item, although DescriptionVisibility is turned on only
			// by the two boost cases.
			DescriptionText.Set(text);
		}

		private void SetUnitRef(Notification notification)
		{
			// The direct cast requires the notification to be a Notification<Unit>; any other
			// runtime type throws InvalidCastException. The same rule holds for the sibling
			// Set*Ref methods and their types.
			var notify = (Notification<Unit>)notification;
			_unitRef = notify.Object;
		}

		private void SetSoRef(Notification notification)
		{
			var notify = (Notification<SceneObject>)notification;
			_soRef = notify.Object;
		}

		private void SetSkillRef(Notification notification)
		{
			var notify = (Notification<Skill>)notification;
			_skillRef = notify.Object;
		}

		private void SetQuestStateRef(Notification notification)
		{
			var notify = (Notification<QuestState>)notification;
			_questStateRef = notify.Object;
		}

		private void SetMessageRef(Notification notification)
		{
			var notify = (Notification<Message>)notification;
			_messageRef = notify.Object;
		}

		private void SetOrderRef(Notification notification)
		{
			var notify = (Notification<TroopsOrder>)notification;
			_orderRef = notify.Object;
		}

		/// <summary>
		/// Works from the notification's runtime type: a unit notification or a message
		/// notification supplies both the type id and the reference, and any other notification
		/// returns without action. A report opens only for the listed battle and emitter types with
		/// a non-null reference.
		/// </summary>
		public void OpenForm(Notification notification)
		{
			var unitRef = new UserRef<Unit>();
			UiNotificationTypeId? id = null;

			var unitNotify = notification as Notification<Unit>;
			if (unitNotify != null)
			{
				id = unitNotify.TypeId;
				unitRef = unitNotify.Object;
			}

			var messageRef = new UserRef<Message>();
			var messageNotify = notification as Notification<Message>;
			if (messageNotify != null)
			{
				id = messageNotify.TypeId;
				messageRef = messageNotify.Object;
			}

			if (id == null)
				return;

			switch ((UiNotificationTypeId)id)
			{
				case UiNotificationTypeId.BattleUnitArrivedToMe:
				case UiNotificationTypeId.BattleUnitArrived:
				case UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation:
				case UiNotificationTypeId.IntelligenceUnitArrived:
				case UiNotificationTypeId.ReinforcementArrivedToMe:
					if (!unitRef.IsNull)
						NotificationHelper.OpenUnitReport(unitRef, AdviserTypeId.Military);
					break;
				case UiNotificationTypeId.MorganaAttacksEmitter:
				case UiNotificationTypeId.PlayerAttacksEmitter:
					if (!messageRef.IsNull)
						NotificationHelper.OpenUnitReport(messageRef, AdviserTypeId.Military);
					break;
			}
		}

		public void OnClick()
		{
			// Uses the type and references stored by the last UpdateContent, not the notification
			// currently at the head of the queue.
			switch (_notificationTypeId)
			{
				case UiNotificationTypeId.Reinforcement:
				case UiNotificationTypeId.UserAttacked:
					UserRef<SceneObject> soRef;
					using (UserReadContext user = AppModel.ReadUser())
					{
						// Takes the first building of type 110 in the sector; the read context is
						// disposed as soon as the reference has been built.
						SceneObject scObject = user.Sector.GetBuildingsByType(110).FirstOrDefault();
						soRef = new UserRef<SceneObject>(user, scObject);
					}

					AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State(soRef) { TabToOpen = CommandCenterContext.Tab.MovingUnits });
					break;
				case UiNotificationTypeId.BattleUnitArrivedToMe:
				case UiNotificationTypeId.BattleUnitArrived:
				case UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation:
				case UiNotificationTypeId.IntelligenceUnitArrived:
				case UiNotificationTypeId.ReinforcementArrivedToMe:
					NotificationHelper.OpenUnitReport(_unitRef, AdviserTypeId.Military);
					break;
				case UiNotificationTypeId.MorganaAttacksEmitter:
				case UiNotificationTypeId.PlayerAttacksEmitter:
					NotificationHelper.OpenUnitReport(_messageRef, AdviserTypeId.Military);
					break;
				case UiNotificationTypeId.TradingUnitArrivedToMe:
				case UiNotificationTypeId.TradingUnitArrived:
					AppViewModel.Forms.Open(FormType.MailForm, new MailContext.State() { Tab = MailContext.Tabs.SocialReports });
					break;
				case UiNotificationTypeId.QuestCompleted:
					NotificationHelper.OpenQuestInfo(_questStateRef);
					break;
				case UiNotificationTypeId.PersonalDailyQuestCompleted:
					AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuestsContext.State
					{
						Type = DailyQuestKind.Daily
					});
					break;
				case UiNotificationTypeId.AllianceDailyQuestCompleted:
					AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuestsContext.State
					{
						Type = DailyQuestKind.Alliance
					});
					break;
				case UiNotificationTypeId.LoyalityPrizeObtained:
					AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketContext.State() {TabToOpen = BlackMarketContext.Tab.OwnItems});
					break;
				case UiNotificationTypeId.RaidStoryCompleted:
					int storyId;
					int stepId;
					// The story and step to open are taken from SideMissionContext's current
					// story, not from the notification.
					SideMissionContext.GetCurrentStory(out storyId, out stepId);
					AppViewModel.Forms.Open(FormType.SideMissionForm, new SideMissionContext.State() { StoryId = storyId, StepId = stepId });
					break;
			}

			// Raised after every click, whether or not a form was opened.
			if (OnClose != null)
				OnClose();
		}
	}
}
