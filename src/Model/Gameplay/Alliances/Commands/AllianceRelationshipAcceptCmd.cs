/*
 * Accepts a relationship request from another alliance and mirrors the result in the local
 * known-alliances list. When a request for that alliance is known, its type becomes the active
 * relationship type, stamped with the current server time, on the existing entry or on a newly
 * added one. The pending request is then removed.
 */
using Assets.Model.Network.GameServer;


namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class AllianceRelationshipAcceptCmd : AllianceCmd<long>
    {
        private readonly long _allianceId;

        public AllianceRelationshipAcceptCmd(long allianceId)
        {
            _allianceId = allianceId;

            Init("Alliance.AcceptRelationship", allianceId);
        }


        protected override void OnOkPartial()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                Data.KnownAllianceRequest request = user.Alliance.KnownAlliances.GetRequest(_allianceId);
                if (request != null)
                {
                    Data.KnownAlliance knownAlliance = user.Alliance.KnownAlliances[_allianceId];
                    if (knownAlliance != null)
                    {
                        // An existing entry may have no active state yet, so one is created before
                        // the type and date are set.
                        if (knownAlliance.ActiveState == null)
                        {
                            knownAlliance.ActiveState = new Data.KnownAllianceStateActive();
                        }
                        knownAlliance.ActiveState.Type = request.Type;
                        knownAlliance.ActiveState.ActivatedDate = AppModel.ServerTime.UtcNow;
                    }
                    else
                    {
                        knownAlliance = new Data.KnownAlliance {AllianceId = _allianceId, ActiveState = new Data.KnownAllianceStateActive {Type = request.Type, ActivatedDate = AppModel.ServerTime.UtcNow}};
                        user.Alliance.KnownAlliances.AddKnownAlliance(knownAlliance);
                    }
                }

                // This sits outside the request check, so it runs on both branches, including when
                // no request was found.
                user.Alliance.KnownAlliances.RemoveKnownAllianceRequest(_allianceId);
            }
        }
    }
}
