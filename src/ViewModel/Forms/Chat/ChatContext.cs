/*
 * Backs the chat form, which has a global tab and an alliance tab. Subscribe listens to chat
 * updates, and also to alliance changes while the alliance is still loading. It then restores the
 * saved tab and the alliance name and emblem. Refresh rebuilds both message lists from the chat
 * rooms. Text typed into the input is kept per tab, so switching tabs brings back each tab's
 * draft. SendMessageCallback trims and shortens the text, picks the current tab's room and sends
 * it, blocking new sends until the command finishes.
 */
using System.Collections.Generic;
using System.Reflection;

using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Chat;
using Assets.Model.Gameplay.Chat.Data;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Embassy.Emblem;

using Assets.ViewModel.Popups;
using Assets.Dependencies.Logging;


namespace Assets.ViewModel.Forms.Chat
{
	using System.Linq;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Popups;


	public class ChatContext : FormContext
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public readonly IntProperty TabIndex = new IntProperty();

		public readonly BoolProperty IsAllianceChatExist = new BoolProperty(true);
		public readonly StringProperty AllianceName = new StringProperty();

		public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();

		public readonly Collection<ChatFormItemContext> GlobalChatMessages = new Collection<ChatFormItemContext>();
		public readonly Collection<ChatFormItemContext> AllianceChatMessages = new Collection<ChatFormItemContext>();

		public readonly StringProperty Message = new StringProperty();

		/// <summary>
		/// Unsent input per tab index. It is written on every change of Message and read back when
		/// the tab changes.
		/// </summary>
		private readonly Dictionary<int, string> _inputMessages = new Dictionary<int, string>();
		/// <summary>
		/// Set while a send command is running so that repeated clicks return early; it is cleared
		/// in the command's finished callback.
		/// </summary>
		private bool _sending;

		public ChatContext()
		{
		}

		protected override void Initialize(UserReadContext user)
		{
			TitleText.SetLocalizedValue("forms-chatForm-caption");

			TabIndex.OnChange += TabIndex_OnChange;
			Message.OnChange += Message_OnChange;

			_sending = false;
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(AppModel.Chat.OnChatUpdated);

			if (user.Alliance.IsLoading)
			{
				Subscriber.Enable(user.Alliance.OnChanged);
			}

			// Runs every time Subscribe runs, so the tab and the alliance header are restored then
			// as well.
			FirstRefresh(user);
		}

		private void FirstRefresh(UserReadContext user)
		{
			if (!AppModel.IsActive)
			{
				return;
			}

			var savedTab = (int)AppViewModel.MainScene.CurrentChatTab;
			// When this changes the value, TabIndex_OnChange loads that tab's draft and stores the
			// tab in the main scene.
			TabIndex.Set(savedTab);

			if (user.Alliance.UserInAlliance)
			{
				IsAllianceChatExist.Set(true);

				// A user marked as in an alliance but with no alliance id keeps the alliance chat
				// flag set, yet gets no name or emblem.
				if (user.Alliance.UserAllianceId == null)
				{
					return;
				}

				var allianceInfo = AppModel.AllianceNotes[user.Alliance.UserAllianceId.Value];

				if (allianceInfo != null)
				{
					AllianceName.Set(allianceInfo.Name);
					AllianceEmblem.Set(new AllianceEmblemData().Set(allianceInfo.Logo, allianceInfo.Id), allianceInfo.Name);
				}
			}
			else
			{
				IsAllianceChatExist.Set(false);
				AllianceName.Set(string.Empty);
			}
		}

		protected override void RefreshFake()
		{
			IsAllianceChatExist.Set(true);
			// Fifty placeholder messages per tab.
			GlobalChatMessages.Set(50, () => ChatFormItemContext.CreateFake(false));
			AllianceChatMessages.Set(50, () => ChatFormItemContext.CreateFake(true));
		}

