/*
 * Fills one step-bonus row of the PvP quest view from a step's bonus data, the user's PvP
 * completion and the step index.
 */
using Assets.Model.Base.Common.Misc;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.ViewModel.Base.Forms.PVPQuest
{
	public class PvpStepBonusItemContext : SimpleContext, ISettableContext<PvpStepBonusItemContext.Params>
	{
		public struct Params
		{
			public StepBonuses CurrStepBonus;
            public QuestCompletionPvP Completion;
			public int CurrStepIndex;
		}

		public readonly LongProperty Points = new LongProperty();
        public readonly IntProperty StepBonusStateId = new IntProperty();	
        public readonly Collection<TrophyItemContext> BonusesList = new Collection<TrophyItemContext>();
        public readonly StringProperty RangeValue = new StringProperty();
        public readonly IntProperty ProgressItemTypeId = new IntProperty();

		public void Set(Params data)
		{			
            // Any missing input leaves every property at its previous value; RangeValue and
            // ProgressItemTypeId are not set by this method.
            if (data.Completion == null || data.CurrStepBonus == null || data.CurrStepBonus.Bonuses == null)
                return;      
			Points.Set(data.CurrStepBonus.Points);
			// The state is derived from the completion and the step index, then stored as an int
			// for the view.
			StepBonusStateId.Set((int)PvpQuestHelper.GetStepBonusState(data.Completion, data.CurrStepIndex));
            BonusesList.Set(TrophiesHelper.GetTrophyItemContexts(data.CurrStepBonus.Bonuses, new SourceDependedParameters()));
		}
	}
}
