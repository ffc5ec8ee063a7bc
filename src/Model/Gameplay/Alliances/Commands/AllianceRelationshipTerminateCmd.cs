/*
 * Ends a relationship with another alliance and applies the server's answer to the local entry,
 * choosing one of three outcomes.
 */
using System;
using Assets.Model.Network.GameServer;


namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AllianceRelationshipTerminateCmd : AllianceCmd<long, DateTime?>
    {
        private readonly long _allianceId;

        public AllianceRelationshipTerminateCmd(long allianceId)
        {
            _allianceId = allianceId;

            Init("Alliance.TerminateRelationship", allianceId);
        }


        protected override void OnOkPartial(DateTime? output)
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                Data.KnownAlliance knownAlliance = user.Alliance.KnownAlliances[_allianceId];

                // A returned date means termination is scheduled: the entry gets a terminating
                // state with that date and this alliance as terminator. With no date, if the other
                // side had already started a termination, it is marked confirmed; otherwise the
                // entry is removed at once.
                if (output != null)
                    knownAlliance.TerminatingState = new Data.KnownAllianceStateTerminating {TerminationDate = output.Value, TerminatorAllianceId = user.Alliance.Id};
                else if (knownAlliance.TerminatingState != null && knownAlliance.TerminatingState.TerminatorAllianceId != user.Alliance.Id)
                    knownAlliance.TerminatingState.Confirmed = true;
                else 
                    user.Alliance.KnownAlliances.RemoveKnownAlliance(_allianceId);
            }
        }
    }
}
