/*
 * Generic form of the quest info form, so a subclass can supply its own QuestInfoContext type,
 * which must have a parameterless constructor. On open it resolves the current quest's type id
 * from the user's quest state. It reloads the module loader with the matching prefab when that id
 * changed or no instance exists, and then refreshes the context. A missing quest state returns
 * early and skips the refresh too.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc.Managing;
using UnityEngine;
using Assets.Views.Controls.MainScene;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model;

namespace Assets.Views.Base.Forms
{
	public class QuestInfoForm<T> : Form<T> where T : QuestInfoContext, new()
	{
		private int _currentQuestTypeId = -1;

		public WidgetModuleLoader ModuleLoader;

		public GameObject[] QuestInfoPrefabs = new GameObject[5];

		public override Assets.ViewModel.Base.FormType Type
		{
			get
			{
				return Assets.ViewModel.Base.FormType.QuestInfoForm;
			}
		}

		protected override void OnOpened()
		{
			int widgetId;
			using (var p = AppModel.ReadUser())
			{
				QuestState qs = Context.CurrentState.QuestState.Get(p);
				if (qs == null)
					return;

				// The quest type enum is cast to int and used directly as the index into
				// QuestInfoPrefabs.
				widgetId = (int) QuestsUtils.GetQuestType(qs.Completions, p.Quests[qs.QuestId]);
			}

			// Loader updates only if widget changes
			if (widgetId != _currentQuestTypeId || (ModuleLoader != null && ModuleLoader.Instance == null))
			{
				_currentQuestTypeId = widgetId;
				if (QuestInfoPrefabs.Length < widgetId)
					throw new InvalidOperationException("QuestInfoForm: Quest info types were not set!");

				GameObject go = QuestInfoPrefabs[widgetId];
				if (go == null)
					throw new InvalidOperationException("QuestInfoForm: One of QuestType prefabs is null");

				if (ModuleLoader == null)
					throw new InvalidOperationException("QuestInfoForm: WidgetModuleLoader component was not found");

				// Property bindings, then context bindings, are cleared before the new template is
				// assigned and loaded.
				Context.CurrentContext.ClearBindingDependencies();
				Context.CurrentContext.SetValue(null);
				ModuleLoader.ModuleTemplate = go;
				ModuleLoader.LoadOnDemand(true);
			}

			using (var p = AppModel.ReadUser())
				Context.RefreshContext(p);
		}
	}
}
