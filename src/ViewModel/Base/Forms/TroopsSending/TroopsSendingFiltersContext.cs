using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.TroopsSending
{
    /// <summary>
    /// The troop kind buttons of the sending form: one for all troops and one for each kind the
    /// player has troops of. The form decides which are on through SetSelection.
    /// </summary>
    public class TroopsSendingFiltersContext : SimpleContext
    {
        private static readonly TroopsKindId[] Kinds = { TroopsKindId.Attacking, TroopsKindId.Defensive, TroopsKindId.Recon };

        public Action<TroopsKindId> OnSelectTroops;
        public Action<TroopsKindId> OnUnselectTroops;

        public readonly Collection<TroopsSendingFilterItemContext> Filters = new Collection<TroopsSendingFilterItemContext>();

        public bool TroopsExistance { get; private set; }

        public void Set(TroopsOrderId orderId, Dictionary<int, long> troops, TroopsSendingContext.FormStates formState, bool isDynamicMine)
        {
            TroopsExistance = troops != null && troops.Any(t => t.Value > 0);
            var kinds = new[] { TroopsKindId.All }.Concat(Kinds.Where(k => TroopsKindIdFiltersHelper.CheckToopsTypeExistance(troops, k)));
            Filters.Set(TroopsExistance ? kinds.Select(k => new TroopsSendingFilterItemContext().Set(k, SelectTroops, UnselectTroops)).ToList() : null);
        }

        /// <summary>
        /// Turns every filter off; the form marks the ones whose troops are selected afterwards.
        /// </summary>
        public void RefreshSelection(UserReadContext user)
        {
            foreach (var filter in Filters)
                filter.SetSelection(false);
        }

        private void SelectTroops(TroopsKindId kindId)
        {
            if (OnSelectTroops != null)
                OnSelectTroops(kindId);
        }

        private void UnselectTroops(TroopsKindId kindId)
        {
            if (OnUnselectTroops != null)
                OnUnselectTroops(kindId);
        }
    }
}
