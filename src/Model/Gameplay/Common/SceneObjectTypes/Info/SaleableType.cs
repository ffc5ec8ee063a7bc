/*
 * Holds purchase rules for a saleable type: type-wide prerequisites, a flag for existing max
 * levels and a count limit, then per-level prices, construction and destruction seconds, and
 * further prerequisites, each RequiredObject naming a type id, level and count.
 */
using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public class SaleableTypeInfo : ILeveledTypeInfo<SaleableLevelInfo>
    {
        [Json("ro")]
        public RequiredObject[] RequiredObjects;

        [Json("m")]
        public bool RequiresAllExistingMaxLevel;

        /// <summary>
        /// The limit stays at int.MaxValue, which in effect means no cap, unless the data sets a
        /// lower value.
        /// </summary>
        [Json("l")]
        public int Limit = int.MaxValue;

        [Json("lc")]
        public SaleableLevelInfo[] LevelInfos { get; set; }

        public int LevelsCount
        {
            // Null LevelInfos counts as zero levels here instead of throwing.
            get { return LevelInfos != null ? LevelInfos.Length : 0; }
        }
    }

    public class SaleableLevelInfo
    {
        [Json("p")]
        public Resources Price;

        [Json("ip")]
        public Resources InstantPrice;

        [Json("c")]
        public long ConstructionSeconds;

        [Json("d")]
        public long DestructionSeconds;

        [Json("l")]
        public int? RequiredUserLevel;

        [Json("ro")]
        public RequiredObject[] RequiredObjects;

       
        [Json("b")]
        public int ConstructionBlockPrice;

        [Json("u")]
        public double DustPrice;
    }

    public class RequiredObject
    {
        [Json("r")]
        public RequiredType RequiredType;

        [Json("t")]
        public int TypeId;

        [Json("l")]
        public int Level;

        [Json("c")]
        public int Count;
    }
}
