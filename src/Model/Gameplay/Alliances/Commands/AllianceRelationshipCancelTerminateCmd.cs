/*
 * Cancels a pending termination of a relationship with another alliance. On success the entry's
 * terminating state is only flagged as cancelling, not cleared. Nothing changes when the alliance
 * is unknown or has no terminating state.
 */
using Assets.Model.Network.GameServer;


namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AllianceRelationshipCancelTerminateCmd : AllianceCmd<long>
    {
        private readonly long _allianceId;

        public AllianceRelationshipCancelTerminateCmd(long allianceId)
        {
            _allianceId = allianceId;

            Init("Alliance.CancelTerminateRelationship", allianceId);
        }


        protected override void OnOkPartial()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                Data.KnownAlliance knownAlliance = user.Alliance.KnownAlliances[_allianceId];
                if (knownAlliance != null && knownAlliance.TerminatingState != null)
                {
                    knownAlliance.TerminatingState.Cancelling = true;
                }
                    
            }
        }
    }
}
