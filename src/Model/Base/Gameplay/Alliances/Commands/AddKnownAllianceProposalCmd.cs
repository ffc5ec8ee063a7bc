/*
 * Sends Alliance.AddKnownAllianceProposal with the chosen known-alliance type and analytics
 * category None, then stores the returned proposal on the user's alliance data.
 */
using Assets.Serialization;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class AddKnownAllianceProposalCmd : AllianceCmd<AddKnownAllianceProposalCmd.Input, KnownAllianceProposal>
    {
        public AddKnownAllianceProposalCmd(KnownAllianceType type)
        {
            EventCategory = EventCategory.None;
            Init("Alliance.AddKnownAllianceProposal", new Input { Type = type });
        }

        /// <summary>
        /// The proposal is assigned inside an EditUser context, and the context is disposed as soon
        /// as the assignment is done.
        /// </summary>
        protected override void OnOkPartial(KnownAllianceProposal output)
        {
            using (var context = AppModel.EditUser())
            {
                context.Alliance.KnownAlliances.Proposal = output;
            }
        }

        public class Input
        {
            [Json("t")]
            public KnownAllianceType Type;
        }
    }
}
