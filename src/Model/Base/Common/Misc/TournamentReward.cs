using System.Collections.Generic;

using Assets.Model.Base.Gameplay.Quests.Data;

using JetBrains.Annotations;

namespace Assets.Model.Base.Common.Misc
{
    /// <summary>
    /// Reward options for a tournament, grouped by option index; each option holds its score steps
    /// in ascending point order.
    /// </summary>
    public class TournamentReward
    {
        /// <summary>
        /// Список списоков вариантов наград для разных очков (по всем нидексам на одном индексе находятся варианты наград для одного колличества очков)
        /// </summary>
        [CanBeNull]
        public List<Item> OptionalItems;

        /// <summary>
        /// One reward option, made of the steps that option reaches at each score threshold.
        /// </summary>
        public class Item
        {
            /// <summary>
            /// Список вариантов наград
            /// </summary>
            [CanBeNull]
            public List<Step> Steps;

            public class Step
            {
                /// <summary>
                /// Колличество баллов, выше которого дается награда
                /// </summary>
                public long Points;

                /// <summary>
                /// Reward for reaching Points; may be null.
                /// </summary>
                [CanBeNull]
                public QuestBonuses Reward;
            }
        }
    }
}
