/*
 * Builds one troop group of the troops form. Set sorts the group's troops into attacking,
 * defensive and recon kind contexts, filtered by kind, and shows the group only if any of them has
 * troops. GetGroupIdTroopsList later collects the rows for one kind. It puts regular and bunker
 * rows in separate sections, each with its own header, strike marker and emitter info. The group
 * id and emitter level saved by Set are reused there, so Set must run first.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;

namespace Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification
{
    public class TroopsGroupIdContext : SimpleContext
    {
        public readonly BoolProperty IsVisible = new BoolProperty();
        public readonly StringProperty GroupTitle = new StringProperty();
        public readonly IntProperty GroupIconId = new IntProperty();

        public readonly TroopsKindIdContext Attacking = new TroopsKindIdContext();
        public readonly TroopsKindIdContext Defensive = new TroopsKindIdContext();
        public readonly TroopsKindIdContext Recon = new TroopsKindIdContext();

        private TroopsGroupId _groupId;
        private int? _emitterLevel;

        public void Set(UserReadContext user, Params data)
        {
            _groupId = data.GroupId;
            _emitterLevel = data.EmitterLevel;
            GroupTitle.SetLocalizedValue(TroopsLocalizationHelper.GetTroopsGroupIdTitle((int)_groupId));
            GroupIconId.Set((int)TroopsHelper.GetTroopsGroupIconId(_groupId));

            Dictionary<SceneObjectType, TroopsCount> attackingTroops, defensiveTroops, reconTroops;
            // Splits the group's troops by kind, dropping those the filter excludes, into three
            // separate dictionaries.
            TroopsSortingHelper.SortTroopsByKindId(data.Troops, data.FilterKindId,
                out attackingTroops, out defensiveTroops, out reconTroops);

            Attacking.Set(user, TroopsInfoHelper.GetTroopKindIdParams(user, attackingTroops, data));
            Defensive.Set(user, TroopsInfoHelper.GetTroopKindIdParams(user, defensiveTroops, data));
            Recon.Set(user, TroopsInfoHelper.GetTroopKindIdParams(user, reconTroops, data));
            // The group is hidden when the filter left no troops in any of the three kinds.
            IsVisible.Set(attackingTroops.Count > 0 || defensiveTroops.Count > 0 || reconTroops.Count > 0);
        }

        public IEnumerable<TroopItemContext> GetGroupIdTroopsList(UserReadContext user, TroopsKindId kindId)
        {
            var closeTroops = TroopsSortingHelper.GetKindIdTroops(kindId, Attacking, Defensive, Recon).ToList();
            // With no rows there are no headers or emitter details to set, so the empty list is
            // returned as is.
            if (closeTroops.Count == 0)
                return closeTroops;
            // Regular and bunker rows are decorated separately, so each section gets its own
            // header and last-row marker.
            var regularCloseTroops = closeTroops.Where(t => t.MarkedAsBunker == false).ToList();
            var bunkerCloseTroops = closeTroops.Where(t => t.MarkedAsBunker == true).ToList();
            var header = TroopsLocalizationHelper.GetTroopsGroupIdTitle((int)_groupId);
            SetTroopsUiDetails(user, regularCloseTroops, _emitterLevel, IsVisible, _groupId, header);
            SetTroopsUiDetails(user, bunkerCloseTroops, _emitterLevel, IsVisible, _groupId, header);
            // Union keeps regular rows before bunker rows and drops any row object already listed.
            return regularCloseTroops.Union(bunkerCloseTroops);
        }

        private static void SetTroopsUiDetails(UserReadContext user, List<TroopItemContext> troops, int? emitterlevel,
            bool isVisible, TroopsGroupId groupId, string groupTitle)
        {
            // Empty sections get no header, which also keeps First and Last from failing on an
            // empty list.
            if (troops == null || troops.Count == 0) return;
            //Add group header
            troops.First().SendTroop.SetGroupTitle(true, groupTitle, false, groupId);
            //Add strike cargo and required emitter levels for fleet only
            troops.Last().SendTroop.SetStrikeVisibility(true);
            // Emitter requirements are added only when an emitter level was given and the group is
            // currently visible.
            if (emitterlevel.HasValue)
            {
                if (isVisible)
                {
                    TroopsInEmitterHelper.SetRequiredEmmitterInfo(user, troops, groupId, emitterlevel.Value);
                }
            }
        }

        public Dictionary<int, long> GetGroupIdSelectedTroops()
        {
            // Merges the selected amounts of all three kinds into one dictionary. Union removes
            // identical key and value pairs, but ToDictionary throws if one key appears with two
            // different amounts.
            return Attacking.GetKindIdSelectedTroops()
                .Union(Defensive.GetKindIdSelectedTroops())
                .Union(Recon.GetKindIdSelectedTroops())
                .ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        public struct Params
        {
            public Dictionary<SceneObjectType, TroopsCount> Troops;
            public TroopsGroupId GroupId;
            public TroopsKindId FilterKindId;
            public TroopsUsageType TroopsUsageType;
            public TroopsOwnerType TroopsOwnerType;
            public int? EmitterLevel;
            public TroopMutationType TroopMutationType;
            public Dictionary<int, long> BunkerTroops;
        }
    }
}
