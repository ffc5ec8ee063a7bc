/*
 * Drives the popup that picks which alliance member ranks receive a broadcast message. Set builds
 * one checkbox item per rank except Leader and Invited. OnWrite closes the popup and opens the
 * broadcast message form, passing the selected rank ids and the message amount carried in State.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.AllianceBroadcastMessage;
using UnityEngine;

namespace Assets.ViewModel.Popups
{
    public class AllianceMessageRecipientsContext : PopupContext<AllianceMessageRecipientsContext.State>
    {
        public class State
        {
            public int MessagesAmount;
        }

        public readonly Collection<RankCheckerItemContext> Ranks = new Collection<RankCheckerItemContext>();

        protected override void Set()
        {
            var i = 0;
            var list = new List<RankCheckerItemContext>();
            // Enum.GetValues returns the ranks in ascending order of their numeric values. The
            // ToList makes a copy, which the loop then walks.
            foreach (var rank in System.Enum.GetValues(typeof(AllianceMemberRankId)).Cast<AllianceMemberRankId>().Where(r => r != AllianceMemberRankId.Leader && r != AllianceMemberRankId.Invited).ToList())
            {
                // i is the item's position in the shown list, counted after the filter, not the
                // enum value.
                list.Add(new RankCheckerItemContext().Set(rank.ToString(), i, rank));
                i++;
            }
            Ranks.Set(list);
        }

        public void OnWrite()
        {
            OnClose();
            // Only ranks whose item is selected are passed; if none are ticked, the form receives
            // an empty list.
            AppViewModel.Forms.Open(FormType.AllianceBroadcastMessageForm, new AllianceBroadcastMessageContext.State{RankIds = Ranks.Where(r => r.IsSelected).Select(r => r.RankId).ToList(), MessagesAmount = CurrentState.MessagesAmount});
        }

        public void OnClose()
        {
            Close(false);
        }
    }
}
