using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    /// <summary>
    /// Finishes a building's construction or upgrade early, for currency or by a market item that
    /// cuts a fixed number of seconds.
    /// </summary>
    public class BuyBuildingBoostCmd : BuyConstructionBoostCmd
    {
        public BuyBuildingBoostCmd(UserRef<SceneObject> sceneObjectRef, int? blackMarketItemId = null)
            : base(sceneObjectRef, blackMarketItemId)
        {
        }

        protected override BoostTypeId BoostType
        {
            get { return BoostTypeId.InstantBuilding; }
        }

        /// <summary>
        /// The server id of a building is its scene object id.
        /// </summary>
        protected override long GetObjectId(SceneObject target)
        {
            return target.Id;
        }

        protected override SceneObject GetTarget(UserReadContext user, long objectId)
        {
            return user.Sector.GetBuilding(objectId);
        }

        protected override void ScheduleLocalNotification(SceneObject sceneObject)
        {
            if (!sceneObject.ConstructionInfo.ConstructionFinishTime.HasValue)
                return;
            AppModel.LocalNotifications.ScheduleBuilding((int)sceneObject.Id, sceneObject.TypeId, sceneObject.NextLevel,
                sceneObject.ConstructionInfo.ConstructionFinishTime.Value);
        }

        protected override void CancelLocalNotification(SceneObject sceneObject)
        {
            AppModel.LocalNotifications.CancelBuilding((int)sceneObject.Id);
        }
    }
}
