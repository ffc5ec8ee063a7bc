/*
 * Quest configuration read from short JSON keys: stats quest types with their levels, colours for
 * aggressive packs, optional tutorial quest bounds and nested bonus prizes.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticQuestData
    {
        #region serialization

        [Json("s")]
        public List<StatsQuestType> StatsQuestTypes;

        [Json("c")]
        public List<ColorData> AggressivePacksColors;

        /// <summary>
        /// Nullable, so null can stand for no value instead of 0.
        /// </summary>
        [Json("tqc")]
        public int? TutotialQuestsCount;

        [Json("tqi")] 
        public int? TutotialQuestMinPrototypeId;

        [Json("tqa")]
        public int? TutotialQuestMaxPrototypeId;

        [Json("dqb")]
        public Dictionary<int, Dictionary<int, UserPrize>> DynamicMinesQuestBonus;

        #endregion
    }

    public class StatsQuestType
    {
        [Json("s")]
        public StatsTypeId StatsId;

        [Json("l")]
        public List<StatsQuestLevel> Levels;
    }

    /// <summary>
    /// Each level carries separate ids for Game Center and Google Play, plus the value needed to
    /// reach it.
    /// </summary>
    public class StatsQuestLevel
    {
        [Json("gc")]
        public string GameCenterId;

        [Json("gp")]
        public string GooglePlayId;

        [Json("p")]
        public int PrototypeId;

        [Json("r")]
        public double RequiredValue;
    }

}
