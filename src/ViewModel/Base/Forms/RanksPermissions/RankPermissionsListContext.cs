/*
 * Drives a form listing every alliance member rank except Invited, lets only the leader apply
 * edits, and saves the chosen permissions. Refresh rebuilds the items from GetItems, giving each
 * item RefreshPermissionsList as its callback, so expanding one rank collapses any other open rank
 * and requests a scroll to it. SaveChanges folds each item's permission checks into one flag set
 * per rank, runs a save command, and on success returns to the previous form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;


namespace Assets.ViewModel.Base.Forms.RanksPermissions
{
    public class RankPermissionsListContext : FormContext
    {
        public readonly ContextList<RankPermissionsItemContext> PermissionsItems = new ContextList<RankPermissionsItemContext>();
        public readonly BoolProperty ShowApplyButton = new BoolProperty();
        public readonly IntProperty ScrollToIndex = new IntProperty();
        /// <summary>
        /// Keyed by int values and passed unchanged to every item as RankNames.
        /// </summary>
        public readonly Dictionary<int, string> DictionaryPermissionTypes = new Dictionary<int, string>()
        {
            { 0x20, "forms-rankPermissionsListForm-permmissionTypeItem-ImprovementClanCity" },
            { 0x04, "forms-rankPermissionsListForm-permmissionTypeItem-CanUseAntigen" },
            { 0x10, "forms-rankPermissionsListForm-permmissionTypeItem-CanModerateChat" },
            { 0x02, "forms-rankPermissionsListForm-permmissionTypeItem-CanSeeStatisctics" }
        };

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-ranksPermissions-formTtile");
        }

        protected override void Refresh(UserReadContext user)
        {
            // The apply button appears only for the leader; when UserRankId has no value, both
            // checks are false.
            ShowApplyButton.Set(user.Alliance.UserRankId == AllianceMemberRankId.Leader && user.Alliance.UserRankId.HasValue);
            PermissionsItems.Set(user, GetItems());
        }

        protected override void OnDisabled()
        {
            // Resets the requested scroll position while the form is disabled.
            ScrollToIndex.Set(-1);
        }


        /// <summary>
        /// Ranks come in the order Enum.GetValues returns them, which is sorted by underlying
        /// value. Index starts at 1 and increases only for ranks that are yielded, so skipping
        /// Invited leaves no gap: if Invited is the second value, the third value gets Index 2.
        /// Every item starts collapsed.
        /// </summary>
        private IEnumerable<RankPermissionsItemContext.Params> GetItems()
        {
            var index = 1;

            foreach (AllianceMemberRankId rank in Enum.GetValues(typeof(AllianceMemberRankId)))
            {
                if (rank == AllianceMemberRankId.Invited)
                {
                    continue;
                }

                yield return new RankPermissionsItemContext.Params
                {
                    RankId = rank,
                    Index = index++,
                    RankNames = DictionaryPermissionTypes,
                    ShowPermissions = false,
                    CallbackHandler = RefreshPermissionsList
                };
            }
        }

        private void RefreshPermissionsList(int id)
        {
            // The item whose RankIndex equals id is left alone; only the other expanded items
            // collapse.
            foreach (var item in PermissionsItems.List.Where(item => item.RankIndex != id && item.ShowPermissions.Value))
            {
                item.ShowPermissions.Set(false);
            }

            ScrollToIndex.Set(id);
        }

        public void SaveChanges()
        {
            // Add throws on a duplicate rank. GetItems yields each rank once, so this holds as
            // long as the list comes from GetItems.
            var ranks = new Dictionary<AllianceMemberRankId, AlliancePermissionType>();
            
            foreach (var item in PermissionsItems)
            {
                var perms = AlliancePermissionType.None;

                if (item.GetPermission(AlliancePermissionType.Diplomatic))
                {
                    perms |= AlliancePermissionType.Diplomatic;
                }
                if (item.GetPermission(AlliancePermissionType.Statistics))
                {
                    perms |= AlliancePermissionType.Statistics;
                }
                if (item.GetPermission(AlliancePermissionType.Antigen))
                {
                    perms |= AlliancePermissionType.Antigen;
                }
                if (item.GetPermission(AlliancePermissionType.AllianceBoard))
                {
                    perms |= AlliancePermissionType.AllianceBoard;
                }
                if (item.GetPermission(AlliancePermissionType.ChatModerator))
                {
                    perms |= AlliancePermissionType.ChatModerator;
                }
                if (item.GetPermission(AlliancePermissionType.AllianceCity))
                {
                    perms |= AlliancePermissionType.AllianceCity;
                }
                // RankId.Value throws if an item has no rank.
                ranks.Add((AllianceMemberRankId)item.RankId.Value, perms);
            }

            var saveCmd = new SaveAlliancePermissionsCmd(ranks);

            // OpenPrevious runs only when the command succeeds; with no failure handler, the form
            // stays open otherwise.
            saveCmd
                .IfOk(cmd => AppViewModel.Forms.OpenPrevious())
                .Execute();
        }
    }
}
