/*
 * Represents one alliance rank in a ranks-and-permissions list, with its icon, its localized rank
 * name and a collapsible list of PermissionContext rows for a fixed set of permission types. Set
 * builds the rows from Params. The expand toggle reports the rank's index to a callback the caller
 * supplies, and GetPermission reads one row's current flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.AllianceStatistics;

namespace Assets.ViewModel.Base.Forms.RanksPermissions
{
    public class RankPermissionsItemContext : SimpleContext, ISettableContext2<RankPermissionsItemContext.Params>
    {
        public readonly StringProperty SpriteName = new StringProperty();
        public readonly StringProperty Rank = new StringProperty();

        public ContextList<PermissionContext> Permissions = new ContextList<PermissionContext>();
        public readonly BoolProperty ShowPermissions = new BoolProperty();
        public readonly BoolProperty HasPermission = new BoolProperty();
        public readonly IntProperty RankId = new IntProperty();

        public void Set(UserReadContext user, Params data)
        {
            RankId.Set((int)data.RankId);
            RankIndex = data.Index;
            SpriteName.Set(AllianceRankIconHelper.RankSprites[(AllianceMemberRankId)RankId.Value]);
            // The localization key is built from the sprite name; for example, a sprite name ABC
            // gives the key ranks-abc.
            Rank.SetLocalizedValue(string.Format("ranks-{0}", AllianceRankIconHelper.RankSprites[(AllianceMemberRankId)RankId.Value].ToLower()));

            ShowPermissions.Set(data.ShowPermissions);

            CallbackHandler = data.CallbackHandler;

            // Only an alliance leader may edit, and never the Leader rank's own row.
            var isModifier = user.Alliance.HasAlliance && user.Alliance.UserRankId == AllianceMemberRankId.Leader;

            Permissions.Set(user, GetUsedPermissions().Select(type => new PermissionContext.State
            {
                IsModifier = isModifier && RankId != (int)AllianceMemberRankId.Leader,
                Rank = (AllianceMemberRankId)RankId.Value,
                PermissionType = type,
                Name = GetPermissionName((int)type, data.RankNames)
            }));

            // Flags the final row as last; the rows come from GetUsedPermissions, which yields
            // four types.
            Permissions.List[Permissions.Count - 1].IsLast.Set(true);
        }

        /// <summary>
        /// Names are looked up by the permission type's int value, and a missing entry gives an
        /// empty name.
        /// </summary>
        private string GetPermissionName(int type, IDictionary<int, string> rankNames)
        {
            string name;
            return rankNames.TryGetValue(type, out name) ? name : string.Empty;
        }

        /// <summary>
        /// False when no row has the type; otherwise the row's displayed flag, including any
        /// OnClick toggles.
        /// </summary>
        public bool GetPermission(AlliancePermissionType type)
        {
            var permission = Permissions.List.FirstOrDefault(p => p.Type == type);
            return permission != null && permission.HasPermission;
        }

        private static IEnumerable<AlliancePermissionType> GetUsedPermissions()
        {
            return new[]
            {
                AlliancePermissionType.Statistics,
                AlliancePermissionType.Antigen,
                AlliancePermissionType.ChatModerator,
                AlliancePermissionType.AllianceCity
            };
        }

        /// <summary>
        /// Collapses the permission list whenever the context is disabled.
        /// </summary>
        protected override void OnDisabled()
        {
            ShowPermissions.Set(false);
        }

        public void OnItemClickHandler()
        {
            // Toggles this rank's expansion, then passes RankIndex (the Index from Params) to the
            // callback if one was given.
            ShowPermissions.Set(!ShowPermissions);

            if (CallbackHandler != null)
            {
                CallbackHandler(RankIndex);
            }
        }

        public void OnClick()
        {
            // Flips this item's own HasPermission, which is separate from the flags of the rows in
            // Permissions.
            HasPermission.Set(!HasPermission.Value);
        }

        public class Params
        {
            public Dictionary<int, string> RankNames;
            public AllianceMemberRankId RankId;
            public int Index;
            public bool ShowPermissions;
            public Action<int> CallbackHandler;
        }

        public int RankIndex { get; private set; }
        public Action<int> CallbackHandler;
    }
}
