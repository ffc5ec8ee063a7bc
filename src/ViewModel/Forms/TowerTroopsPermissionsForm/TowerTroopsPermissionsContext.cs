/*
 * Lists the alliance's members, each with a toggle for permission to return tower troops, and
 * saves the chosen set. Refresh builds one item per member through SearchMembers and marks those
 * already in the alliance's permitted list. OnSaveChanges sends the ids of every item whose toggle
 * is on. The alliance id comes from the form state and must be set before a refresh yields any
 * items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Embassy.Members;

namespace Assets.ViewModel.Forms.TowerTroopsPermissionsForm
{
	public class TowerTroopsPermissionsContext : FormContext<TowerTroopsPermissionsContext.State>
	{
		public readonly Collection<MemberPermissionListItemContext> Members = new Collection<MemberPermissionListItemContext>();

		protected override void Initialize(UserReadContext user)
		{
			TitleText.Set(Localizer.Instance.Localize("forms-towerTroopsPermissionsForm-formTitle"));
		}

		protected override void Refresh(UserReadContext user)
		{
			var members = user.Alliance.Membership.Members;
			var userNotes = AppModel.UserNotes;
			var searchedMembers = SearchMembers(user, members, userNotes);

			Members.Set(searchedMembers);
		}

		public IEnumerable<MemberPermissionListItemContext> SearchMembers(UserReadContext user, IEnumerable<AllianceMember> members, UserNoteManager userNotes)
		{
			// Without an alliance id in the state, the method returns null instead of a list.
			if (CurrentState.AllianceId == null)
			{
				return null;
			}

			var searchedMembers = members.Select(member =>
			{
				var memberContext = new MemberPermissionListItemContext().Set(user, member, CurrentState.AllianceId.Value, user.Alliance.Towers.MembersPermittedToReturnTowerTroops.Contains(member.UserId));
				// Each new item's OnChange is registered with the form's Subscriber.
				Subscriber.Enable(memberContext.OnChange);
				return memberContext;
			}).ToList();
			// Items are ordered by rank cast to int, lowest first.
			searchedMembers.Sort((context, itemContext) => ((int) context.Rank).CompareTo((int) itemContext.Rank));

			return searchedMembers;
		}

		public void OnSaveChanges()
		{
			var selectedMembers = Members.Where(m => m.HasPermission).Select(m => m.MemberId).ToList();
			// The form goes back to the previous one only when the command succeeds.
			new SetMembersPermittedToReturnTowerTroopsCmd(selectedMembers).IfOk(cmd => AppViewModel.Forms.OpenPrevious()).Execute();
		}

		public class State
		{
			public long? AllianceId = null;
			public bool IsReturnAttackPermissions;
		}
	}
}
