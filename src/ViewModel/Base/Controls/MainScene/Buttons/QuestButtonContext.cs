/*
 * Shows how many completed quests are waiting, leaving out temporary battle quests. It picks the
 * counter icon from that count and titles the button with the recommended quest. Visibility and
 * the timer use the base defaults, so the button is always visible and its timer text stays empty.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Forms.Quests;
using Assets.ViewModel.Forms.Quests;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using Assets.Model.Gameplay.Common.SceneObjectTypes;

namespace Assets.ViewModel.Base.Controls.MainScene.Buttons
{
    public class QuestButtonContext : MainUiButtonContext
    {
        public QuestButtonContext()
        {
        }

        public override void Set(UserReadContext user)
        {
            base.Set(user);

            var count = user.Quests.GetCompletedQuests().Count(q => !QuestsFilterHelper.CheckIsTemporaryBattleQuests(q));
            // IconIndex receives the numeric value of the counter type that QuestsHelper derives
            // from the count.
            var questsCounterType = QuestsHelper.GetQuestCounterType(count);

            CompletedIconVisibility.Set(count > 0);
            IconIndex.Set((int)questsCounterType);
            Title.Set(GetRecommendedQuestTitle(user));
        }

        /// <summary>
        /// Returns empty when there is no recommended quest. Otherwise the title is built with the
        /// scene object the quest requires.
        /// </summary>
        private static string GetRecommendedQuestTitle(UserReadContext user)
        {
            var questState = user.Quests.GetRecommendedQuest();
            if (questState == null)
                return string.Empty;

            var requiredSceneObject = RequiredSceneObjectHelper.GetRequiredSceneObject(user, questState);
            var quest = user.Quests[questState.QuestId];

            return QuestsHelper.GetQuestTitle(quest, questState, requiredSceneObject, false);
        }

        public override void OnClick()
        {
            AppViewModel.Forms.Open(FormType.QuestsForm, new QuestsContext.State { RememberScrollPosition = false });
        }
    }
}
