/*
 * Shows progress for a quest completed by using an ability. Refresh stops early when there is no
 * quest state or no ability completion for it. Otherwise it runs the base refresh, sets a fixed
 * progress text and publishes the completion's ability id. The icon index is that ability id,
 * found from the state alone, so Refresh passes default for the quest and scene object type.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
    public class AbilityQuestContext : QuestBaseContext
    {
        public readonly IntProperty AbilityId = new IntProperty();

        public AbilityQuestContext(UserRef<QuestState> state) : base(state)
        {
        }

        protected override void Refresh(UserReadContext user)
        {
            if (QuestStateRef.IsNull)
            {
                return;
            }

            var state = QuestStateRef.Get(user);
            var completion = user.Quests.GetCompletionByAbility(state);
            if (completion == null)
            {
                return;
            }

            base.Refresh(user);

            ProgressText.Set(Localizer.Instance.Localize("forms-questInfo-abilityProgress"));

            var iconIndex = GetIconIndex(user, state, default, default);
            if (iconIndex != null)
            {
                AbilityId.Set(iconIndex.Value);
            }
        }

        /// <summary>
        /// Returns null when the state has no ability completion.
        /// </summary>
        protected override int? GetIconIndex(UserReadContext user, QuestState state, Quest quest, SceneObjectType sot)
        {
            var completion = user.Quests.GetCompletionByAbility(state);
            return completion?.AbilityId;
        }
    }
}
