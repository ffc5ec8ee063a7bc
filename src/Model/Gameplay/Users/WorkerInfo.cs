/*
 * Describes one construction worker slot: its state, the building it works on, the price shown for
 * unlocking it, and, for bought workers, when it leaves.
 */
using System;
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
        /// When an additional (bought) worker leaves; null for a regular worker.
        /// </summary>
        public DateTime? Until { get; internal set; }

        public bool IsTemporary()
        {
            return Until != null;
        }

        /// <summary>
        /// WorkerWrapper passes a null building and price for Ready, a building for Busy, and a
        /// price for Disabled.
        /// </summary>
        public void SetState(WorkerState newState, SceneObject buildingObject, Resources price)
        {
            State = newState;
            Price = price;
            BuildingObject = buildingObject;
        }
    }
}
