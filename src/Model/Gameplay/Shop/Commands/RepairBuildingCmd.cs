/*
 * Starts repairing a broken building. The constructor requires a building and sends its id, and
 * Validate requires that the building exists, that its type can break and that it is broken.
 * PreEdit sets a local start time of now and a finish time based on the repair seconds of its
 * current level. Edit replaces both with the server's times and raises the construction-started
 * event, and Undo clears the times and raises the finished event. Workers and Buying are refreshed
 * after every step that changes the times.
 */
using System;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Network.GameServer;
using Assets.Serialization;


namespace Assets.Model.Gameplay.Shop.Commands
{
    public class RepairBuildingCmd : 
        UserEditCmd<RepairBuildingCmd.Input, RepairBuildingCmd.Output>
    {
        /// <summary>
        /// Resolved anew in each step through the user context passed in.
        /// </summary>
        private readonly UserRef<SceneObject> _buildingRef;

        public RepairBuildingCmd(UserRef<SceneObject> buildingRef)
        {
            EventCategory = EventCategory.Buildings;
            _buildingRef = buildingRef;
            using (var reader = AppModel.ReadUser())
            {
                var building = buildingRef.Get(reader);
                if (!building.IsBuilding)
                    throw new ArgumentException("!IsBuilding");

                Init("RepairBuilding", new Input { BuildingId = building.Id});
            }
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            var building = _buildingRef.Get(user);

            if (building == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Building not found");

            // A type that cannot break and a building that is not broken both fail with the same
            // error.
            if (!building.Type.BuildingInfo.CanBeBroken ||
                !building.BuildingInfo.Broken)
                throw new ClientLogicException(ErrorCode.Sector_BuildingIsNotBroken, "Building is not broken");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            var building = _buildingRef.Get(user);

            var currentTime = AppModel.ServerTime.UtcNow;

            building.ConstructionInfo.ConstructionStartTime = currentTime;
            // For example, RepairSeconds of 300 and a current time of 10:00:00 give a finish time
            // of 10:05:00; RepairSeconds is nullable and is read with Value.
            building.ConstructionInfo.ConstructionFinishTime = 
                (DateTime?)(currentTime + TimeSpan.FromSeconds(building.Type.BuildingInfo.GetLevelInfo(building.Level).RepairSeconds.Value));

            user.Workers.Update();
            user.Buying.Update(true, true);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            var building = _buildingRef.Get(user);
            building.ConstructionInfo.ConstructionStartTime = output.ConstructionStartTime;
            building.ConstructionInfo.ConstructionFinishTime = output.ConstructionFinishTime;
            // The started event is raised here, after the server's times arrive, and not in
            // PreEdit.
            building.ConstructionInfo.Constructable.OnConstructionStarted.Enqueue();

            user.Workers.Update();
            user.Buying.Update(true, true);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            var building = _buildingRef.Get(user);
            building.ConstructionInfo.ConstructionStartTime = null;
            building.ConstructionInfo.ConstructionFinishTime = null;
            building.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();

            user.Workers.Update();
            user.Buying.Update(true, true);
        }

        public class Input
        {
            [Json("i")] public long BuildingId;
        }

        /// <summary>
        /// The server's start and finish times are not nullable, so Edit writes concrete values for
        /// both.
        /// </summary>
        public class Output
        {
            [Json("s")] public DateTime ConstructionStartTime;
            [Json("f")] public DateTime ConstructionFinishTime;
        }
    }
}
