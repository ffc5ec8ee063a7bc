/*
 * Schedules and cancels device-local notifications for timers in the game. Each notification id
 * keeps an object id in its low 24 bits and a category flag in the bits above, so the same object
 * can have one pending notification per category. Cancel rebuilds that same id to remove it. Every
 * schedule call drops times already past, replaces any pending notification with that id, honours
 * the user's per-type setting, and hands the platform call to the main thread.
 * ScheduleNotifications sets up the fixed reminders that are counted from the current time and
 * from registration.
 */
using System;
using Assets.Dependencies.Notifications;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Static;

namespace Assets.Model.Common.Notifications
{
	public class LocalNotificationsManager
	{
		/// <summary>
		/// Each flag is a single bit above IdMask, so a flag never overlaps a masked object id.
		/// </summary>
		private const int BuildingFlag = 0x40000000;
		private const int DailyFlag = 0x20000000;
		private const int ResearchFlag = 0x10000000;
		private const int SkillFlag = 0x08000000;
		private const int TroopsFlag = 0x04000000;
		private const int CustomFlag = 0x02000000;

		/// <summary>
		/// Only the low 24 bits of an object id survive; for example, 0x1000005 and 5 both become
		/// 5.
		/// </summary>
		private const int IdMask = 0xffffff;

		/// <summary>
		/// Custom ids combine CustomFlag with a fixed small number, so each one exists only once:
		/// scheduling it again replaces the pending one.
		/// </summary>
		private const int SecondDayNotification = CustomFlag | 1;
		private const int ThirdDayNotification = CustomFlag | 2;
		private const int SeventDayNotification = CustomFlag | 3;
		private const int TwentyEighthDayNotification = CustomFlag | 4;
		private const int NoviceProtection2DaysLeft = CustomFlag | 10;
		private const int NoviceProtection1DaysLeft = CustomFlag | 11;
		private const int NoviceProtection10HoursLeft = CustomFlag | 12;
		private const int NoviceProtection5HoursLeft = CustomFlag | 13;
		private const int NoviceProtection1HourLeft = CustomFlag | 14;
		private const int ResourcesConversionFinished = CustomFlag | 20;
		private const int RobberyAvailable = CustomFlag | 21;
		private const int DailyQuestsRefresh = CustomFlag | 22;
		private const int AggressivePackExpired = CustomFlag | 23;
		private const int LoyaltyProgramExpired = CustomFlag | 24;
		private const int AddedNewRaidLocations = CustomFlag | 25;
		private const int DragonExpired = CustomFlag | 26;
		private const int AbilityFlag = 0x01000000;
		/// <summary>
		/// These two-bit combinations differ from every single flag. Building 5 gives 0x40000005,
		/// while inventory item 5 gives 0x50000005 and effect 5 gives 0x60000005.
		/// </summary>
		private const int InventoryFlag = BuildingFlag | ResearchFlag;
		private const int EffectFlag = BuildingFlag | DailyFlag;

		public LocalNotificationsManager()
		{
		}

		public void ScheduleBuilding(int buildingId, int typeId, int level, DateTime finishTime)
		{
			var type = StaticData.GetObjectType(typeId);
			// The id comes from the building instance, while the text names its type, so two
			// buildings of one type keep separate notifications.
			Schedule(NotificationTypeId.BuildingFinished, (buildingId & IdMask) | BuildingFlag, finishTime,
				"notification-local-buildingFinished", type.Name, level);
		}

		public void ScheduleResearch(int typeId, int level, DateTime finishTime)
		{
			var type = StaticData.GetObjectType(typeId);
			Schedule(NotificationTypeId.ResearchFinished, (typeId & IdMask) | ResearchFlag, finishTime,
				"notification-local-research", type.Name, level);
		}

		public void ScheduleSkill(int typeId, int level, DateTime finishTime)
		{
			var type = StaticData.Current.SkillData.GetSkillType(typeId);
			Schedule(NotificationTypeId.SkillFinished, (typeId & IdMask) | SkillFlag, finishTime,
				"notification-local-skill", type.Name, level);
		}

