/*
 * Fills the quest-info view for raid-location quests. Refresh lists the open raid locations at the
 * demanded won level, flags the last one, and picks the button label. It also caches whether any
 * location matched and which level was demanded. OnClick reads those cached values. A completed
 * quest opens a battle report, a quest with no matching location opens the radar's raid-locations
 * tab, and otherwise the click does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Messages;
using Assets.Model.Gameplay.Messages;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Raids.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Forms.MailForm;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.ViewModel.Forms.Radar;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Common.Localization;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
	public class LocationsQuestContext : QuestBaseContext
	{
		/// <summary>
		/// Set by Refresh and read later by OnClick and OpenReport, so a click acts on the result
		/// of the most recent refresh.
		/// </summary>
		private bool _locationsExistence;
		private int _demandedWonLocationLevel;

		public readonly ContextList<RaidLocationContext> RaidLocations = new ContextList<RaidLocationContext>();
		public readonly StringProperty ButtonText = new StringProperty();

		public LocationsQuestContext(UserRef<QuestState> state): base(state)
		{
		}

		protected override void Refresh(UserReadContext user)
		{
			base.Refresh(user);

			var state = QuestStateRef.Get(user);
			var completion = user.Quests.GetCompletionByRaidLocation(state);
			if (completion == null)
				return;

			RaidLocations.Set(GetLocationContexts(user, state, completion), l => new RaidLocationContext().Set(user, l));
			_demandedWonLocationLevel = completion.MaxDemandedWonLocationLevel;
			_locationsExistence = RaidLocations != null && RaidLocations.Count > 0;
			if (_locationsExistence)
			{
				var raidLocationContext = RaidLocations.List.ElementAt(RaidLocations.Count - 1);
				raidLocationContext.IsLastInList.Set(true); 
			}
			
			ButtonText.Set(GetLocationQuestButtonText(state.StateId == QuestStateId.Completed, _locationsExistence));
		}

		/// <summary>
		/// Completed quests get the military-reports key. An open quest with matching locations
		/// gets an empty label, matching OnClick doing nothing in that case. Without matching
		/// locations the label points to the radar.
		/// </summary>
		private static string GetLocationQuestButtonText(bool isCompleted, bool locationsExistance)
		{
			if (isCompleted)
			{
				return Localizer.Instance.Localize( "forms-questInfo-openmilitaryReports");
			}
            
			return locationsExistance
				? string.Empty 
				: Localizer.Instance.Localize( "forms-questInfo-openEagleNest");
		}
		/// <summary>
		/// Yields the open locations whose level equals MaxDemandedWonLocationLevel. A completed
		/// quest, missing raid data or a level of -1 yields nothing. With level 3 and locations at
		/// levels 2, 3 (closed) and 3, only the open level-3 location is returned.
		/// </summary>
		private static IEnumerable<RaidLocation> GetLocationContexts(UserReadContext user, QuestState questState, QuestCompletionRaidLocation byRaids)
		{
			if (questState.StateId == QuestStateId.Completed || byRaids == null || user.Raids == null || user.Raids.Locations == null || byRaids.MaxDemandedWonLocationLevel == -1)
				yield break;
			foreach (var location in user.Raids.Locations)
			{
				if (location.Level != byRaids.MaxDemandedWonLocationLevel || location.Closed)
					continue;
				yield return location;
			}
		}

		/// <summary>
		/// Searches the military reports for a battle result whose SectorUserId equals the Id of a
		/// location at the cached level, and stops at the first hit. The form opens only after the
		/// read scope is disposed. It shows that battle result if one was found, and otherwise the
		/// mail form's military-reports tab.
		/// </summary>
		private void OpenReport()
		{
			long? messageId = null;
			using (var user = AppModel.ReadUser())
			{
				if (user.Raids != null && user.Raids.Locations != null)
				foreach (var location in user.Raids.Locations.Where(r => r.Level == _demandedWonLocationLevel))
				{
					var battleResultMessage = user.Messages.Repository.GetReports(AdviserTypeId.Military)
						.Where(m => m.Body.BattleResult != null)
						.FirstOrDefault(r => r.Body.BattleResult.SectorUserId == location.Id);
					if (battleResultMessage == null)
						continue;
					
					messageId = battleResultMessage.Header.Id;
					break;
				}
			}

			if (messageId != null)
				AppViewModel.Forms.Open(FormType.BattleResultForm, new BattleResultContext.State
				{
					MessageId = messageId.Value
				});
			else
				AppViewModel.Forms.Open(FormType.MailForm, new MailContext.State { Tab = MailContext.Tabs.MilitaryReports });
		}
        
		private static void OpenEagleNest()
		{
			AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.RaidLocations));
		}
		
		public void OnClick()
		{
			if (QuestStateRef.IsNull)
				return;

			QuestState state;
			using (var user = AppModel.ReadUser())
			{
				state = QuestStateRef.Get(user);
			}

			if (state.StateId == QuestStateId.Completed)
			{
				OpenReport();
				return;
			}

			if (!_locationsExistence)
				OpenEagleNest();
		}
	}
	
}
