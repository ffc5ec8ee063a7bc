/*
 * Stores the ids of fluent quests the user has completed, under key c.
 */
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Data
{
    public class UserQuestDataFluent
    {
        [Json("c")]
        public List<int> CompletedQuestIds;
    }
}