		public void ScheduleTroops(int orderId, int typeId, long count, DateTime finishTime)
		{
			var type = StaticData.GetObjectType(typeId);
			// The order id keys the notification, so each troop order has its own, whatever unit
			// type it produces.
			Schedule(NotificationTypeId.TroopsFinished, (orderId & IdMask) | TroopsFlag, finishTime,
				"notification-local-troops", type.Name, count);
		}

		public void ScheduleDailyQuest(int questId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.DailyQuestFinished, (questId & IdMask) | DailyFlag, finishTime,
				"notification-local-dailyQuest");
		}

		public void ScheduleResourcesConversion(DateTime finishTime)
		{
			Schedule(NotificationTypeId.ResourcesConversionFinished, ResourcesConversionFinished, finishTime, "notification-ResourcesConversion");
		}

		public void ScheduleRobberyAvailable(DateTime finishTime)
		{
			Schedule(NotificationTypeId.RobberyAvailable, RobberyAvailable, finishTime, "notification-RobberyAvailable");
		}

		public void ScheduleDailyQuestsRefresh(DateTime finishTime)
		{
			Schedule(NotificationTypeId.DailyQuestsRefresh, DailyQuestsRefresh, finishTime, "notification-DailyQuestsRefresh");
		}

		public void ScheduleAggressivePackExpired(DateTime finishTime)
		{
			// Fires one hour before the pack actually expires.
			Schedule(NotificationTypeId.Other, AggressivePackExpired, finishTime.AddHours(-1), "notification-AggressivePackExpired");
		}

