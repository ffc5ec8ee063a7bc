/*
 * Records when the user last completed mine quests and the prototype ids of the last completed
 * mines.
 */
using System;
using System.Collections.Generic;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Data
{
    public class UserQuestDataMines
    {
        [Json("t")]
        public DateTime LastCompletedTime;

        [Json("c")]
        public List<int> LastMinesCompletedPrototypeIds;
    }
}
