using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Static;

namespace Assets.Model.Gameplay.Common.SceneObjects
{
    /// <summary>
    /// Every buying object here gets Id -1.
    /// </summary>
    public static class SceneObjectFactory
    {
        public static SceneObject MakeDrawing(int typeId)
        {
            // Every part starts at 0, meaning nothing is collected. The type must have
            // DrawingInfo.
            return new SceneObject { TypeId = typeId, DrawingInfo = new DrawingObjInfo { DrawingParts = new int[StaticData.GetObjectType(typeId).DrawingInfo.PartsCount] } };
        }

        public static SceneObject MakeBuyingBuilding(SceneObjectType type)
        {
            // Initializers run in order. Type is set while ConstructionInfo is still null, so no
            // OnTypeChanged event is queued.
            var result = new SceneObject
                {
                    Type = type,
                    Id = -1,
                    BuildingInfo = new BuildingObjInfo(),
                    ConstructionInfo = new ConstructionObjInfo(),
                    GraphicsInfo = new GraphicsObjInfo(),
                };

            if (type.BuildingInfo != null && type.BuildingInfo.CanBeBroken)
            {
                result.BuildingInfo.Broken = false;
            }

            return result;
        }

        public static SceneObject MakeBuyingBuilding(SceneObjectType type, int slotId)
        {
            var result = MakeBuyingBuilding(type);
            result.GraphicsInfo.SlotId = slotId;
            return result;
        }

        /// <summary>
        /// Troops start with count 0 unless given.
        /// </summary>
        public static SceneObject MakeBuyingTroops(SceneObjectType type, int count = 0)
        {
            return new SceneObject
            {
                Id = -1,
                Type = type,
                ConstructionInfo = new ConstructionObjInfo(),
                TroopsInfo = new TroopsObjInfo { Count = count }
            };
        }

        public static SceneObject MakeBuyingTechnology(SceneObjectType type)
        {
            return new SceneObject
            {
                Id = -1,
                Type = type,
                TechnologyInfo = new TechnologyObjInfo(),
                ConstructionInfo = new ConstructionObjInfo()
            };
        }

        /// <summary>
        /// Uses the same Id -1 convention as the other buying objects.
        /// </summary>
        public static Assets.Model.Base.Gameplay.Alliances.Cities.Data.AllianceCityTechnology MakeAllianceTechnology(int typeId)
        {
            return new Assets.Model.Base.Gameplay.Alliances.Cities.Data.AllianceCityTechnology
            {
                Id = -1,
                TypeId = typeId,
                ConstructionObjInfo = new ConstructionObjInfo()
            };
        }
    }
}
