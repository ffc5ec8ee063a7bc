/*
 * Withdraws a pending deletion of an alliance, routed to the segment in that alliance's cached
 * note. On success the deletion flag and deletion time are cleared together, and only then is the
 * alliance's OnChanged event enqueued.
 */
using Assets.Model.Network.GameServer;


namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class CancelDeleteAllianceCmd : GameCmd<long, Void>
    {
        public CancelDeleteAllianceCmd(long allianceId)
        {
            EventCategory = Assets.Model.Common.Analytics.EventCategory.Alliance;

            Init("CancelDeleteAlliance", allianceId).SetSegment(AppModel.AllianceNotes[allianceId].SegmentId);
        }


        protected override void OnOk(Void result)
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Alliance.DeletionInProgress = false;
                user.Alliance.DeletionTime = null;

                user.Alliance.OnChanged.Enqueue();
            }
        }
    }
}
