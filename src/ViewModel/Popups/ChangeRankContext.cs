/*
 * Lets the user pick a new alliance rank for another member and then sends a ChangeRankCmd. Set
 * builds one list item per rank the viewer may assign, wires each item back to SelectRank, and
 * checks the rank passed in State. SelectRank writes the choice into CurrentState.Rank, which
 * Apply later reads. Choosing Leader needs a yes/no confirmation before the command runs. The
 * popup closes only after the command finishes, and then OnClose is invoked.
 */
using System;
using System.Collections.Generic;

using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Embassy;

namespace Assets.ViewModel.Popups
{
    public class ChangeRankContext : PopupContext<ChangeRankContext.State>
    {
        public class State
        {
            public AllianceMemberRankId Rank;
            public long UserId;
            public Action OnClose;
        }

        public readonly Collection<RankListItemContext> Ranks = new Collection<RankListItemContext>();

        protected override void Set()
        {
            // The viewer's own rank defaults to Invited when they are outside an alliance or have
            // no rank. The Deputy filter below then does not apply, so every rank except Invited
            // is listed.
            var curRank = AllianceMemberRankId.Invited;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (user.Alliance.UserInAlliance)
                    if (user.Alliance.UserRankId != null) curRank = user.Alliance.UserRankId.Value;
            }

            var RankList = new List<RankListItemContext>();
            foreach (AllianceMemberRankId rankId in Enum.GetValues(typeof (AllianceMemberRankId)))
            {
                if (rankId == AllianceMemberRankId.Invited) continue;
                // A Deputy viewer is not offered Deputy or Leader. If State.Rank is one of these,
                // no item ends up checked after SelectRank.
                if (curRank == AllianceMemberRankId.Deputy && (rankId == AllianceMemberRankId.Deputy ||
                    rankId == AllianceMemberRankId.Leader)) continue;

                RankList.Add(new RankListItemContext().Set(rankId, CurrentState.Rank == rankId, SelectRank));
            }

            Ranks.Set(RankList);

            // This re-applies check marks across the freshly set list so that exactly the items
            // matching State.Rank are checked.
            SelectRank(CurrentState.Rank);
        }

        public void ClosePopup()
        {
            Close();
            // OnClose runs after Close, so the caller sees the popup already closed.
            if (CurrentState.OnClose != null) CurrentState.OnClose();
        }

        public void Apply()
        {
            // Handing over leadership asks for confirmation first. Answering No or dismissing the
            // alert sends nothing and leaves this popup open.
            if (CurrentState.Rank == AllianceMemberRankId.Leader)
            {
                AppViewModel.Popups.Open(PopupType.AlertPopup,
                    new AlertPopupContext.State
                    {
                        Buttons = DialogResult.Yes | DialogResult.No,
                        IsCancellable = true,
                        Message =
                            Localizer.Instance.Localize("popup-changeRank-changeLeaderConfirmation"),
                        OnDialogResult = result =>
                        {
                            if (result == DialogResult.Yes)
                            {
                                ReleaseApply();
                            }
                        }
                    });
            }
            else
            {
                ReleaseApply();
            }
        }

        private void ReleaseApply()
        {
            // The popup closes from the command's finished callback, so it stays open while the
            // request is in flight.
            new ChangeRankCmd(CurrentState.UserId, CurrentState.Rank).IfFinished(cmd =>
            {
                ClosePopup();
            }).Execute();
        }

        public void SelectRank(AllianceMemberRankId rank)
        {
            // Clicking a list item lands here too, because each item was given this method as its
            // callback.
            CurrentState.Rank = rank;

            foreach (var li in Ranks)
            {
                if (li.Rank == CurrentState.Rank)
                {
                    li.Check();
                }
                else
                {
                    li.Uncheck();
                }
            }
        }
    }
}
