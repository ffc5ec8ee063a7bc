/*
 * Represents one alliance permission row for a rank, with its localized name and whether that rank
 * holds the permission. Set copies the row's data from a State and reads the current flag from the
 * user's alliance permissions. OnClick toggles the shown flag, but only on rows marked as
 * modifiable.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.RanksPermissions
{
    public class PermissionContext : SimpleContext, ISettableContext2<PermissionContext.State>
    {
        public readonly BoolProperty HasPermission = new BoolProperty();
        public readonly BoolProperty IsLast = new BoolProperty();
        public readonly StringProperty PermissionName = new StringProperty();
        private bool _isModifier;
        public AlliancePermissionType Type { get; private set; }

        public void Set(UserReadContext user, State state)
        {
            // A null state leaves every property and the stored type as they were.
            if (state == null)
            {
                return;
            }

            _isModifier = state.IsModifier;
            Type = state.PermissionType;
            HasPermission.Set(user.Alliance.Permissions.HasPermission(state.Rank, state.PermissionType));
            PermissionName.SetLocalizedValue(state.Name);
        }

        public void OnClick()
        {
            if (_isModifier)
            {
                // Only the displayed flag changes here; RankPermissionsItemContext.GetPermission
                // reads it back from this property.
                HasPermission.Set(!HasPermission.Value);
            }
        }

        public class State
        {
            public AlliancePermissionType PermissionType;
            public AllianceMemberRankId Rank;
            public bool IsModifier;
            public string Name;
        }
    }
}