		public void ScheduleAbility(int typeId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.Other, (typeId & IdMask) | AbilityFlag, finishTime, "notification-local-ability");
		}

		public void ScheduleDragonExpired(DateTime finishTime)
		{
			Schedule(NotificationTypeId.Other, DragonExpired, finishTime, "notification-DragonExpired");
		}

		public void ScheduleInventoryItemUpgraded(long itemId, DateTime finishTime)
		{
			// The long item id is truncated to int before masking. The powdered notification below
			// uses the same id, so scheduling either one replaces the other for that item.
			Schedule(NotificationTypeId.Other, ((int)itemId & IdMask) | InventoryFlag, finishTime, "notification-local-inventoryItemUpgraded");
		}

		public void ScheduleInventoryItemPowdered(long itemId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.Other, ((int)itemId & IdMask) | InventoryFlag, finishTime, "notification-local-inventoryItemPowdered");
		}

		public void ScheduleEffectExpiringNotification(int effectTypeId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.Other, (effectTypeId & IdMask) | EffectFlag, finishTime, "notification-local-effectExpiring");
		}

		public void CancelAbility(int typeId)
		{
			Cancel((typeId & IdMask) | AbilityFlag);
		}

		public void CancelDragonExpired()
		{
			Cancel(DragonExpired);
		}

		public void CancelInventory(int itemId)
		{
			Cancel((itemId & IdMask) | InventoryFlag);
		}

		public void CancelBuilding(int buildingId)
		{
			Cancel((buildingId & IdMask) | BuildingFlag);
		}

		public void CancelDailyQuest(int questId)
		{
			Cancel((questId & IdMask) | DailyFlag);
		}

		public void CancelResearch(int typeId)
		{
			Cancel((typeId & IdMask) | ResearchFlag);
		}

		public void CancelSkill(int typeId)
		{
			Cancel((typeId & IdMask) | SkillFlag);
		}

		public void CancelTroops(int orderId)
		{
			Cancel((orderId & IdMask) | TroopsFlag);
		}

		public void CancelRobberyAvailable()
		{
			Cancel(RobberyAvailable);
		}

		public void ScheduleNotifications(UserReadContext user)
		{
			// This time comes from the user's normalization, while Schedule measures the remaining
			// time against server time. Any reminder that is already in the past is dropped there.
			var now = user.Normalization.Time;
			Schedule(NotificationTypeId.Other, SecondDayNotification, now.AddDays(2), "notification-2-day");
			Schedule(NotificationTypeId.Other, ThirdDayNotification, now.AddDays(3), "notification-3-day");
			Schedule(NotificationTypeId.Other, SeventDayNotification, now.AddDays(7), "notification-7-day");
			Schedule(NotificationTypeId.Other, TwentyEighthDayNotification, now.AddDays(28), "notification-28-day");

			ScheduleNoviceProtection(user, NoviceProtection2DaysLeft, TimeSpan.FromDays(2), "notification-NoviceProtection2DaysLeft");
			ScheduleNoviceProtection(user, NoviceProtection1DaysLeft, TimeSpan.FromDays(1), "notification-NoviceProtection1DaysLeft");
			ScheduleNoviceProtection(user, NoviceProtection10HoursLeft, TimeSpan.FromHours(10), "notification-NoviceProtection10HoursLeft");
			ScheduleNoviceProtection(user, NoviceProtection5HoursLeft, TimeSpan.FromHours(5), "notification-NoviceProtection5HoursLeft");
			ScheduleNoviceProtection(user, NoviceProtection1HourLeft, TimeSpan.FromHours(1), "notification-NoviceProtection1HourLeft");

			// Counted from today's midnight, not from now. For example, at 15:00 on day D it fires
			// at 23:00 on day D+1.
			Schedule(NotificationTypeId.LoyaltyProgramExpired, LoyaltyProgramExpired, now.Date.AddHours(47), "notification-LoyaltyProgramExpired");

			// Compares calendar dates only, so registration up to 7 days back counts. It also
			// needs a map position.
			if (((now.Date - user.Experience.RegistratinTime.Date).Days <= 7) && (user.MapPos != null))
				Schedule(NotificationTypeId.AddedNewRaidLocations, AddedNewRaidLocations, now.Date.AddHours(24), "notification-AddedNewRaidLocations");

			user.Quests.ScheduleQuestNotification();
		}

		/// <summary>
		/// Fires timeLeft before novice protection ends. For example, with NoviceUserDays 7 and 5
		/// hours left, it fires at registration plus 6 days 19 hours.
		/// </summary>
		private void ScheduleNoviceProtection(UserReadContext user, int id, TimeSpan timeLeft, string localizationKey)
		{
			var noviceProtectionSpan = TimeSpan.FromDays(StaticData.Current.NoviceUserDays);
			var time = user.Experience.RegistratinTime.Add(noviceProtectionSpan - timeLeft);
			Schedule(NotificationTypeId.Other, id, time, localizationKey);
		}

		private static void Schedule(NotificationTypeId typeId, int id, DateTime finishTime, string localizationKey, params object[] objects)
		{
			// Device UTC is used only while AppModel is not active.
			var now = AppModel.IsActive ? AppModel.ServerTime.UtcNow : DateTime.UtcNow;

			var title = Localizer.Instance.Localize("notification-local-title");
			var message = Localizer.Instance.Localize(localizationKey, objects);
			// Truncates to whole seconds, so 0.9 seconds left becomes 0 and is skipped below.
			var timeToFinishSec = (int) (finishTime - now).TotalSeconds;

			if (timeToFinishSec <= 0)
				return;

			// Cancelling before the settings check means a disabled type still clears an older
			// pending notification with this id.
			Cancel(id);

			NotificationState state;
			// The read context is disposed as soon as the setting is read.
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				state = user.Notifications.GetNotificationState(typeId);
			}

			if (state == NotificationState.Disabled)
				return;

			// Only Enabled plays a sound; any other state that is not Disabled schedules a silent
			// notification.
			var enableSound = state == NotificationState.Enabled;
			// Title and message are localized on the calling thread and captured, so the queued
			// call only hands values to the platform.
			AppModel.MainThread.DispatchOrEnqueue("LocalNotificationsManager.Schedule", () => LocalNotifications.Schedule(id, enableSound, title, message, timeToFinishSec));
		}

		private static void Cancel(int id)
		{
			// Also goes through the main-thread queue, like scheduling.
			AppModel.MainThread.DispatchOrEnqueue("LocalNotificationsManager.Cancel", () => LocalNotifications.Cancel(id));
		}
	}
}
