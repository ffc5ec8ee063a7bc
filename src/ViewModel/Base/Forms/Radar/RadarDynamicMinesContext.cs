/*
 * Specialises the radar locations tab for dynamic mines. Its filter keeps only notes that are both
 * mines and dynamic mines, and its collection items are built as dynamic mine contexts. It adds no
 * extra states to those of the base tab.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.CommandCenter.Locations;
using Assets.ViewModel.Forms.CommandCenter.Locations;

namespace Assets.ViewModel.Base.Forms.Radar
{
    public class RadarDynamicMinesContext : RadarLocationsContext
    {
        /// <summary>
        /// These fields are static, so the selected menu type and state are shared by every
        /// instance and persist when the tab is created again.
        /// </summary>
        static int _currentMenuType;
        static int _currentMenuState;

        protected override string AllTypes
        {
            // Supplies this tab's own all-types string in place of the base one.
            get { return "forms-radar-resourceType-allTypes"; }
        }

        protected override int CurrentMenuType
        {
            get { return _currentMenuType; }
            set { _currentMenuType = value; }
        }

        protected override int CurrentMenuState
        {
            get { return _currentMenuState; }
            set { _currentMenuState = value; }
        }

        protected override void SetCollection(UserReadContext user)
        {
            // Items are created as DynamicMineContext but held in the collection as
            // LocationItemContext.
            Collection.GetSetter<LocationItemContext>(GetMines(user)).Set<DynamicMineContext>(user);
        }

        protected override IEnumerable<string> GetAdditionalStates(UserReadContext user)
        {
            // Yields an empty sequence, so this tab adds no states beyond the base.
            yield break;
        }

        protected override bool Filter(LocationNote note)
        {
            return note.IsMine && note.IsDynamicMine;
        }
    }
}
