/*
 * View-model for one selectable dragon ability in a selection list. Set fills the base item from
 * the state and looks up the user's ability with the same TypeId. It shows a troop name only for
 * abilities whose effect grants troops instantly, and prices activating that single ability. The
 * state's OnSelect callback is copied so that OnSelectCallback can hand this item back to whoever
 * built the list.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Base.Common;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Dependencies.Logging;
using System.Reflection;

namespace Assets.ViewModel.Stormfall.Forms.Dragon
{
	public class DragonBonusSelectionListItemContext : DragonBonusListItemContext, ISettableContext2<DragonBonusSelectionListItemContext.SelectionState>
	{
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public Action<DragonBonusSelectionListItemContext> OnSelect;

        public readonly DragonResourcesContext ActivationPrice = new DragonResourcesContext();
		public readonly BoolProperty IsSelected = new BoolProperty();
        public readonly BoolProperty IsLocked = new BoolProperty();
		public readonly StringProperty TroopName = new StringProperty();
		/// <summary>
		/// Carries the selection callback next to the base State fields; Set also reads TypeId from
		/// the same state.
		/// </summary>
		public class SelectionState : State
		{
			public Action<DragonBonusSelectionListItemContext> OnSelect;
		}

		public DragonBonusSelectionListItemContext()
		{
		}

        /// <summary>
        /// A null state leaves the item untouched. If the dragon has no ability list, or no ability
        /// matches TypeId, the troop name step gets null and does nothing.
        /// </summary>
        public void Set(UserReadContext user, SelectionState state)
		{
		    if (state == null)
		    {
		        return;
		    }
			
            base.Set(user, state);
			var ability = user.Dragon.Abilities == null ? null : user.Dragon.Abilities.FirstOrDefault(ab => ab.TypeId == state.TypeId);
		    SetTroopName(ability);
		    // Prices only this ability, by passing a one-element array holding its TypeId.
		    ActivationPrice.Set(user.Dragon.GetActivationPrice(new[] { state.TypeId }));
			OnSelect = state.OnSelect;
		}

		void SetTroopName(Ability ability)
		{
			// Any ability that is missing or has another effect type leaves TroopName as it was.
			if (ability == null || ability.AbilityType.EffectTypeId != AbilityEffectTypeId.TroopsInstantly)
			{				
				return;
			}

            // Levels are 1-based, so level N reads LevelInfos[N-1]. This guard rejects a level
            // below 1 or above the count.
            if (ability.ConstructionInfo.Level < 1 || ability.AbilityType.LevelInfos.Count < ability.ConstructionInfo.Level)
            {
                Log.Error("Level is out of levelInfos");
                return;
            }
			var info = ability.AbilityType.LevelInfos[ability.ConstructionInfo.Level-1];

			// Check
		    if (info.Bonus == null 
                || info.Bonus.Troops == null 
                || info.Bonus.Troops.CountByType == null)
		    {
                Log.Error("Troops bonus is null");
                return;
		    }

            // Only the first troop type is shown. An empty CountByType yields the default pair,
            // whose key is 0, and the next check reports that as no bonus.
            var troopType = info.Bonus.Troops.CountByType.FirstOrDefault().Key;

		    if (troopType == 0)
            {
                Log.Error("No troops bonus");
                return;
            }

			// Find SceneObjectType
            var sceObjectType = StaticData.GetObjectType(troopType);
		    if (sceObjectType == null)
		    {
                Log.Error("SceneObjectType isn't found");
                return;
		    }
			// Set
            TroopName.Set(sceObjectType.Name);
		}

		/// <summary>
		/// Does nothing when no callback was supplied in the state.
		/// </summary>
		public void OnSelectCallback()
		{
		    if (OnSelect != null)
            {
                OnSelect(this);
            }
		}
	}
}
