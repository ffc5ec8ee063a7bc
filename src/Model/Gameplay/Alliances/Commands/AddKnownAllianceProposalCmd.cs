/*
 * Requests a known-alliance proposal of the given type and stores the returned proposal on the
 * known-alliances wrapper, replacing any earlier one.
 */
using Assets.Model.Common.Analytics;
using Assets.Model.Network.GameServer;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Users;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AddKnownAllianceProposalCmd : AllianceCmd<AddKnownAllianceProposalCmd.Input, KnownAllianceProposal>
    {
        public AddKnownAllianceProposalCmd(KnownAllianceType type)
        {
            // Logged under no analytics event category.
            EventCategory = EventCategory.None;
            Init("Alliance.AddKnownAllianceProposal", new Input {Type = type});
        }

        protected override void OnOkPartial(KnownAllianceProposal output)
        {
            // The reply is stored without a check, so a null proposal is stored as well.
            using (UserEditContext user = AppModel.EditUser())
                user.Alliance.KnownAlliances.Proposal = output;
        }

        public class Input
        {
            [Json("t")]
            public KnownAllianceType Type;
        }
    }
}
