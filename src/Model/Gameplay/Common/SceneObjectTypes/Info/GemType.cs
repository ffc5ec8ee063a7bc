/*
 * Describes gem types: the type ids a gem affects, and for each level the attack bonus and the
 * defence bonuses against four troop branches; ActiveGem pairs a gem type id with a level.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public class GemTypeInfo : ILeveledTypeInfo<GemLevelInfo>
    {
        [Json("a")]
        public List<int> AffectedTypes;

        /// <summary>
        /// Level n is LevelInfos[n − 1] when read through GetLevelInfo, which returns null for
        /// levels outside 1 to the array length.
        /// </summary>
        [Json("li")]
        public GemLevelInfo[] LevelInfos { get; private set; }
        
    }

    public class GemLevelInfo
    {
        [Json("b")]
        public GemBonus Bonus;
    }

    public class GemBonus
    {
        [Json("a")]
        public double AttackBonus;

        [Json("i")]
        public double DefenceInfantryBonus;

        [Json("r")]
        public double DefenceArmouredBonus;

        [Json("t")]
        public double DefenceArtilleryBonus;

        [Json("s")]
        public double DefenceAerospaceBonus;
    }

    public class ActiveGem
    {
        [Json("t")]
        public int GemTypeId;

        [Json("l")]
        public int Level;
    }
}
