/*
 * Quest-info form variant that routes quest actions through NordsQuestTransferContext instead of
 * the default transfer context.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
    public class NordsQuestInfoContext : QuestInfoContext
    {
        protected override void SetQuestTransferContext(UserReadContext user, UserRef<QuestState> questStateRef)
        {
            QuestTransfer.SetValue(new NordsQuestTransferContext(user, questStateRef));
        }
    }
}
