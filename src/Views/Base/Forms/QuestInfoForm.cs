/*
 * Shows quest details by loading a prefab chosen by quest type into a WidgetModuleLoader each time
 * the form opens. OnOpened reads the user, looks up the quest state held by the context, and turns
 * it into a quest type id that indexes QuestInfoPrefabs. The module is swapped only when that id
 * changes or the loader has no live instance; otherwise the loaded one is reused. Every open that
 * finds a quest state ends by refreshing the context with a fresh user read.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc.Managing;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using UnityEngine;
using Assets.Views.Controls.MainScene;
using Assets.Model;

namespace Assets.Views.Base.Forms
{
    public class QuestInfoForm : Form<QuestInfoContext>
    {
        public WidgetModuleLoader ModuleLoader;
        /// <summary>
        /// Indexed by quest type id. Holds five empty slots by default, and each slot a quest type
        /// can reach must be filled.
        /// </summary>
        public GameObject[] QuestInfoPrefabs = new GameObject[5];
        /// <summary>
        /// Starts at -1, unlike any non-negative quest type id, so the first open always loads a
        /// module.
        /// </summary>
        private int _currentQuestTypeId = -1;

        public override FormType Type { get { return FormType.QuestInfoForm; } }

        protected override void OnOpened()
        {
            int questTypeId;
            using (var user = AppModel.ReadUser())
            {
                var questState = Context.CurrentState.QuestState.Get(user);
                // With no quest state, return before touching the loader or refreshing the
                // context.
                if (questState == null)
                {
                    return;
                }

                questTypeId =
                    (int)
                    QuestsUtils.GetQuestType(questState.Completions,
                                             user.Quests[questState.QuestId]);

            }

            // For example, type 2 on first open loads QuestInfoPrefabs[2]; reopening with type 2
            // and a live instance skips straight to the refresh.
            if (questTypeId != _currentQuestTypeId || (ModuleLoader != null && ModuleLoader.Instance == null))
            {
                _currentQuestTypeId = questTypeId;

                // For example, with five slots a type id of 5 throws here rather than indexing
                // past the end.
                if (QuestInfoPrefabs.Length <= questTypeId)
                {
                    throw new InvalidOperationException(
                        "QuestInfoForm: Quest info types were not set!");
                }

                var questInfoPrefab = QuestInfoPrefabs[questTypeId];
                if (questInfoPrefab == null)
                {
                    throw new InvalidOperationException(
                        "QuestInfoForm: One of QuestType prefabs is null");

                }

                if (ModuleLoader == null)
                {
                    throw new InvalidOperationException(
                        "QuestInfoForm: WidgetModuleLoader component was not found");
                }

                // Both clears run before the template swap, so the outgoing module's bindings are
                // dropped first.
                Context.CurrentContext.ClearBindingDependencies(); // clear PROPERTY bindings
                Context.CurrentContext.SetValue(null); // clear CONTEXT bindings

                ModuleLoader.ModuleTemplate = questInfoPrefab;
                ModuleLoader.LoadOnDemand(true);
            }
            // Runs after any swap, so the refresh reaches whichever module is now loaded.
            using (var user = AppModel.ReadUser())
            {
                Context.RefreshContext(user);
            }
        }
    }
}
