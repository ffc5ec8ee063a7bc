/*
 * Builds the view model for one troop group. Set splits the group's troops by kind into attacking,
 * defensive and recon child contexts, and it shows the group only when at least one kind has
 * troops. The group id and emitter level that Set saves are read back later by
 * GetGroupIdTroopsList, so Set must run first. That list call gathers the child contexts' troop
 * items and decorates the first and last item of the non-bunker run and of the bunker run. It also
 * adds emitter requirement info when it applies. The selection calls are passed on to the three
 * child contexts.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;

namespace Assets.ViewModel.Forms.TroopsInfo.TroopsClassification
{
    public class TroopsGroupIdContext : SimpleContext
    {
        public readonly BoolProperty IsVisible = new BoolProperty();
        public readonly BoolProperty RequirmentVisibility = new BoolProperty();
        public readonly BoolProperty IsVisibleStrategy = new BoolProperty();
        public readonly StringProperty GroupTitle = new StringProperty();
        public readonly StringProperty RequiredEmitterText = new StringProperty();
        public readonly TroopsKindIdContext Attacking = new TroopsKindIdContext();
        public readonly TroopsKindIdContext Defensive = new TroopsKindIdContext();
        public readonly TroopsKindIdContext Recon = new TroopsKindIdContext();

        private TroopsGroupId _groupId;
        private int? _emitterLevel;

        public void Set(UserReadContext user, Params data)
        {
            _groupId = data.GroupId;
            GroupTitle.SetLocalizedValue(TroopsLocalizationHelper.GetTroopsGroupIdTitle(_groupId));
	
            var attackingTroops = new Dictionary<SceneObjectType, TroopsCount>();
            var defensiveTroops = new Dictionary<SceneObjectType, TroopsCount>();
            var reconTroops = new Dictionary<SceneObjectType, TroopsCount>();
            // The helper assigns all three dictionaries through out parameters, splitting
            // data.Troops by kind and applying data.FilterKindId. The sizes of these results
            // decide IsVisible below.
            TroopsSortingHelper.SortTroopsByKindId(data.Troops, data.FilterKindId, out attackingTroops, out defensiveTroops, out reconTroops);

            // One mutation type, derived from the user, the emitter level and the group, is shared
            // by all three kinds, so each kind context is set with the same value.
            var troopMutationType = TroopsInEmitterHelper.GetTroopsMutationType(user, data.EmitterLevel, data.GroupId, data.TroopMutationType);
            // The whole Params value is passed along, so the helper can read fields that this
            // method does not.
            Attacking.Set(user, TroopsInfoHelper.GetTroopKindIdParams(attackingTroops, TroopsKindId.Attacking, data, troopMutationType));
            Defensive.Set(user, TroopsInfoHelper.GetTroopKindIdParams(defensiveTroops, TroopsKindId.Defensive, data, troopMutationType));
            Recon.Set(user, TroopsInfoHelper.GetTroopKindIdParams(reconTroops, TroopsKindId.Recon, data, troopMutationType));

            // Example: 0 attacking, 2 defensive and 0 recon entries make the group visible, while
            // three empty dictionaries hide it.
            var isVisible = attackingTroops.Count > 0 || defensiveTroops.Count > 0 || reconTroops.Count > 0;
            IsVisible.Set(isVisible);

            _emitterLevel = data.EmitterLevel;
        }

        public IEnumerable<TroopItemContext> GetGroupIdTroopsList(UserReadContext user, TroopsKindId? kindId)
        {
            // The list is materialized because it is checked for Any and then filtered twice.
            var kindIdTroops = TroopsSortingHelper.GetKindIdTroops(kindId, Attacking, Defensive, Recon).ToList();

            // With no items there is nothing to decorate, and returning early skips the title
            // lookup.
            if (!kindIdTroops.Any()) return kindIdTroops;

            // Bunker and non-bunker items form separate runs, and each run gets its own first item
            // (group title) and last item (strike visibility).
            var kindIdNonBunkerTroops = kindIdTroops.Where(t => !t.MarkedAsBunker).ToList();
            var kindIdBunkerTroops = kindIdTroops.Where(t => t.MarkedAsBunker).ToList();
            
            var localizationGroupKey = TroopsLocalizationHelper.GetTroopsGroupIdTitle(_groupId);

            if (kindIdNonBunkerTroops.Any())
            {
                // IsVisible is the group flag from Set, converted to bool here. Emitter info is
                // added only when that flag is on and Set received an emitter level.
                SetTroopsUiDetails(user, kindIdNonBunkerTroops, _emitterLevel, IsVisible, _groupId, localizationGroupKey);
            }

            if (kindIdBunkerTroops.Any())
            {
                SetTroopsUiDetails(user, kindIdBunkerTroops, _emitterLevel, IsVisible, _groupId, localizationGroupKey);
            }

            // Non-bunker items come first. Union also drops items that are equal under default
            // equality, and the result is evaluated lazily from the two lists.
            return kindIdNonBunkerTroops.Union(kindIdBunkerTroops);
        }

        /// <summary>
        /// Expects a non-empty list, since First and Last throw on an empty one, which is why both
        /// callers check Any first. With a single item, that item gets both the title and the
        /// strike.
        /// </summary>
        private static void SetTroopsUiDetails(UserReadContext user, List<TroopItemContext> troops, int? emitterlevel,
            bool isVisible, TroopsGroupId groupId, string groupTitle)
        {
	        var first = troops.First();
	        first.SendTroop.SetGroupTitle(true, groupTitle, false);

	        var last = troops.Last();
	        last.SendTroop.SetStrikeVisibility(true);

	        if(emitterlevel.HasValue && isVisible)
	        {
                TroopsInEmitterHelper.SetRequiredEmmitterInfo(user, troops, groupId, emitterlevel.Value);
	        }
        }

        public Dictionary<int, long> GetGroupIdSelectedTroops()
        {
            // Union removes identical key/value pairs across kinds. If one key appears with two
            // different values, ToDictionary throws ArgumentException.
            var collection = Attacking.GetKindIdSelectedTroops().Union(Defensive.GetKindIdSelectedTroops()).Union(Recon.GetKindIdSelectedTroops());
            return collection.ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        public void SelectAllKindIdTroops(TroopsKindId? troopsKindId, Troops troopsLimit)
        {
            // No kind means every kind, and each of the three contexts receives the same
            // troopsLimit.
            if (!troopsKindId.HasValue)
            {
                Attacking.SelectAllKindIdTroops(troopsLimit);
                Defensive.SelectAllKindIdTroops(troopsLimit);
                Recon.SelectAllKindIdTroops(troopsLimit);
                return;
            }
            
            if (troopsKindId.HasValue)
            {
                // Kind values outside these three cases select nothing.
                switch (troopsKindId.Value)
                {
                    case TroopsKindId.Attacking:
                        Attacking.SelectAllKindIdTroops(troopsLimit);
                        break;
                    case TroopsKindId.Defensive:
                        Defensive.SelectAllKindIdTroops(troopsLimit);
                        break;
                    case TroopsKindId.Recon:
                        Recon.SelectAllKindIdTroops(troopsLimit);
                        break;
                }
            }
        }

        public void UnSelectAllKindIdTroops(TroopsKindId? troopsKindId)
        {
            // Unlike selecting, a null kind unselects nothing here.
            if (troopsKindId.HasValue)
            {
                switch (troopsKindId.Value)
                {
                    case TroopsKindId.Attacking:
                        Attacking.UnSelectAllKindIdTroops();
                        break;
                    case TroopsKindId.Defensive:
                        Defensive.UnSelectAllKindIdTroops();
                        break;
                    case TroopsKindId.Recon:
                        Recon.UnSelectAllKindIdTroops();
                        break;
                }
            }
        }

        public void SelectCustomTroops(Dictionary<int, long> selectedTroops)
        {
            // Every kind context receives the same map.
            Attacking.SelectCustomTroops(selectedTroops);
            Defensive.SelectCustomTroops(selectedTroops);
            Recon.SelectCustomTroops(selectedTroops);
        }

        /// <summary>
        /// Input for Set. It is also passed whole to each kind context through
        /// GetTroopKindIdParams.
        /// </summary>
        public struct Params
        {
            public Dictionary<SceneObjectType, TroopsCount> Troops;
            public TroopsGroupId GroupId;
            public TroopsKindId? FilterKindId;
            public TroopsUsageType TroopsUsageType;
            public TroopsOwnerType TroopsOwnerType;
            public int? EmitterLevel;
            public TroopMutationType TroopMutationType;        
            public Dictionary<int, long> BunkerTroops;
        }
    }
}
