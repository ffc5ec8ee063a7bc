using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    /// <summary>
    /// Finishes a technology's research early, for currency or by a market item that cuts a fixed
    /// number of seconds.
    /// </summary>
    public class BuyTechnologyBoostCmd : BuyConstructionBoostCmd
    {
        public BuyTechnologyBoostCmd(UserRef<SceneObject> sceneObjectRef, int? blackMarketItemId = null)
            : base(sceneObjectRef, blackMarketItemId)
        {
        }

        protected override BoostTypeId BoostType
        {
            get { return BoostTypeId.InstantTechnology; }
        }

        /// <summary>
        /// The server id of a technology is its type id: technologies are indexed by type.
        /// </summary>
        protected override long GetObjectId(SceneObject target)
        {
            return target.TypeId;
        }

        protected override SceneObject GetTarget(UserReadContext user, long objectId)
        {
            return user.Technologies[(int)objectId];
        }

        protected override void ScheduleLocalNotification(SceneObject sceneObject)
        {
            if (!sceneObject.ConstructionInfo.ConstructionFinishTime.HasValue)
                return;
            AppModel.LocalNotifications.ScheduleResearch(sceneObject.TypeId, sceneObject.NextLevel,
                sceneObject.ConstructionInfo.ConstructionFinishTime.Value);
        }

        protected override void CancelLocalNotification(SceneObject sceneObject)
        {
            AppModel.LocalNotifications.CancelResearch(sceneObject.TypeId);
        }
    }
}
