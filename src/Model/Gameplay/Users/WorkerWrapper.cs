/*
 * Keeps the fixed array of worker slots in line with the user's construction data and the sector's
 * buildings under construction. Update first assigns expiry times and disables slots past the
 * regular plus bought workers. It then frees Busy slots whose building is no longer in progress
 * and gives a Ready slot to each remaining building that needs a worker. Finally it queues
 * OnChanged. It runs on construction and again on each full user refresh.
 */
using System;
using System.Linq;
using Assets.Model.Common.Events;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users.Data;
using Object = System.Object;

namespace Assets.Model.Gameplay.Users
{
    public class WorkerWrapper : WorkerWrapperReadOnly
    {
        public WorkerWrapper(User user, SectorWrapper sector) : base(user, sector)
        {
            Update();
        }

        public void UpdateOnFullUserRefresh()
        {
            Update();
        }

        public void Update()
        {
            var count = Workers.Length;
            // Additional workers take the slots after the regular ones, each until its expiry.
            var additional = ConstructionData.AdditionalWorkersExpireDateTimes;
            var regular = ConstructionData.ConstructionWorkersCount;
            // Example: 5 slots, 2 regular and 2 bought workers give available 4, so slots 2 and 3
            // get the two expiry times and slot 4 is Disabled; Math.Min keeps available within the
            // array.
            var available = Math.Min(count, regular + (additional != null ? additional.Count : 0));
            for (var i = 0; i < count; i++)
                Workers[i].Until = i >= regular && i < available ? additional[i - regular] : (DateTime?)null;
            // Disabled slots show the price of the next regular worker, looked up by the current
            // regular count; it is null without static construction data.
            var nextWorkerPrice = StaticData.Current.ConstructionData == null ? null : StaticData.Current.ConstructionData.GetWorkerNextPrice(regular);

            for (var i = available; i < count; i++)
            {
                Workers[i].SetState(WorkerState.Disabled, null, nextWorkerPrice);             
            }

            var functionalBuildings = Sector.GetBuildingInConstructionProgress(true);

            for (var i = 0; i < available; i++)
            {
                var worker = Workers[i];

                // A slot that has come back into range starts Ready, with no building.
                if (worker.State == WorkerState.Disabled)
                {
                    worker.SetState(WorkerState.Ready, null, null);
                    continue;
                }

                if (worker.State == WorkerState.Busy)
                {
                    var hasBuilding = false;
                    for (int j = 0; j < functionalBuildings.Length; j++)
                    {
                        // Matching is by reference. The matched entry is set to null so the last
                        // loop does not give that building a second worker.
                        if (object.ReferenceEquals(worker.BuildingObject, functionalBuildings[j]))
                        {
                            functionalBuildings[j] = null;
                            hasBuilding = true;
                            break;
                        }

                    }
                    if (!hasBuilding)
                    {
                        worker.SetState(WorkerState.Ready, null, null);
                    }
                }
            }

            for (var i = 0; i < functionalBuildings.Length; i++)
            {
                var sceneObject = functionalBuildings[i];
                if (sceneObject != null && IsBuildingNeedWorker(sceneObject))
                {
                    // First throws InvalidOperationException when no slot is Ready, so the
                    // buildings needing workers must not outnumber the free slots.
                    var worker = Workers.First(w => w.State == WorkerState.Ready);
                    worker.SetState(WorkerState.Busy, sceneObject, null);
                }
            }

            OnChanged.Enqueue();
        }

        public static bool IsBuildingNeedWorker(SceneObject building)
        {
            // A building needs a worker only if its type is functional, it is not the main base
            // and it is not marked broken.
            const bool broken = true;
            return building.Type.BuildingInfo.IsFunctional && 
                building.TypeId != SceneObjectTypeId.MainBase &&
                !(building.BuildingInfo.Broken == broken);
        }
    }
}
