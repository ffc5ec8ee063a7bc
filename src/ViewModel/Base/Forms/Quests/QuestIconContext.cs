/*
 * Chooses which icon a quest row shows. Achievement quests get a stats-based index; quests tied to
 * a scene object get its type and required level; ability quests get the ability id; dynamic-mine
 * quests get only a general code. Every quest also gets a category icon. The branches are tried in
 * that order and at most one of them applies, and properties from branches not taken keep whatever
 * value they held before.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;

namespace Assets.ViewModel.Base.Forms.Quests {
    public class QuestIconContext : SimpleContext {
        public readonly Property<SceneObjectType> ObjectType = new Property<SceneObjectType>();
        public readonly IntProperty GeneralIconTypeId = new IntProperty();
        public readonly IntProperty CategoryIconId = new IntProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty AbilityId = new IntProperty();
        public readonly IntProperty Level = new IntProperty();

        public QuestIconContext() {
        }

        /// <summary>
        /// Returns without touching any property when the state or the quest is null.
        /// </summary>
        public void Set(UserReadContext user, QuestState state, Quest quest, SceneObject requiredSceneObject) {
            if (state == null || quest == null) {
                return;
            }
            var abilityCompletion = user.Quests.GetCompletionByAbility(state);
            var dynamicMineCompletion = user.Quests.GetCompletionByDynamicMine(state);
            if (QuestItemHelper.CheckIfIsAchievement(state.Completions)) {
                var statsCompetition = user.Quests.GetCompletionByStats(state);
                // Falls back to the quest's prototype id, cast to StatsTypeId, when no stats
                // completion exists; e.g. no completion and prototype id 12 gives index 12.
                var temporaryAchievementIndex = (int)(statsCompetition == null ? (StatsTypeId) state.PrototypeId : statsCompetition.StatsTypeId);
                IconIndex.Set(temporaryAchievementIndex);
                // The achievement, ability and dynamic-mine branches use the fixed codes 3, 4 and
                // 5; the scene-object branch takes its code from QuestItemHelper.
                GeneralIconTypeId.Set(3);
            } else if (requiredSceneObject != null) {
                GeneralIconTypeId.Set((int) QuestItemHelper.GetGeneralTypeId(requiredSceneObject.Type));
                ObjectType.Set(requiredSceneObject.Type);
                Level.Set(QuestsHelper.GetRequiredBuildingLevel(user, state, requiredSceneObject));
            } else if (abilityCompletion != null) {
                GeneralIconTypeId.Set(4);
                AbilityId.Set(abilityCompletion.AbilityId);
            } else if (dynamicMineCompletion != null) {
                GeneralIconTypeId.Set(5);
            }
            // Set for every quest that got past the null check, even when no branch matched.
            CategoryIconId.Set((int) QuestItemHelper.GetQuestCategoryIconType(user, quest, state));
        }
    }
}