		protected override void Refresh(UserReadContext user)
		{
			// A missing room yields a null sequence through the null-conditional operator, and
			// that null is passed on to the collection.
			GlobalChatMessages.Set(
				user,
				AppModel.Chat.RadioRoom
					?.Messages
					.Select(
						message =>
							new ChatFormItemContext.State
							{
								Message = message,
								OnClick = OnChatItemClickEvent
							}));

			AllianceChatMessages.Set(
				user,
				AppModel.Chat.AllianceRoom
					?.Messages
					.Select(
						message =>
							new ChatFormItemContext.State
							{
								IsAllianceMessage = true,
								Message = message,
								OnClick = OnChatItemClickEvent
							}));

			Log.DebugFormat("Update ChatMessages [Global={0}, Alliance={1}]", GlobalChatMessages.ItemsCount, AllianceChatMessages.ItemsCount);
		}

		/// <summary>
		/// Clicking your own message does nothing. For other users, the popup's answer action
		/// appends the sector name and a colon to the current input: "hi" with sector "Alpha"
		/// becomes "hi Alpha: ", and an empty input becomes " Alpha: ".
		/// </summary>
		private void OnChatItemClickEvent(long userId, string sectorName)
		{
			if (userId == AppModel.UserId)
			{
				return;
			}

			AppViewModel.Popups.Open(
				PopupType.ChatUserPopup,
				new ChatUserContext.State
				{
					UserId = userId,
					SectorName = sectorName,
					OnAnswer = () =>
					{
						Message.Set(string.Format("{0} {1}: ", Message.Value, sectorName));
					}
				});
		}

		private void TabIndex_OnChange()
		{
			string message;
			Message.Set(_inputMessages.TryGetValue(TabIndex.Value, out message) ? message : string.Empty);

			AppViewModel.MainScene.CurrentChatTab = (ChatTab)TabIndex.Value;
		}

		private void Message_OnChange()
		{
			_inputMessages[TabIndex.Value] = Message.Value;
		}

		public void SendMessageCallback()
		{
			if (_sending)
			{
				return;
			}

			if (string.IsNullOrEmpty(Message.Value))
			{
				return;
			}

			// Writing the trimmed text back also updates the stored draft through
			// Message_OnChange.
			Message.Set(Message.Value.Trim());

			if (string.IsNullOrEmpty(Message.Value))
			{
				return;
			}

			// Longer text is cut to the command's maximum length and trimmed again; the empty
			// check after it opens a prompt dialog instead of sending.
			if (Message.Value != null && Message.Value.Length > ChatSendMessageCmd.MaxMessageLength)
			{
				Message.Set(Message.Value
					.Substring(0, ChatSendMessageCmd.MaxMessageLength)
					.Trim());
			}

			if (string.IsNullOrEmpty(Message.Value))
			{
				AppViewModel.Dialogs.OpenMessageBox(
						Localizer.Instance.Localize("forms-formMessages_createMessageControl_enter_message"),
						DialogResult.Ok,
						true);
				return;
			}

			if (!AppModel.IsActive)
			{
				// When the app model is inactive, the text is only appended locally: tab 0 goes to
				// the global list and any other tab to the alliance list.
				if (TabIndex.Value == 0)
				{
					GlobalChatMessages.Add(ChatFormItemContext.CreateFake(false, false, Message.Value));
				}
				else
				{
					AllianceChatMessages.Add(ChatFormItemContext.CreateFake(true, false, Message.Value));
				}

				Message.Set(string.Empty);

				return;
			}

			string roomId = null;
			switch ((ChatTab)TabIndex.Value)
			{
				case ChatTab.Alliance:
					roomId = AppModel.Chat.AllianceRoomId;
					break;
				case ChatTab.Global:
					roomId = AppModel.Chat.RadioRoomId;
					break;
			}

			// A tab with no matching room, or a room whose id is empty, throws instead of sending.
			if (string.IsNullOrEmpty(roomId))
			{
				throw new System.InvalidOperationException("Cant define chat room");
			}

			_sending = true;
			// The input is cleared only in the success callback, so the text stays in place when
			// the command does not succeed. The sending flag is released in the finished callback.
			new ChatSendMessageCmd(Message.Value, roomId)
					.IfFinished(cmd => _sending = false)
					.IfOk(cmd => Message.Set(string.Empty))
					.Execute();
		}
	}
}
