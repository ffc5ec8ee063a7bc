/*
 * One row in the invited friends list. Set fills it from an invitation entry, gives the first row
 * of each group a header title, and decides whether the alliance invite button appears. The
 * handlers open mail to the friend, open troop sending as a reinforcement, toggle the row menu, or
 * send an alliance invite command.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.MailDialog;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TroopsSending;

namespace Assets.ViewModel.Forms.Virality
{
	public class InvitedFriendItemContext : SimpleContext
	{
		public readonly UserNoteContext UserNote = new UserNoteContext();
		
		public readonly BoolProperty IsFirstelementInScope = new BoolProperty();
		public readonly BoolProperty IsMenuOpened = new BoolProperty();
		public readonly BoolProperty IsShowMenu = new BoolProperty();
		public readonly BoolProperty ShowInvitationButton = new BoolProperty();
		
		public readonly StringProperty GroupItemTitle = new StringProperty();
		public readonly StringProperty WhenInvited = new StringProperty();
		
		/// <summary>
		/// Returns null when userId is missing; the caller skips such entries.
		/// </summary>
		public InvitedFriendItemContext Set(UserReadContext user, long? userId, DateTime? invitedDate, bool first, bool acceptedInvite)
		{
			if(!userId.HasValue)
				return null;
			
			IsFirstelementInScope.Set(first);
			
			// Only the first row of a group gets a title. The non-accepted group's title is a
			// localized format filled with 15.
			if(first)
				GroupItemTitle.Set(acceptedInvite ? 
				                   Localizer.Instance.Localize("forms-viralityForm-invitedFriends") : 
				                   string.Format(Localizer.Instance.Localize("forms-viralityForm-friendsReachedTargetLevelTitle"), 15));
			
			UserNote.Set(userId.Value);
			
			if(user.Alliance.UserInAlliance)
			{
				// The alliance's own RequiredMemberLevel wins when set; otherwise the static
				// minimum member level applies.
				var minLevel = user.Alliance.Membership.RequiredMemberLevel.HasValue ? 
					user.Alliance.Membership.RequiredMemberLevel.Value : 
					StaticData.Current.AllianceData.MinimumMemberLevel;
				
				// The button needs a leader or deputy rank, a friend at or above minLevel, and no
				// pending alliance invitation for this user id.
				ShowInvitationButton.Set(user.Alliance.UserInAlliance && user.Alliance.UserRankId.HasValue && 
					                     (user.Alliance.UserRankId.Value == AllianceMemberRankId.Leader || user.Alliance.UserRankId.Value == AllianceMemberRankId.Deputy) &&
					                     UserNote.Level >= minLevel &&
					                     user.Alliance.Membership.Invitations.All(i => i.UserId != UserNote.UserId));
			}
			
			if (invitedDate.HasValue)
				WhenInvited.Set(invitedDate.Value.ToShortDateString());
			
			return this;
		}
		
		public void OnSendMessage()
		{
			AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State
			{
				UserId = UserNote.UserId,
			});
		}

		public void OnToggleMenu()
		{
			IsMenuOpened.Set(!IsMenuOpened);
		}
		
		public void OnInviteToAlliance()
		{
			// The button is hidden only after the invite command finishes.
			new AllianceInviteUserCmd(UserNote.UserId).IfFinished(cmd =>
			                                 {
			                                 	ShowInvitationButton.Set(false);
			                                 }).Execute();
		}
		
		public void OnSendUnits()
		{
			// Filters to the current user's own troops, with the friend as target, and presets a
			// reinforcement order.
			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			                        {
			                        	FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = AppModel.UserId, TargetId = UserNote.UserId },
			                        	Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserAll },
			                        	OrderId = TroopsOrderId.Reinforcement
			                        });
		}
	}
}
