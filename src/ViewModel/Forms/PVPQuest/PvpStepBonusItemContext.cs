/*
 * View model for one PvP step bonus. Set copies the step's points, stores the step state as an int
 * and builds trophy item contexts from the step's bonuses. If the completion, the step or its
 * bonuses are null, Set changes nothing and the earlier values stay.
 */
using Assets.Model.Common;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.Questinfo;

namespace Assets.ViewModel.Forms.PVPQuest
{
    public class PvpStepBonusItemContext : SimpleContext, ISettableContext<PvpStepBonusItemContext.Params>
    {
        public readonly LongProperty Points = new LongProperty();
        public readonly IntProperty StepBonusStateId = new IntProperty();
        public readonly Collection<TrophyItemContext> BonusesList = new Collection<TrophyItemContext>();
        public readonly StringProperty RangeValue = new StringProperty();
        public readonly IntProperty ProgressItemTypeId = new IntProperty();

        public void Set(Params data)
        {
            if (data.Completion == null || data.CurrStepBonus == null || data.CurrStepBonus.Bonuses == null)
                return;
            
            Points.Set(data.CurrStepBonus.Points);
            // The state depends on both the completion and the step index. It is cast to int so it
            // fits in an IntProperty.
            StepBonusStateId.Set((int)PvpQuestHelper.GetStepBonusState(data.Completion, data.CurrStepIndex));

            BonusesList.Set(QuestRewardHelper.CreateTrophyItemContextList(data.CurrStepBonus.Bonuses, false, false, false, QuestRewardHelper.RewardDisplayMode.Normal));
        }
        
        public struct Params
        {
            public StepBonuses CurrStepBonus;
            public QuestCompletionPvP Completion;
            public int CurrStepIndex;
        }
    }
}
