using System.Collections.Generic;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Alliances.Cities.Data
{
    /// <summary>
    /// One technology of the alliance city: its type and research state. Level 0 is a technology
    /// not researched yet.
    /// </summary>
    public class AllianceCityTechnology
    {
        [Json("i")] public long Id;
        [Json("t")] public int TypeId;
        [Json("c")] public ConstructionObjInfo ConstructionObjInfo;

        public AllianceCityTechnologyType Type
        {
            get { return StaticData.Current.AllianceCityData.GetTechnologyType(TypeId); }
        }

        public int Level
        {
            get { return ConstructionObjInfo == null ? 0 : ConstructionObjInfo.Level; }
        }

        public int NextLevel
        {
            get { return Level + 1; }
        }

        public bool InProgress
        {
            get { return ConstructionObjInfo != null && ConstructionObjInfo.IsInProgress; }
        }

        public AllianceObjBuyable Buyable
        {
            get { return ConstructionWrapperReadOnly.GetBuyable(this); }
        }

        /// <summary>
        /// Technologies the next level needs; null at the last level.
        /// </summary>
        public List<RequiredCityTechnology> RequiredObjects
        {
            get
            {
                var type = Type;
                return type == null || type.LevelInfos == null || NextLevel > type.LevelInfos.Count
                    ? null
                    : type.LevelInfos[NextLevel - 1].RequiredCityTechnologies;
            }
        }
    }
}
