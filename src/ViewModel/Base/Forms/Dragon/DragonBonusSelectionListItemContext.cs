/*
 * Backs one row of the dragon ability selection list. Set passes the state to the base item, marks
 * whether the row is first, and looks up the matching ability on the user's dragon by the state's
 * TypeId. It then shows a troop name for abilities that grant troops instantly, and shows the
 * activation price of this one ability. The selection handler comes from the state, and
 * OnSelectCallback calls it with this row, so the owner learns which row was picked.
 */
using System;
using System.Linq;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using MethodBase = System.Reflection.MethodBase;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay.Static;

namespace Assets.ViewModel.Base.Forms.Dragon
{
    public class DragonBonusSelectionListItemContext : DragonBonusListItemContext, ISettableContext2<DragonBonusSelectionListItemContext.SelectionState>
    {
        public Action<DragonBonusSelectionListItemContext> OnSelect;
        public readonly DragonResourcesContext ActivationPrice = new DragonResourcesContext();
        public readonly BoolProperty IsSelected = new BoolProperty();
        public readonly BoolProperty IsLocked = new BoolProperty();
        public readonly StringProperty TroopName = new StringProperty();
        public readonly BoolProperty IsFirst = new BoolProperty();


        /// <summary>
        /// Carries the first-row flag and the selection handler, on top of the inherited item
        /// fields such as TypeId and LevelInfoByForce.
        /// </summary>
        public class SelectionState : State
        {
            public readonly bool IsFirst;
            public Action<DragonBonusSelectionListItemContext> OnSelect;

            public SelectionState(int index)
            {
                // Fixed at construction from the list position: index 0 gives true, any other
                // index gives false.
                IsFirst = index == 0;
            }
        }

        #region Log

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Log

        public void Set(UserReadContext user, SelectionState state)
        {
            #region DragonBonusSelectionListItemContextSet

            // A null state leaves every property unchanged, including the current OnSelect
            // handler.
            if (state == null) return;

            base.Set(user, state);            
            IsFirst.Set(state.IsFirst);
            
            // Stays null when the dragon has no ability list or none matches TypeId; SetTroopName
            // then leaves TroopName as it was.
            var ability = user.Dragon.Abilities == null ? null : user.Dragon.Abilities.FirstOrDefault(ab => ab.TypeId == state.TypeId);
            SetTroopName(ability, state);

            // The price is computed for a one-element array holding only this row's type id, so
            // each row shows its own cost.
            ActivationPrice.Set(user.Dragon.GetActivationPrice(new[] {state.TypeId}));

            // Replaces any earlier handler; a state without a handler clears it.
            OnSelect = state.OnSelect;

            #endregion DragonBonusSelectionListItemContextSet
        }

        private void SetTroopName(Ability ability, SelectionState state)
        {
            #region DragonBonusSelectionListItemContextSetTroopName
            
            // Only abilities whose effect grants troops instantly get a troop name; for all others
            // TroopName keeps its previous value.
            if (ability == null || ability.AbilityType.EffectTypeId != AbilityEffectTypeId.TroopsInstantly) return;

            // get bonus from level info
            int level = state.LevelInfoByForce ?? ability.ConstructionInfo.Level;
            
            // A level forced by the state wins over the ability's built level. Levels are 1-based:
            // level 3 needs at least 3 entries and reads LevelInfos[2].
            if (ability.AbilityType.LevelInfos.Count < level)
            {
                Log.Error("Level is out of levelInfos");
                return;
            }

            var levelInfo = ability.AbilityType.LevelInfos[level - 1];
            
            if (levelInfo.Bonus == null || levelInfo.Bonus.Troops == null || levelInfo.Bonus.Troops.CountByType == null)
            {
                Log.Error("Troops bonus is null");
                return;
            }

            // Only the first CountByType entry is read. An empty dictionary yields the default key
            // 0, which is reported as no troop bonus.
            int objId = levelInfo.Bonus.Troops.CountByType.FirstOrDefault().Key;
            if (objId == 0)
            {
                Log.Error("No troops bonus");
                return;
            }

            SceneObjectType objType = StaticData.GetObjectType(objId);
            if (objType == null)
            {
                Log.Error("SceneObjectType isn't found");
                return;
            }
            TroopName.Set(objType.Name);
            
            #endregion DragonBonusSelectionListItemContextSetTroopName
        }
        
        /// <summary>
        /// Called when the row is chosen; passes this row to the handler taken from the state, and
        /// does nothing if no handler is set.
        /// </summary>
        public void OnSelectCallback()
        {
            #region DragonBonusSelectionListItemContextOnSelectCallback
            
            if (OnSelect != null)
                OnSelect(this);
            
            #endregion DragonBonusSelectionListItemContextOnSelectCallback
        }
    }
}
