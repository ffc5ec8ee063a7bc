/*
 * Lets the user pick which alliance ranks receive a broadcast message. Set builds one checkbox
 * item per rank except Leader and Invited, numbered in enum order. OnWrite closes the popup and
 * opens the broadcast form with the chosen rank ids and the message amount carried over from
 * State.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Base.Forms.AllianceBroadcastMessage;

namespace Assets.ViewModel.Base.Popups
{
    public class AllianceMessageRecipientsContext : PopupContext<AllianceMessageRecipientsContext.State>
    {
        public readonly Collection<RankCheckerItemContext> Ranks = new Collection<RankCheckerItemContext>();

        public AllianceMessageRecipientsContext()
        {
        }

        protected override void Set()
        {
            var index = 0;
            var list = new List<RankCheckerItemContext>();
            foreach (var rankId in System.Enum.GetValues(typeof(AllianceMemberRankId)).Cast<AllianceMemberRankId>().Where(r => r != AllianceMemberRankId.Leader && r != AllianceMemberRankId.Invited))
            {
                // The label is the raw enum name, and the index is the rank's position among the
                // shown ranks, so the first listed rank gets 0.
                list.Add(new RankCheckerItemContext().Set(rankId.ToString(), index, rankId));
                index++;
            }
            Ranks.Set(list);
        }

        public void OnWrite()
        {
            OnClose();
            // Ranks go to the form as int ids; with nothing checked the list is empty and the form
            // still opens.
            var ids = Ranks.Where(r => r.IsSelected).Select(r => (int)r.RankId).ToList();
            AppViewModel.Forms.Open(FormType.AllianceBroadcastMessage,
                                    new AllianceBroadcastMessageContext.State
                                    {
                                        RankIds = ids,
                                        MessagesAmount = CurrentState.MessagesAmount
                                    });
        }

        public void OnClose()
        {
            Close(false);
        }

        public class State
        {
            /// <summary>
            /// Passed to the broadcast form unchanged.
            /// </summary>
            public int MessagesAmount;

            public State(int amount)
            {
                MessagesAmount = amount;
            }
        }
    }
}
