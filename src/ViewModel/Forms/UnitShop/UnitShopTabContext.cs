/*
 * Builds the list of units shown on one unit shop tab. Each tab maps to troop groups. Loading
 * keeps only scene object types that have troop and sale data, a nonzero sale limit, are not
 * strategy units and belong to one of the tab's groups. Each kept type is wrapped in an item
 * context, and the list is sorted by type id. Initialization loads the list once, and a refresh
 * reloads it only while the troops wizard is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Forms.UnitShop
{
    public class UnitShopTabContext : RefreshableContext
    {
        private readonly UnitShopContext.Tab _tab;
        public readonly Collection<UnitShopItemContext> Collection = new Collection<UnitShopItemContext>();

        public UnitShopTabContext(UnitShopContext.Tab tab)
        {
            _tab = tab;
        }

        /// <summary>
        /// Each tab maps to exactly one group here; a tab with no entry would make the lookup in
        /// LoadUnits throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<UnitShopContext.Tab, TroopsGroupId[]> TabsGroups = new Dictionary<UnitShopContext.Tab, TroopsGroupId[]>
        {
            {UnitShopContext.Tab.Infantry, new[]{TroopsGroupId.Infantry}},
            {UnitShopContext.Tab.Armoured, new[]{TroopsGroupId.Armoured}},
            {UnitShopContext.Tab.Artillery, new[]{TroopsGroupId.Artillery}},
            {UnitShopContext.Tab.Aerospace, new[]{TroopsGroupId.Aerospace}}
        };

        protected override void Initialize(UserReadContext user)
        {
            LoadUnits();
        }

        private void LoadUnits()
        {
            TroopsGroupId[] groups = TabsGroups[_tab];
            var list = StaticData.Current.SceneObjectTypes.Where(sot =>
                sot.TroopsInfo != null && sot.SaleableInfo != null && sot.SaleableInfo.Limit != 0 &&
                !((TroopsTypeId)sot.Id).IsStrategyUnit() && AnyGroup(groups, sot))
                .Select(sot => new UnitShopItemContext().Set(sot));

            // Materializes the lazy Where/Select chain into a list so it can be sorted in place
            // before it is handed to the collection.
            List<UnitShopItemContext> listValue = (list as List<UnitShopItemContext>) ?? list.ToList();
            // Sorts ascending by type id, so types 12 and 5 appear as 5 then 12.
            listValue.Sort((context, itemContext) => context.Type.Value.Id.CompareTo(itemContext.Type.Value.Id));
            Collection.Set(listValue);
        }

        private static bool AnyGroup(TroopsGroupId[] groups, SceneObjectType sot)
        {
            for (var i = 0; i < groups.Length; i++)
                if (groups[i] == sot.TroopsInfo.GroupId)
                    return true;
            return false;
        }

        protected override void Refresh(UserReadContext user)
        {
            bool isChanged = AppViewModel.MainScene.Context.Wizard.Utils.TroopsWizardActive;
            if (isChanged)
            {
                // The collection is emptied before the list is rebuilt from static data.
                Collection.Set(null);
                LoadUnits();
            }
        }
    }
}
