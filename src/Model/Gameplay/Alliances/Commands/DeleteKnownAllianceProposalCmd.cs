/*
 * Deletes the current known-alliance proposal on the server and, on success, sets the local
 * Proposal to null. It takes no input and has no analytics category.
 */
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class DeleteKnownAllianceProposalCmd : AllianceCmd
    {
        public DeleteKnownAllianceProposalCmd()
        {
            EventCategory = Assets.Model.Common.Analytics.EventCategory.None;

            Init("Alliance.DeleteKnownAllianceProposal");
        }

        protected override void OnOkPartial()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Alliance.KnownAlliances.Proposal = null;
            }
        }
    }
}
