using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;

namespace Assets.Model.Gameplay.Users
{
    public class WorkerInfo
    {
        public WorkerState State { get; private set; }

        public Resources Price { get; private set; }

        public SceneObject BuildingObject { get; private set; }

        /// <summary>
        /// Price is only set for disabled slots (next worker cost); ready and busy workers carry a
        /// null price.
        /// </summary>
        public void SetState(WorkerState newState, SceneObject buildingObject, Resources price)
        {
            State = newState;
            Price = price;
            BuildingObject = buildingObject;
        }
    }
}
