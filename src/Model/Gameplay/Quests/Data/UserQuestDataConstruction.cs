/*
 * Serialized construction quest data: an optional time and a list of prototype ids.
 */
using System;
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Data
{
    public class UserQuestDataConstruction
    {
        [Json("t")]
        public DateTime? LastNullOpeningTime;

        [Json("c")]
        public List<int> TroopsCompletedPrototypeIds;
    }
}
