/*
 * Builds the invited friends tab on each refresh. Accepted invitations and reached-level
 * invitations are each copied and sorted newest first, then turned into item contexts. Accepted
 * ones come first, and each group's first shown item carries that group's header. The tab also
 * sets an empty-list flag and whether the default actions show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.Virality
{
	public class InvitedFriendsTabContext : ViralityTabsBaseContext
	{
		public readonly BoolProperty FriendsListEmpty = new BoolProperty();
		public readonly BoolProperty ShowDefaultActions = new BoolProperty();
		
		public readonly Collection<InvitedFriendItemContext> InvitedFriends = new Collection<InvitedFriendItemContext>();
		
		protected override void OnRefresh(UserReadContext user)
		{
			var InvitedFriendsTemp = new List<InvitedFriendItemContext>();
			
			var isFirst = true;
			var acceptedInvitations = user.Invitation.AcceptedInvitations.ToList();
			var reachedLevelInvations = user.Invitation.ReachedLevelInvitations.ToList();
			
			// Newer dates sort first. When either date is missing, the pair compares equal, and
			// since List.Sort is unstable, such entries have no guaranteed order.
			acceptedInvitations.Sort((a , b) =>
			                         {
			                         	if (a.Date.HasValue && b.Date.HasValue)
			                         	{
			                         		if (a.Date.Value > b.Date.Value)
			                         			return -1;
			                         		
			                         		if (a.Date.Value < b.Date.Value)
			                         			return 1;
			                         	}
			                         	
			                         	return 0;
			                         });
			// Same newest-first comparison as for accepted invitations.
			reachedLevelInvations.Sort((a , b) =>
			                           {
			                           	if (a.Date.HasValue && b.Date.HasValue)
			                           	{
			                           		if (a.Date.Value > b.Date.Value)
			                           			return -1;
			                           		
			                           		if (a.Date.Value < b.Date.Value)
			                           			return 1;
			                           	}
			                           	
			                           	return 0;
			                           });
			
			foreach (var inv in acceptedInvitations)
			{
				// Set can return null for a missing UserId; such entries are skipped.
				var item = new InvitedFriendItemContext().Set(user, inv.UserId, inv.Date, isFirst, true);
				if (item == null)
					continue;
				InvitedFriendsTemp.Add(item);
				isFirst = false;
			}
			
			// Reset so the reached-level group gets its own header. Because the flag clears only
			// after an item is added, the header lands on the first entry that wasn't skipped.
			isFirst = true;
			foreach (var inv in reachedLevelInvations)
			{
				var item = new InvitedFriendItemContext().Set(user, inv.UserId, inv.Date, isFirst, false);
				if (item == null)
					continue;
				InvitedFriendsTemp.Add(item);
				isFirst = false;
			}
			
			InvitedFriends.Set(InvitedFriendsTemp);

			// Only entries that were added count here.
			FriendsListEmpty.Set(InvitedFriendsTemp.Count == 0);
			// Default actions show when Facebook isn't authenticated or no items were added.
			ShowDefaultActions.Set(!FacebookIsAuthenticated || FriendsListEmpty);
		}
	}
}
