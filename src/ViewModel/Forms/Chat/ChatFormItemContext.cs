/*
 * Turns one chat message into bindable properties for a chat list row. Set first picks a colour,
 * then fills either the user fields or the administrative fields, and finally sets the VIP flag
 * from the author's user note. OnClick passes the author's id and name to the callback given in
 * State. CopyToClipboard writes a one-line copy of the row. Both of them hide the copy indicator.
 * CreateFake and RandMessage build rows with made-up text, so the row can be shown without live
 * data.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Assets.Dependencies;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Chat.Data;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.ViewModel.Forms.Chat
{
	public class ChatFormItemContext : SimpleContext, ISettableContext2<ChatFormItemContext.State>
	{
		public enum MessageColor
		{
			CurrentUser,
			AllianceMember,
			Standard
		}

		public enum MessageType
		{
			Global,
			Alliance,
			Administrative,
		}

		/// <summary>
		/// Input for Set. If Message is null, Set leaves the row untouched.
		/// </summary>
		public struct State 
		{
			public bool IsAllianceMessage;
			public ChatMessage Message;
			public Action<long, String> OnClick;
			public string RoomId;
		}

		/// <summary>
		/// Receives the author id and name when a user clicks a non-administrative row written by
		/// someone else. It is replaced on each Set that has a message.
		/// </summary>
		public Action<long, string> OnClickEvent;

		public readonly LongProperty AuthorId = new LongProperty(-1);
		public readonly LongProperty AuthorSegmentId = new LongProperty(-1);
		public readonly StringProperty Time = new StringProperty();
		public readonly StringProperty AuthorName = new StringProperty();
		public readonly StringProperty Message = new StringProperty();
		public readonly Property<MessageType> ChatMessageType = new Property<MessageType>();
		public readonly IntProperty Color = new IntProperty();
		public readonly StringProperty HexColors = new StringProperty();
		public readonly BoolProperty IsShowCopyIndicator = new BoolProperty();
		public readonly BoolProperty IsVip = new BoolProperty();

		public bool IsAllianceMessage { get; private set; }

		public void Set(UserReadContext user, State state )
		{
			// A row without a message keeps everything it had, including the previous click
			// callback.
			if ( state.Message == null )
				return;

			// This must be stored before the colour is chosen, because GetMessageColor reads
			// IsAllianceMessage.
			IsAllianceMessage = state.IsAllianceMessage;

			OnClickEvent = state.OnClick;

			bool isAdminMessage = state.Message.AdministrativeMessage != null;
			// Administrative rows store (int)MessageType.Administrative, which is 2, the same
			// number as MessageColor.Standard. Other rows store their MessageColor value, for
			// example 0 for the current user's own message.
			Color.Set(isAdminMessage ? (int)MessageType.Administrative : (int)GetMessageColor(state.Message.UserId, user));

			if ( !isAdminMessage )
				FillUserMessage(state.Message);
			else
				FillAdministrativeMessage(state.Message);

			// When the author has no note, IsVip keeps its earlier value. Otherwise it is true
			// only for an active VIP level above zero.
			var userNote = AppModel.UserNotes[state.Message.UserId];
			if ( userNote != null )
				IsVip.Set(userNote.ActiveVipLevel != null && userNote.ActiveVipLevel.Value > 0);
		}

		private MessageColor GetMessageColor( long userId, UserReadContext user )
		{
			if ( user.Id == userId ) return MessageColor.CurrentUser;

			// Alliance highlighting is checked only for rows outside the alliance chat, for a user
			// who is in an alliance whose data has finished loading.
			if ( user.Alliance.UserInAlliance && !IsAllianceMessage && !user.Alliance.IsLoading )
			{
				ReadOnlyCollection<AllianceMember> isAllianceMember = user.Alliance.Membership.Members;
				if ( isAllianceMember.Any( allianceMember => allianceMember.UserId == userId ) )
					return MessageColor.AllianceMember;
			}

			return MessageColor.Standard;
		}

		private void FillUserMessage( ChatMessage message )
		{
			ChatMessageType.Set(IsAllianceMessage ? MessageType.Alliance : MessageType.Global);
			AuthorId.Set(message.UserId);
			AuthorSegmentId.Set(message.UserSegmentId);
			AuthorName.Set(message.UserName);
			// Shifts the stored time by the local UTC offset at that moment, then formats it with
			// the current culture's short time pattern. Administrative rows format their time
			// without this shift.
			TimeSpan toUct = TimeZone.CurrentTimeZone.GetUtcOffset(message.Time);
			var time = (message.Time + toUct);
			Time.Set(time.ToString(Localizer.Instance.CurrentCulture.DateTimeFormat.ShortTimePattern));
			Message.Set(message.Text);
		}

		private void FillAdministrativeMessage( ChatMessage message )
		{
			ChatMessageType.Set(MessageType.Administrative);
			// -1 marks the row as having no author.
			AuthorId.Set(-1);
			AuthorSegmentId.Set(-1);
			AuthorName.SetLocalizedValue("itemRenderer-chatFormItem-administrator");
			Time.Set(message.Time.ToString(Localizer.Instance.CurrentCulture.DateTimeFormat.ShortTimePattern));
			// Falls back to the raw text when the chat model returns no administrative text, and
			// to an empty string when both are null.
			string textMessage = AppModel.Chat.GetAdministrativeMessage(message.AdministrativeMessage) ?? message.Text;
			Message.Set(textMessage ?? string.Empty);
		}

		public void OnClick()
		{
			// The indicator is hidden on every click, even when the click goes no further.
			this.HideCopyIndicator();
			if ( this.ChatMessageType.Value == MessageType.Administrative )
				return;

			// Clicking one's own message never reaches the callback.
			if ( this.AuthorId == AppModel.UserId )
				return;

			if ( this.OnClickEvent != null )
				this.OnClickEvent( this.AuthorId, this.AuthorName );
		}

		/// <summary>
		/// Builds a preview row with author id 0 and the Alliance or Global message type. It uses
		/// the given text, or random text when none is given.
		/// </summary>
		public static ChatFormItemContext CreateFake(bool isAlliance = false, bool isAdmin = false, string message=null)
		{
			var result = new ChatFormItemContext();
			result.ChatMessageType.Set(isAlliance ? MessageType.Alliance : MessageType.Global);
			result.AuthorId.Set(0);
			result.AuthorSegmentId.Set(0);
			result.Time.Set(DateTime.Now.ToString(Localizer.Instance.CurrentCulture.DateTimeFormat.ShortTimePattern));
			result.AuthorName.Set("Полковник Мяу");
			result.Message.Set( string.IsNullOrEmpty(message) ? RandMessage() : message );

			return result;
		}

		static int _messageCounter = 0;
		private static string RandMessage()
		{
			var builder = new StringBuilder();
			builder.Append(_messageCounter);
			builder.Append(' ');
			_messageCounter++;

			// Range with int arguments excludes its upper bound, so a message has 1 to 14 words,
			// each made of 1 to 24 "La" pairs. For example, with counter 3 and two words of
			// lengths 1 and 2, the result is "3 La LaLa ".
			int wordCount = UnityEngine.Random.Range(1, 15);
			for (int i = 0; i < wordCount; i++)
			{
				int letters = UnityEngine.Random.Range(1, 25);
				for(int j=0; j<letters; j++)
					builder.Append( "La" );

				builder.Append( " " );
			}

			return builder.ToString();
		}

		public void CopyToClipboard()
		{
			this.HideCopyIndicator();
			ILocalizator loc = Localizer.Instance;
			// The copy reads "time [author]: text", for example "10:05 [Name]: hello". The
			// localized notice is passed along with it.
			ClipboardManager.CopyToClipboard( String.Format("{0} [{1}]: {2}", this.Time.Value, this.AuthorName.Value, this.Message.Value),
			                                 loc.Localize("common-copiedToClipboard"));
		}

		public void ShowCopyIndicator()
		{
			IsShowCopyIndicator.Set( true );
		}

		public void HideCopyIndicator()
		{
			IsShowCopyIndicator.Set( false );
		}
	}
}
