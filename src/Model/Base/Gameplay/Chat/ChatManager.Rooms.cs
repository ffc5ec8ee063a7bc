/*
 * Keeps the client's chat rooms in memory and syncs them with the server through the auto-refresh
 * cycle. Init derives the user's room ids from the user id and enabled languages, and
 * UpdateAllianceRoomIds adds the alliance rooms. AutorefreshStarting writes the session id, the
 * last known message id and the room ids into the outgoing request, and AutorefreshSucceed merges
 * the response. Messages from notification rooms are parsed from JSON, applied to local
 * alliance-city and location state, and turned into chat lines that exist only on the client.
 * Room, ban and admin-message collections share one lock, and a change of server session id wipes
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common;
using Assets.Model.Common.Events;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Gameplay.AutoRefresh;
using Assets.Model.Gameplay.Chat.Data;
using Assets.Model.Common.Localization;
using Assets.Model.Common.ProfanityFilter;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Alliances;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Alliances.Cities;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using UnityEngine;
using Assets.Model.Gameplay.Chat;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Notifications;

using Language = Assets.Model.Gameplay.Alliances.Data.AllianceLanguage;

namespace Assets.Model.Base.Gameplay.Chat
{
	public class ChatManager
	{
		private const string RadioRoomPrefix = "m.";				//Сообщения в радио
		private const string RegionalRoomPrefix = "r.";				//Сообщения в регионе
		private const string AllianceRoomPrefix = "a.";				//Сообщения в альянсе
		private const string AllianceCustomRoomPrefix = "z.";		//Сообщения в пользовательских комнатах альянса
		private const string AdminRoomName = "n";					//Сообщения от администрации

		private const string UserNotificationRoomPrefix = "u.";		//Уведомления пользователя (изменения имени, выполнение квестов и т.п.)
		private const string AllianceNotificationRoomPrefix = "an.";//Уведомления альянса (объявление войны, изменение адреса и т.п.)
		/// <summary>
		/// In seconds. ProcessNotifications applies a notification only if its NotificationTime
		/// plus this delay is not earlier than server time. Older notifications can still show up
		/// as chat lines, but they change no local state.
		/// </summary>
		private const int NotificationDelay = 15;					//Таймаут отправки на терминал для УВ

		public static readonly TimeSpan BanInfoTimeout = TimeSpan.FromMinutes(1);

		/// <summary>
		/// Guards _rooms, _roomBanInfos, _adminMessages, both room-id sets and the session fields.
		/// Private helpers such as TryAddAdminMessages and EnumerateRoomIds expect the caller to
		/// already hold it.
		/// </summary>
		private readonly object _syncObject = new object();
		/// <summary>
		/// Keys are compared case-insensitively, like the keys of _rooms and the room-id sets, so
		/// server ids that differ only in case map to one entry.
		/// </summary>
		private readonly Dictionary<string, BanRoomInfo> _roomBanInfos = new Dictionary<string, BanRoomInfo>(StringComparer.OrdinalIgnoreCase);

		public EventNoExcept OnChatUpdated = new EventNoExcept(null);
		public UserEvent OnUnreadUpdated = new UserEvent("ChatManager.OnUnreadUpdated");

		#region Init
		private bool _inited;
		private int _usersPerRadioRoom;
		private int _usersPerRegionalRoom;
		private int _maxMessagesPerRoom;

		/// <summary>
		/// Echoed to the server on each refresh. When a response carries a different value,
		/// AutorefreshSucceed drops all rooms, ban infos and admin messages. Setting it to 0
		/// therefore makes the next nonzero server session look new, which forces a full rebuild.
		/// </summary>
		private long _sessionId;
		/// <summary>
		/// Zero means no refresh has succeeded yet in this session. AutorefreshStarting uses a
		/// nonzero value to switch on unread marking, so the first fetched history is not flagged
		/// as unread.
		/// </summary>
		private long _knownMessageId;
		private bool _isNeedMarkAsUnread;
		private HashSet<string> _allianceRoomIds;
		private HashSet<string> _regionalRoomIds;
		
		public string RadioRoomId { get; private set; }
		public string AllianceRoomId { get; private set; }
		public string UserNotificationRoomId { get; private set; }
		public string AllianceNotificationRoomId { get; private set; }

		/// <summary>
		/// Runs once until Clear resets the flag. Later calls return before touching any state.
		/// Example: usersPerRadioRoom 500 and UserId 1234 give 1234/500+1 = 3, so the radio room id
		/// is the radio prefix followed by 3. A value of 0 skips the division and uses index 1.
		/// </summary>
		public void Init(int usersPerRadioRoom, int usersPerRegionalRoom, int maxMessagesPerRoom)
		{
			lock (_syncObject)
			{
				if (_inited)
				{
					return;
				}

				_usersPerRadioRoom = usersPerRadioRoom;
				_maxMessagesPerRoom = maxMessagesPerRoom;
				_usersPerRegionalRoom = usersPerRegionalRoom;

				var radioRoomIndex = _usersPerRadioRoom == 0 ? 1 : (int)(AppModel.UserId / _usersPerRadioRoom + 1);

				RadioRoomId = RadioRoomPrefix + radioRoomIndex;
				UserNotificationRoomId = UserNotificationRoomPrefix + AppModel.UserId;
				_allianceRoomIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				// Must come after _usersPerRegionalRoom is assigned, because GetRegionalRoomId
				// reads that field to pick the room index.
				_regionalRoomIds = new HashSet<string>(AppModel.Settings.GetEnabledLanguages().Select(l => GetRegionalRoomId(l)), StringComparer.OrdinalIgnoreCase);

				_sessionId = 0;
				_knownMessageId = 0;
				
				_isNeedMarkAsUnread = false;

				_rooms.Clear();
				_roomBanInfos.Clear();
				_adminMessages.Clear();
				_inited = true;
			}

			// Called after the lock is released, because it reads the user first and then takes
			// the lock itself.
			UpdateAllianceRoomIds();
		}

		/// <summary>
		/// Only lowers the flag so that the next Init runs again. The rooms and ban infos stay in
		/// memory until that Init clears them.
		/// </summary>
		public void Clear()
		{
			lock (_syncObject)
			{
				_inited = false;
			}
		}
		#endregion

		#region Rooms
		private readonly Dictionary<string, ChatRoom> _rooms = new Dictionary<string, ChatRoom>(StringComparer.OrdinalIgnoreCase);
		private readonly List<ChatMessage> _adminMessages = new List<ChatMessage>();

		public ChatRoom GetRoom(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}

			lock (_syncObject)
			{
				ChatRoom result;
				return _rooms.TryGetValue(id, out result) ? result : null;
			}
		}

		public void RemoveRoom(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return;
			}

			lock (_syncObject)
			{
				_rooms.Remove(id);
			}

			OnChatUpdated.Enqueue();
		}

		/// <summary>
		/// Takes no lock. The unread event fires only on the unread-to-read transition, so marking
		/// an already read message again raises nothing.
		/// </summary>
		public void ReadMessage(ChatMessage message)
		{
			var needTrigger = message.IsRead == false;

			message.IsRead = true;

			if (needTrigger)
			{
				OnUnreadUpdated.Enqueue();
			}
		}
		
		/// <summary>
		/// Builds the new id set from user data outside the lock, then replaces _allianceRoomIds
		/// under it. A custom room is included only if the user's rank is in its AllowedRanks. An
		/// invited member can still get custom rooms, but has no main alliance room or alliance
		/// notification room. Rooms that drop out of the set stay in _rooms.
		/// </summary>
		public void UpdateAllianceRoomIds()
		{
			var allianceRoomIds = new HashSet<string>();
			UserChatSettings settings;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				settings = user.ChatSettings.Get();

				if (user.Alliance.UserAllianceId.HasValue && user.Alliance.UserRankId.HasValue)
				{
					var customRooms = user.Alliance.Chat.RoomsFromUser;
					if (customRooms != null)
					{
						foreach (var pair in customRooms)
						{
							var roomId = (AllianceChatRoomId)pair.Key;
							var roomData = pair.Value;
							if (roomData.AllowedRanks.Contains((int)user.Alliance.UserRankId.Value))
							{
								allianceRoomIds.Add(GetCustomAllianceRoomId(user.Alliance.UserAllianceId.Value, roomId));
							}
						}
					}
					
					if (user.Alliance.UserRankId == AllianceMemberRankId.Invited)
					{
						AllianceRoomId = null;
						AllianceNotificationRoomId = null;
					}
					else
					{
						var allianceId = user.Alliance.UserAllianceId.Value;
						AllianceRoomId = AllianceRoomPrefix + allianceId;
						AllianceNotificationRoomId = AllianceNotificationRoomPrefix + allianceId;
						allianceRoomIds.Add(AllianceRoomId);
					}
				}
			}

			lock (_syncObject)
			{
				_allianceRoomIds.Clear();

				var newRoomCreated = false;
				foreach (var roomId in allianceRoomIds)
				{
					_allianceRoomIds.Add(roomId);
					if (!_rooms.ContainsKey(roomId))
					{
						// A room created here is seeded with the admin messages kept so far. They
						// are passed as not unread, because they are already known.
						var room = new ChatRoom(roomId, _maxMessagesPerRoom);
						room.AddAdminMessages(_adminMessages, settings, false);
						_rooms.Add(roomId, room);
						newRoomCreated = true;
					}
				}

				// Resetting the session makes the next response rebuild every room, so the newly
				// added rooms receive their history from the server.
				if (newRoomCreated)
				{
					_sessionId = 0;
					OnChatUpdated.Enqueue();
				}
			}
		}
		#endregion

		#region Ban management

		public BanRoomInfo GetBanInfo(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}

			lock (_syncObject)
			{
				BanRoomInfo result;
				return _roomBanInfos.TryGetValue(id, out result) ? result : null;
			}
		}

		public void UpdateBanInfo(string roomId, BanRoomInfo info)
		{
			lock (_syncObject)
			{
				_roomBanInfos[roomId] = info;
			}
		}

		/// <summary>
		/// A null map is ignored. Entries are merged: keys in infos overwrite existing ones, and
		/// other rooms keep their ban info.
		/// </summary>
		public void UpdateBanInfos(Dictionary<string, BanRoomInfo> infos)
		{
			if (infos == null)
			{
				return;
			}

			lock (_syncObject)
			{
				foreach (var pair in infos)
				{
					var roomId = pair.Key;
					var info = pair.Value;
					_roomBanInfos[roomId] = info;
				}
			}
		}

		#endregion


		#region Autorefresh
		/// <summary>
		/// The request lists the rooms in this order: radio, admin, user notifications, alliance
		/// notifications if the user has that room, the regional rooms, then the alliance and
		/// custom alliance rooms. The main alliance room comes through _allianceRoomIds. Unread
		/// marking starts only after a message id is already known.
		/// </summary>
		public void AutorefreshStarting(AutoRefreshRequestDto request)
		{
			lock (_syncObject)
			{
				var chatRefrsh = request.ChatRefresh;
				chatRefrsh.SessionId = _sessionId;
				chatRefrsh.KnownMessageId = _knownMessageId;
				_isNeedMarkAsUnread = _knownMessageId != 0;
				chatRefrsh.RoomIds.Add(RadioRoomId);
				chatRefrsh.RoomIds.Add(AdminRoomName);
				chatRefrsh.RoomIds.Add(UserNotificationRoomId);

				if (!string.IsNullOrEmpty(AllianceNotificationRoomId))
				{
					chatRefrsh.RoomIds.Add(AllianceNotificationRoomId);
				}

				chatRefrsh.RoomIds.AddRange(_regionalRoomIds);
				chatRefrsh.RoomIds.AddRange(_allianceRoomIds);
			}
		}

		/// <summary>
		/// A lazy iterator over the live fields and sets, so the caller must hold the lock while
		/// enumerating. It yields the rooms that receive admin messages. Notification rooms and the
		/// admin room itself are not included.
		/// </summary>
		private IEnumerable<string> EnumerateRoomIds()
		{
			if (!string.IsNullOrEmpty(RadioRoomId))
			{
				yield return RadioRoomId;
			}

			if (!string.IsNullOrEmpty(AllianceRoomId))
			{
				yield return AllianceRoomId;
			}

			foreach (var roomId in _regionalRoomIds)
			{
				yield return roomId;
			}

			foreach (var roomId in _allianceRoomIds)
			{
				yield return roomId;
			}
		}

		/// <summary>
		/// User data is read before the lock, and the blacklist is copied, so filtering does not
		/// need the user context. When no room updates arrive, the method returns early, and
		/// notification processing and RefreshUserNotes are skipped. Work that edits the user or
		/// runs commands happens after the lock is released.
		/// </summary>
		public void AutorefreshSucceed(AutoRefreshResponseDto response)
		{
			var chatRefresh = response.ChatRefresh;
			if (chatRefresh == null)
			{
				return;
			}

			List<long> blackList = null;
			UserChatSettings settings;
			using (var user = AppModel.ReadUser())
			{
				settings = user.ChatSettings.Get();
				if (user.Messages.BlackList.Count > 0)
				{
					blackList = new List<long>(user.Messages.BlackList);
				}
			}

			var serverNotifications = new List<ServerNotification>();
			
			lock (_syncObject)
			{
				if (_sessionId != chatRefresh.SessionId)
				{
					_isNeedMarkAsUnread = false;
					_rooms.Clear();
					_roomBanInfos.Clear();
					_adminMessages.Clear();
				}
				// The known message id is stored even when there are no room updates, so the next
				// request only asks for newer messages.
				_sessionId = chatRefresh.SessionId;
				_knownMessageId = chatRefresh.KnownMessageId;

				if (chatRefresh.RoomUpdates == null || chatRefresh.RoomUpdates.Count == 0)
				{
					return;
				}

				// Only the last update for the admin room and for the alliance notification room
				// is kept. Both are applied after the loop, once all rooms from this response
				// exist.
				ChatRoomUpdate adminMessagesUpdate = null;
				ChatRoomUpdate allianceNotificationsUpdate = null;
				foreach (var update in chatRefresh.RoomUpdates)
				{
					//parse messages from notification rooms
					if (IsNotification(update))
					{
						var isAllianceNotification = IsAllianceNotification(update);
						var isUserNotification = IsUserNotification(update);

						// The ref argument replaces update.Messages with the generated chat lines.
						// The raw JSON messages are gone after this call.
						var notifications = BuildNotifications(ref update.Messages);
						if (isUserNotification)
						{
							//user notifications must be processed fast 
							serverNotifications.AddRange(notifications);
						}
						else if (isAllianceNotification)
						{
							//add alliance notifications to chat
							if (string.IsNullOrEmpty(AllianceNotificationRoomId))
							{
								// Without an alliance notification room, for example while only
								// invited, these notifications are neither applied to state nor
								// shown.
								continue;
							}

							serverNotifications.AddRange(notifications);
						
							update.Messages.RemoveAll(m => string.IsNullOrEmpty(m.Text)); //заполнен только ид
							if (update.Messages.Count != 0)
							{
								allianceNotificationsUpdate = update;
							}
						}
						continue;
					}

					// Censoring runs before blacklist filtering. Both mutate the update's own
					// message list, which is then handed to the room.
					update.Messages.ForEach(message => message.Text = ProfanityManager.Censor(message.Text));

					if (blackList != null)
					{
						update.Messages.RemoveAll(m => blackList.Contains(m.UserId));
					}

					if (update.RoomId == AdminRoomName)
					{
						adminMessagesUpdate = update;
					}
					else
					{
						ChatRoom room;
						if (!_rooms.TryGetValue(update.RoomId, out room))
						{
							// Messages of a room seen for the first time are added without unread
							// flags. Only the seeded admin messages follow _isNeedMarkAsUnread.
							room = new ChatRoom(update.RoomId, _maxMessagesPerRoom, update.Messages);
							room.AddAdminMessages(_adminMessages, settings, _isNeedMarkAsUnread);
							_rooms.Add(update.RoomId, room);
						}
						else
						{
							bool needNotifyCountUpdate = false;
							foreach (var message in update.Messages)
							{
								// The user's own messages are never flagged unread. One unread
								// event is raised per room update, not one per message.
								if (_isNeedMarkAsUnread && message.UserId != AppModel.UserId)
								{
									message.IsRead = false;
									needNotifyCountUpdate = true;
								}
							}
							room.AddMessages(update.Messages);
							if (needNotifyCountUpdate)
							{
								OnUnreadUpdated.Enqueue();
							}
						}
					}
				}

				// Deferred until after the loop, so rooms created in this pass are seeded with the
				// earlier admin messages and then receive the new ones exactly once.
				TryAddAdminMessages(adminMessagesUpdate, settings);
				TryAddAllianceNotificationsMessages(allianceNotificationsUpdate, settings);
			}
			
			if (serverNotifications.Count > 0)
			{
				ProcessNotifications(serverNotifications);
			}

			RefreshUserNotes();
		}

		/// <summary>
		/// The messages are appended to _adminMessages so that rooms created later can be seeded
		/// with them. Missing rooms for any of the user's room ids are created here so every room
		/// shows the admin messages.
		/// </summary>
		private void TryAddAdminMessages(ChatRoomUpdate update, UserChatSettings settings)
		{
			if (update == null || update.RoomId != AdminRoomName)
			{
				return;
			}

			_adminMessages.AddRange(update.Messages);

			foreach (var roomId in EnumerateRoomIds())
			{
				ChatRoom room;
				if (!_rooms.TryGetValue(roomId, out room))
				{
					_rooms.Add(roomId, room = new ChatRoom(roomId, _maxMessagesPerRoom));
				}

				room.AddAdminMessages(update.Messages, settings, _isNeedMarkAsUnread);
			}
		}

		/// <summary>
		/// Alliance notification lines go only into the main alliance room. If that room is not in
		/// _rooms yet, the lines are dropped rather than creating it.
		/// </summary>
		private void TryAddAllianceNotificationsMessages(ChatRoomUpdate update, UserChatSettings settings)
		{
			if (update == null || update.Messages == null || update.Messages.Count == 0)
			{
				return;
			}

			if (AllianceRoomId == null)
			{
				return;
			}

			ChatRoom room;
			if (!_rooms.TryGetValue(AllianceRoomId, out room))
			{
				return;
			}

			room.AddAdminMessages(update.Messages, settings, _isNeedMarkAsUnread);
		}

		/// <summary>
		/// Collects every sender id and every user referenced by an administrative message that has
		/// no note yet. With none missing, it signals the chat update at once. Otherwise the update
		/// is signalled only when the notes command succeeds. The command runs outside the lock.
		/// </summary>
		private void RefreshUserNotes()
		{
			var users = new HashSet<long>();
			lock (_syncObject)
			{
				//Проход по всем микрокомнатам и получения всех пользователей, упоминающихся в сообщениях
				foreach (var roomPair in _rooms)
				{
					foreach (var message in roomPair.Value.Messages)
					{
						TryAdd(users, message.UserId);
						if (message.AdministrativeMessage != null && message.AdministrativeMessage.UserId != null)
						{
							TryAdd(users, message.AdministrativeMessage.UserId.Value);
						}
					}
				}

				if (users.Count == 0)
				{
					OnChatUpdated.Enqueue();
					return;
				}
			}

			//Запрос заметок для всех упомянутых пользователей
			var cmd = new GetNotesCmd(users.ToList(), null, null, true, true, true);
			cmd.IfOk(cmd1 => OnChatUpdated.Enqueue());
			cmd.Execute();
		}

		/// <summary>
		/// Ids whose notes are already loaded are skipped, and the HashSet removes duplicates.
		/// </summary>
		private void TryAdd(HashSet<long> users, long id)
		{
			if (!AppModel.UserNotes.Contains(id))
			{
				users.Add(id);
			}
		}
		#endregion

		#region Notifications

		private bool IsNotification(ChatRoomUpdate roomUpdate)
		{
			return IsUserNotification(roomUpdate) || IsAllianceNotification(roomUpdate);
		}

		private bool IsUserNotification(ChatRoomUpdate roomUpdate)
		{
			return roomUpdate.RoomId.StartsWith(UserNotificationRoomPrefix);
		}

		/// <summary>
		/// Alliance chat ids are the alliance prefix followed by a number, so they never start with
		/// the alliance notification prefix and are not mistaken for notifications.
		/// </summary>
		private bool IsAllianceNotification(ChatRoomUpdate roomUpdate)
		{
			return roomUpdate.RoomId.StartsWith(AllianceNotificationRoomPrefix);
		}

		/// <summary>
		/// Each raw message's Text is parsed as one ServerNotification. It can yield zero or more
		/// chat lines, and the list is replaced through the ref parameter. Every notification is
		/// returned, including those that produce no text.
		/// </summary>
		private IEnumerable<ServerNotification> BuildNotifications(ref List<ChatMessage> roomUpdates)
		{
			//map messages to notification texts
			var chatMessages = new List<ChatMessage>();
			var notifications = new List<ServerNotification>();

			foreach (var update in roomUpdates)
			{
				List<string> texts;
				var notification = BuildNotification(update, out texts);
				var messages = BuildChatMessages(update, texts);
				notifications.Add(notification);
				
				if (messages != null && messages.Count > 0)
				{
					chatMessages.AddRange(messages);
				}
			}

			roomUpdates = chatMessages;
			return notifications;
		}

		private ServerNotification BuildNotification(ChatMessage notification, out List<string> messages)
		{
			messages = new List<string>();
			var serverNotification = notification.Text.FromJsonStr<ServerNotification>();
			var allianceNotifications = serverNotification.AllianceNotifications;
			if (allianceNotifications != null && allianceNotifications.Count > 0)
			{
				messages.AddRange(allianceNotifications.Select(n => BuildMessage(n)).Where(txt => txt != null));
			}
			return serverNotification;
		}

		/// <summary>
		/// Only finished, created, teleported, downgraded and interrupted events produce chat text.
		/// Other types return null and appear in no chat, but ProcessAllianceNotification still
		/// applies them. Missing data fields also yield null.
		/// </summary>
		private string BuildMessage(AllianceNotification notification)
		{
			if (notification.Data == null)
			{
				return null;
			}

			var level = notification.Data.Level;
			var pos = notification.Data.Position;
			var techId = notification.Data.TechId;
			var allianceResources = notification.Data.AllianceResources;

			switch (notification.Type)
			{
				case AllianceNotificationType.CityRefreshEffectiveLevels:
				case AllianceNotificationType.CityTechnologyUpgradeStarted:
				case AllianceNotificationType.CityUpgradeStarted:
				case AllianceNotificationType.CityUnitsChanged:
				case AllianceNotificationType.AllianceResourcesChanged:
				case AllianceNotificationType.AllianceEnemyCityDowngraded:
				{
					return null; //Эти оповещения должни приходить в авторефреше. А у нас чат(
				}
				case AllianceNotificationType.CityTechnologyUpgradeFinished:
				{
					if (!techId.HasValue || !level.HasValue)
					{
						return null;
					}
					var tech = StaticData.Current.AllianceCityData.GetTechnologyType(techId.Value);
					var techName = tech.Name;

					return Localizer.Instance.Localize("allianceChat-technology-upgradeFinished", techName, level.Value);
				}
				case AllianceNotificationType.CityUpgradeFinished:
				{
					return level.HasValue ? Localizer.Instance.Localize("allianceChat-city-upgradeFinished", level.Value) : null;
				}
				case AllianceNotificationType.CityCreated:
				{
					return pos != null ? Localizer.Instance.Localize("allianceChat-city-created", pos.ToString()) : null;
				}
				case AllianceNotificationType.CityTeleported:
				{
					return pos != null ? Localizer.Instance.Localize("allianceChat-city-teleported", pos.ToString()) : null;
				}
				case AllianceNotificationType.CityDowngraded:
				{
					return allianceResources != null && level.HasValue ? Localizer.Instance.Localize("allianceChat-city-downgraded", level.Value, allianceResources.Cash) : null;
				}
				case AllianceNotificationType.CityUpgradeInterrupted:
				{
					return allianceResources != null ? Localizer.Instance.Localize("allianceChat-city-upgradeInterrupted", allianceResources.Cash) : null;
				}
			}
			return null;
		}

		/// <summary>
		/// Each text gets its own copy of the base message. Example: base id 500 with two texts
		/// gives ids -501 and -502.
		/// </summary>
		private List<ChatMessage> BuildChatMessages(ChatMessage baseMsg, List<string> texts)
		{
			if (baseMsg == null || texts == null || texts.Count == 0)
			{
				return null;
			}
			var baseId = baseMsg.Id;
			var messages = new List<ChatMessage>();
			for (int i = 0; i < texts.Count; i++)
			{
				var message = baseMsg.Copy();
				message.Id = -((long)baseId + i + 1);//Делаем отрицательный ид для уведомлений, чтобы их было видно только на клиенте
				message.Text = texts[i];
				message.AdministrativeMessage = new AdministrativeChatMessage(); //для утсойчивости батчинга альянса
				messages.Add(message);
			}
			return messages;
		}

		/// <summary>
		/// Example: a notification stamped 12:00:00 processed at 12:00:20 is dropped, because
		/// 12:00:15 is earlier than now. Alliance notifications are those with a non-null
		/// AllianceNotifications list. User notifications are limited to the RefreshLocation type.
		/// </summary>
		private void ProcessNotifications(IEnumerable<ServerNotification> notifications)
		{
			var now = AppModel.ServerTime.UtcNow;
			var timeoutNotifications = notifications.Where(n => n.NotificationTime.AddSeconds(NotificationDelay) >= now).ToList();
			var allianceNotifications = timeoutNotifications.Where(n => n.AllianceNotifications != null).ToList();
			var userNotifications = timeoutNotifications.Where(n => n.Type == UserNotifiationType.RefreshLocation).ToList();

			if (allianceNotifications.Count > 0)
			{
				ProcessAllianceNotifications(allianceNotifications);
			}

			if (userNotifications.Count > 0)
			{
				ProcessUserNotifications(userNotifications);
			}
		}

		/// <summary>
		/// Distinct location ids are gathered so that each location is requested once in a single
		/// command.
		/// </summary>
		private void ProcessUserNotifications(IEnumerable<ServerNotification> notifications)
		{
			var locations = new HashSet<long>();
			foreach (var notification in notifications)
			{
				var locationId = notification.LocationId;
				locations.Add(locationId);
			}

			if (locations.Count == 0)
			{
				return;
			}

			var getLocationsCmd = new GetOwnLocationsCmd(locations);
			getLocationsCmd.Execute();//В случае ошибки все обновится при следующем ар
		}

		/// <summary>
		/// Notifications are applied in revision order under one edit context. Example: with a
		/// local revision of 10, revision 11 is applied and stored. If the next one is 13, the gap
		/// is 2, so applying stops and the whole city is reloaded. A notification with a units
		/// change stops processing before any part of it is applied. Buyables are updated in every
		/// case.
		/// </summary>
		private void ProcessAllianceNotifications(IEnumerable<ServerNotification> notifications)
		{
			using (var user = AppModel.EditUser())
			{
				var mustForceAlRefresh = false;
				foreach (var notification in notifications.OrderBy(not => not.Revision))
				{
					var newTechLevels = notification.NewLevels;
					var ntfRevision = notification.Revision;
					var localRevision = user.Alliance.City.Revision;

					if (ntfRevision - localRevision > 1)//Если пропущено более одной ревизии, то делаем форсированный рефреш
					{
						mustForceAlRefresh = true;
					}

					if (notification.AllianceNotifications.Any(n => n.Type == AllianceNotificationType.CityUnitsChanged))
					{
						mustForceAlRefresh = true; //Юниты меняются только после карты, так что применять нотификации смысла нет.
					}

					if (mustForceAlRefresh)
					{
						break;
					}

					foreach (var n in notification.AllianceNotifications)
					{
						var ignoreRevision = IgnoreRevision(n.Type);
						
						// Notifications not newer than the local revision are skipped, except for
						// the types that IgnoreRevision lists.
						if (!ignoreRevision && localRevision >= ntfRevision)
						{
							//Старые нотификации не нужно применять
							continue;
						}

						ProcessAllianceNotification(user, n, newTechLevels);
					}

					if (ntfRevision > localRevision)
					{
						user.Alliance.City.Revision = ntfRevision;
					}
				}

				user.Buying.UpdateCityBuyables();

				if (mustForceAlRefresh)
				{
					user.Alliance.City.LoadCity();
				}
			}
		}

		/// <summary>
		/// Every optional field is read into a nullable local, so a notification without Data
		/// applies nothing. Each case calls the city update only when all of its required fields
		/// are present; otherwise the notification is silently ignored.
		/// </summary>
		private void ProcessAllianceNotification(UserEditContext user, AllianceNotification notification, EffectiveTechnologyLevelHistoryItem newLevels)
		{
			var data = notification.Data;
			var techId = data == null ? (int?)null : data.TechId;
			var level = data == null ? (int?)null : data.Level;
			var startTime = data == null ? (DateTime?)null : data.StartTime;
			var finishTime = data == null ? (DateTime?)null : data.FinishTime;
			var pos = data == null ? null : data.Position;
			var allianceResources = data == null ? null : data.AllianceResources;

			switch (notification.Type)
			{
                case AllianceNotificationType.CityRefreshEffectiveLevels:
                {
                    if (newLevels != null)
                    {
                        user.Alliance.City.Technology.AddNewLevels(newLevels);
                    }
                    break;
			    }
				case AllianceNotificationType.CityTechnologyUpgradeStarted:
				{
					if (techId != null && startTime != null && finishTime != null && level != null)
					{
						user.Alliance.City.Technology.UpgradeStarted(techId.Value, startTime.Value, finishTime.Value, level.Value);
					}
					break;
				}
				case AllianceNotificationType.CityTechnologyUpgradeFinished:
				{
					if (techId != null && level != null)
					{
						user.Alliance.City.Technology.UpgradeFinished(techId.Value, level.Value);
					}
					break;
				}
				case AllianceNotificationType.CityUpgradeStarted:
				{
					if (startTime != null && finishTime != null)
					{
						user.Alliance.City.UpgradeStarted(startTime.Value, finishTime.Value);
					}
					break;
				}
				case AllianceNotificationType.CityUpgradeFinished:
				{
					if (level != null)
					{
						user.Alliance.City.UpgradeFinished(level.Value);
					}
					break;
				}
				case AllianceNotificationType.CityCreated:
				{
					// A missing city name falls back to the static default name.
					var name = data == null || data.Name == null ? StaticData.Current.AllianceCityData.DefaultName : data.Name;
					var cityId = data == null ? (long?)null : data.CityId;
					if (cityId != null && name != null && pos != null)
					{
						user.Alliance.City.Created(cityId.Value, name, pos);
					}
					break;
				}
				case AllianceNotificationType.CityTeleported:
				{
					var teleportationTime = data == null ? (DateTime?)null : data.TeleportationTime;
					if (pos != null && teleportationTime != null)
					{
						user.Alliance.City.Teleported(pos, teleportationTime.Value);
						user.Notifications.AllianceCityTeleported();
					}
					break;
				}
				case AllianceNotificationType.CityDowngraded:
				{
					var downgradeTime = data == null ? (DateTime?)null : data.DowngradeTime;
					if (level != null && downgradeTime != null && allianceResources != null)
					{
						user.Alliance.City.Downgraded(level.Value, downgradeTime.Value, allianceResources);
					}
					break;
				}
				case AllianceNotificationType.CityUpgradeInterrupted:
				{
					if (level != null && allianceResources != null)
					{
						user.Alliance.City.UpgradeInterrupted(level.Value, allianceResources);
					}
					break;
				}
				case AllianceNotificationType.AllianceResourcesChanged:
				{
					if (allianceResources != null)
					{
						user.Alliance.City.ResourcesChanged(allianceResources);
					}
					break;
				}
				case AllianceNotificationType.AllianceEnemyCityDowngraded:
				{
					var enemyCityId = data == null ? (long?)null : data.EnemyCityId;
					if (enemyCityId != null && level != null) //Эффективность уже обновилась к этому моменту.
					{
						user.Alliance.City.EnemyDowngraded(level.Value);
					}
					break;
				}
			}
		}

		/// <summary>
		/// These types are applied even when their revision is not newer than the local one.
		/// </summary>
		private bool IgnoreRevision(AllianceNotificationType type)
		{
			return
				type == AllianceNotificationType.AllianceResourcesChanged ||
				type == AllianceNotificationType.CityCreated ||
				type == AllianceNotificationType.AllianceEnemyCityDowngraded ||
				type == AllianceNotificationType.CityUpgradeStarted ||
				type == AllianceNotificationType.CityUpgradeFinished;
		}
		#endregion

		#region Отправка сообщения
		/// <summary>
		/// Example: with 1000 users per regional room and UserId 2500, the index is 2500/1000+1 =
		/// 3. The id is the regional prefix, then the language locale, a dot and 3.
		/// </summary>
		public string GetRegionalRoomId(Language language)
		{
			var regionalRoomIndex = _usersPerRegionalRoom == 0 ? 1 : (int)(AppModel.UserId / _usersPerRegionalRoom + 1);
			 
			return string.Format("{0}{1}.{2}", RegionalRoomPrefix, language.ToLocale(), regionalRoomIndex);
		}

		/// <summary>
		/// Format renders the enum value by name, then a dot and the alliance id.
		/// </summary>
		public string GetCustomAllianceRoomId(long allianceId, AllianceChatRoomId roomId)
		{
			return string.Format("{0}{1}.{2}", AllianceCustomRoomPrefix, roomId, allianceId);
		}

		/// <summary>
		/// True for the user's radio room and for any of the regional rooms. Read without the lock.
		/// </summary>
		public bool IsRadioRoom(string roomId)
		{
			return roomId == RadioRoomId || _regionalRoomIds.Contains(roomId);
		}
		#endregion
		#region Рендеринг сообщений

		/// <summary>
		/// Throws on null. It returns null for UserMessage, for unlisted types, and when the
		/// required data is missing. PvpRatingWinner and ChatBan need the user's note to be loaded
		/// already, which RefreshUserNotes requests for every user mentioned in chat.
		/// </summary>
		public string GetAdministrativeMessage(AdministrativeChatMessage message)
		{
			if (message == null)
			{
				throw new NullReferenceException("Message == null");
			}

			var localizer = Localizer.Instance;

			string text = null;
			switch (message.Type)
			{
				case AdministrativeChatMessageType.EnemyRequestAccepted:
					text = BuildDiplomaticRelationText("common-administrativeMessage-enemyRequestAccepted", message);
					break;
				case AdministrativeChatMessageType.WarRequestAccepted:
					text = BuildDiplomaticRelationText("common-administrativeMessage-warRequestAccept", message);
					break;
				case AdministrativeChatMessageType.WarRequestDeclined:
					text = BuildDiplomaticRelationText("common-administrativeMessage-warRequestDeclined", message);
					break;
				case AdministrativeChatMessageType.WarCanceled:
					text = BuildDiplomaticRelationText("common-administrativeMessage-warCanceled", message);
					break;
				case AdministrativeChatMessageType.PvpRatingWinner:
				{
					if (message.UserId != null)
					{
						var user = AppModel.UserNotes[message.UserId.Value];
						if (user != null)
						{
							text = string.Format(localizer.Localize("common-administrativeMessage-pvpRatingWinner"), user.SectorName, message.Points);
						}
					}
					break;
				}
				case AdministrativeChatMessageType.TowerOccuppied:
				{
					// Three variants: both alliances known, only alliance A, or otherwise alliance
					// B alone.
					if (message.AllianceA != null && message.AllianceB != null)
					{
						text = localizer.Localize("common-administrativeMessage-towerOccupied", message.AllianceNameA, message.TowerNumber, message.TowerPos.X, message.TowerPos.Y, message.AllianceNameB);
					}
					else if (message.AllianceA != null)
					{
						text = localizer.Localize("common-administrativeMessage-towerOccupied2", message.AllianceNameA, message.TowerNumber, message.TowerPos.X, message.TowerPos.Y);
					}
					else
					{
						text = localizer.Localize("common-administrativeMessage-towerOccupied3", message.AllianceNameB, message.TowerNumber, message.TowerPos.X, message.TowerPos.Y);
					}
					break;
				}
				case AdministrativeChatMessageType.TowerUpgraded:
				{
					text = localizer.Localize("common-administrativeMessage-towerUpgraded", message.AllianceNameA, message.TowerNumber, message.TowerPos.X, message.TowerPos.Y, message.TowerLevel);
					break;
				}
				case AdministrativeChatMessageType.TowerSlotsAvailable:
				{
					text = localizer.Localize("common-administrativeMessage-towerSlotsAvailable");
					break;
				}
				case AdministrativeChatMessageType.WeeklyRatingUpdated:
				{
					text = localizer.Localize("common-administrativeMessage-weeklyRatingUpdated");
					break;
				}
				case AdministrativeChatMessageType.ResourceMinesAdded:
				{
					text = localizer.Localize("common-administrativeMessage-resourceMinesAdded");
					break;
				}
				case AdministrativeChatMessageType.ArtifactMinesAdded:
				{
					text = localizer.Localize("common-administrativeMessage-artifactMinesAdded");
					break;
				}
				case AdministrativeChatMessageType.TowersAdded:
				{
					text = localizer.Localize("common-administrativeMessage-towersAdded");
					break;
				}
				case AdministrativeChatMessageType.UserMessage:
					break;
				case AdministrativeChatMessageType.ChatBan:
				{
					var user = message.UserId == null ? null : AppModel.UserNotes[message.UserId.Value];
					var userName = user == null ? null : user.SectorName;
					text = userName == null ? null : string.Format(localizer.Localize("common-administrativeMessage-chatBan"), userName, message.BanReason);
					break;
				}
				case AdministrativeChatMessageType.AllianceAchivementReceived:
				{
					if (message.AchievementTypeId != null)
					{
						var type = StaticData.Current.AllianceData.GetAchievementType(message.AchievementTypeId.Value);
						if (type != null)
						{
							// A null disabled list means every achievement type is shown.
							if (StaticData.Current.AllianceData.DisabledAchievementTypes == null ||
								!StaticData.Current.AllianceData.DisabledAchievementTypes.Contains((int)type.TypeId))
							{
								text = localizer.Localize("common-administrativeMessage-allianceAchievementReceived", message.AllianceNameA, type.TextName.Value, message.AchievementLevel);
							}
						}
					}
					break;
				}
			}
			return text;
		}

		/// <summary>
		/// Each alliance name is taken from the message if it is non-empty, otherwise from the
		/// alliance notes by id. If neither is available, null goes to the localizer.
		/// </summary>
		private static string BuildDiplomaticRelationText(string text, AdministrativeChatMessage message)
		{
			if (message == null)
			{
				throw new NullReferenceException("Message == null");
			}

			string nameA = null;
			string nameB = null;
			if (!string.IsNullOrEmpty(message.AllianceNameA))
			{
				nameA = message.AllianceNameA;
			}
			else if (message.AllianceA != null)
			{
				var noteA = AppModel.AllianceNotes[message.AllianceA.Value];
				nameA = noteA.Name;
			}

			if (!string.IsNullOrEmpty(message.AllianceNameB))
			{
				nameB = message.AllianceNameB;
			}
			else if (message.AllianceB != null)
			{
				var noteB = AppModel.AllianceNotes[message.AllianceB.Value];
				nameB = noteB.Name;
			}

			return Localizer.Instance.Localize(text, nameA, nameB);
		}
		#endregion
	}
}
