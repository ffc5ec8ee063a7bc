/*
 * Serialized progress toward a required number of gift boxes. ClonePrototype returns a shallow
 * memberwise copy, so counts changed on the copy leave the source untouched.
 */
using Assets.Serialization;
using UnityEngine;

namespace Assets.Model.Gameplay.Quests.Completions
{
    public class QuestCompletionGiftBoxes
    {
        [Json("r")]
        public long CountRequired;

        [Json("b")]
        public long CountGathered;

        public QuestCompletionGiftBoxes ClonePrototype()
        {
            return (QuestCompletionGiftBoxes) MemberwiseClone();
        }
    }
}
