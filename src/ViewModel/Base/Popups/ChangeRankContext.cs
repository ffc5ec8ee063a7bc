/*
 * Drives the popup that picks a new alliance rank for the member in State.UserId. Set builds one
 * list item per rank value except Invited, and hides Deputy and Leader when the viewer is a
 * Deputy. It then checks the item matching State.Rank. Apply asks for confirmation only when
 * Leader is selected, then sends ChangeRankCmd and closes once it finishes. Closing also runs
 * State.OnClose.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Localization;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Base.Popups
{
    public class ChangeRankContext : PopupContext<ChangeRankContext.State>
    {
        public readonly Collection<RankListItemContext> Ranks = new Collection<RankListItemContext>();
        public ChangeRankContext() { }

        public class State
        {
            public AllianceMemberRankId Rank;
            public long UserId;
            public Action OnClose;
        }

        protected override void Set()
        {
            // A viewer without an alliance or rank id falls back to Invited, which the Deputy
            // filter below does not restrict.
            var userRank = AllianceMemberRankId.Invited;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (user.Alliance.HasAlliance && user.Alliance.UserRankId != null)
                    userRank = user.Alliance.UserRankId.Value;
            }
            var rankItems = new List<RankListItemContext>();

            foreach (var en in Enum.GetValues(typeof (AllianceMemberRankId)))
            {
                var rank = (AllianceMemberRankId) en;
                if (rank == AllianceMemberRankId.Invited)
                    continue;

                // A Deputy viewer gets no Deputy or Leader items; any other viewer sees every rank
                // except Invited.
                if (userRank == AllianceMemberRankId.Deputy &&
                    (rank == AllianceMemberRankId.Deputy || rank == AllianceMemberRankId.Leader))
                    continue;

                rankItems.Add(new RankListItemContext().Set(rank, CurrentState.Rank == rank, SelectRank));
            }
            Ranks.Set(rankItems);
            // Re-selecting keeps the check marks tied to CurrentState.Rank; if that rank was
            // filtered out, no item ends up checked.
            SelectRank(CurrentState.Rank);
        }

        public override void ClosePopup()
        {
            base.ClosePopup();
            // The base close runs first, then the caller's OnClose, which may be null.
            if (CurrentState.OnClose != null)
                CurrentState.OnClose();
        }

        public void Apply()
        {
            if (CurrentState.Rank == AllianceMemberRankId.Leader)
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-changeRank-changeLeaderConfirmation"), DialogResult.Yes | DialogResult.No, true,
                    result =>
                    {
                        if (result == DialogResult.Yes)
                            ReleaseApply();
                    }, null, null, false, ButtonColor.Red);
            else ReleaseApply();
        }

        private void ReleaseApply()
        {
            var cmd = new ChangeRankCmd(CurrentState.UserId, CurrentState.Rank);
            cmd.IfFinished(cm =>
            {
                ClosePopup();
            }).Execute();
        }

        /// <summary>
        /// Stores the rank and checks only the items with an equal Rank, unchecking the rest; each
        /// item also receives this method as its click callback.
        /// </summary>
        public void SelectRank(AllianceMemberRankId rank)
        {
            CurrentState.Rank = rank;
            foreach (var rankContext in Ranks)
            {
                if (rankContext.Rank == CurrentState.Rank)
                    rankContext.Check();
                else rankContext.Uncheck();
            }
        }
    }
}
