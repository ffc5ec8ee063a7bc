/*
 * Proposes a relationship of the given type to another alliance and records the proposal locally
 * once the server accepts it. The id and type are kept in fields because OnOkPartial receives no
 * output and must rebuild the initiating state from them.
 */
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AllianceRelationshipInitiateCmd : AllianceCmd<AllianceRelationshipInitiateCmd.Input>
    {
        private readonly long _allianceId;
        private readonly KnownAllianceType _type;

        public AllianceRelationshipInitiateCmd(long allianceId, KnownAllianceType type)
        {
            _allianceId = allianceId;
            _type = type;

            Init("Alliance.InitiateRelationship", new Input {AllianceId = allianceId, Type = type});
        }


        protected override void OnOkPartial()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                Data.KnownAlliance knownAlliance = user.Alliance.KnownAlliances[_allianceId];
                if (knownAlliance != null)
                {
                    // Replaces any earlier initiating state, so a second proposal to the same
                    // alliance keeps only the latest type. Other states on the entry are left
                    // untouched.
                    knownAlliance.InitiatingState = new KnownAllianceStateInitiating {Type = _type};
                }
                else
                {
                    // An alliance with no entry yet gets a new one that holds only the initiating
                    // state.
                    knownAlliance = new Data.KnownAlliance { AllianceId = _allianceId, InitiatingState = new KnownAllianceStateInitiating { Type = _type } };
                    user.Alliance.KnownAlliances.AddKnownAlliance(knownAlliance);
                }
            }
        }

        public class Input
        {
            [Json("a")]
            public long AllianceId;
            [Json("t")]
            public KnownAllianceType Type;
        }
    }
}
