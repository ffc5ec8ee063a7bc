/*
 * Static quest data gains prizes in a two-level map keyed by int, read from JSON field "dqb".
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Static.Data
{
    public partial class StaticQuestData
    {
        [Json("dqb")]
        public Dictionary<int, Dictionary<int, UserPrize>> DynamicMinesQuestBonus;
    }
}
