/*
 * Cancels an outgoing relationship proposal to another alliance. On success the matching request
 * entry is removed and, if the known alliance has an initiating state, that state is only flagged
 * as cancelling, so the entry itself stays in the list.
 */
using Assets.Model.Network.GameServer;


namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AllianceRelationshipCancelCmd : AllianceCmd<long>
    {
        private readonly long _allianceId;

        public AllianceRelationshipCancelCmd(long allianceId)
        {
            _allianceId = allianceId;

            Init("Alliance.CancelRelationship", allianceId);
        }


        protected override void OnOkPartial()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Alliance.KnownAlliances.RemoveKnownAllianceRequest(_allianceId);
                Data.KnownAlliance knownAlliance = user.Alliance.KnownAlliances[_allianceId];
                if (knownAlliance != null && knownAlliance.InitiatingState != null)
                {
                    knownAlliance.InitiatingState.Cancelling = true;
                }
            }
        }
    }
}
