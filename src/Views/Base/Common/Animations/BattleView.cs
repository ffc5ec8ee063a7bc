/*
 * Battle screen view that, on each start, registers itself as the static instance and runs a
 * quest-completion command for the open-battle client code. GetBaseUnitId maps mutant unit ids to
 * base ids through MutantToBaseIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;

using UnityEngine;
using Assets.Views.Common;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.ViewModel.Base.Common.Animations;

namespace Assets.Views.Base.Common.Animations
{
    public class BattleView : BaseView<BattleContext>
    {
        [Serializable]
        public class MutantUnitsPrefabId
        {
            public int MutantId;
            public int BaseId;
        }

        public List<MutantUnitsPrefabId> MutantToBaseIds;

        private static BattleView Instance
        {
            get; set;
        }

        protected void Start()
        {
            Instance = this;
            new TryCompleteQuestCmd(QuestCompletionByClientCode.OpenBattle, 0).Execute();
        }

        /// <summary>
        /// Falls back to the given id when no view has started, the list is null or no entry
        /// matches. For example, with an entry mapping 105 to 5, 105 returns 5 and 7 returns 7.
        /// </summary>
        public static int GetBaseUnitId(int unitId)
        {
            if (Instance && Instance.MutantToBaseIds != null)
            {
                var result = Instance.MutantToBaseIds.FirstOrDefault(item => item.MutantId == unitId);
                return result != null ? result.BaseId : unitId;
            }

            return unitId;
        }
    }
}
