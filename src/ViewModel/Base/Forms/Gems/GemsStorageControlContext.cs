/*
 * Backs the gem storage panel, which lists the player's owned gems and gem chests in either an
 * activation mode or a crafting mode. Set stores the mode, the title and the selection callback,
 * then marks the context dirty. Refresh reads the gem workshop level, gathers gems and chests,
 * filters and sorts them, and rebuilds the item collection. Two drop-downs set a type filter and a
 * troop-group filter. Each selection re-runs the gather and filter steps against a fresh user
 * read, using the workshop level cached by the last Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Common.Values;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.ViewModel.Base.Forms.Tournaments;
using Assets.Model;
using Assets.Model.Common.Logging;

namespace Assets.ViewModel.Base.Forms.Gems
{
    /// <summary>
    /// Re-renders when the user's gems, gem states or black market items change, and when Set marks
    /// it dirty.
    /// </summary>
    public class GemsStorageControlContext : RefreshableContext, ISettableContext<GemsStorageControlContext.Params>
    {
        public enum State
        {
            /// <summary>
            /// With this mode, Refresh does nothing, so the collection keeps whatever it last held.
            /// </summary>
            None,
            Activation,
            Crafting
        }

        public class Params
        {
            public State StorageState;
            /// <summary>
            /// Passed unchanged to every item built in FillCollectionGemItems as its OnGemSelected.
            /// </summary>
            public Action<long, int, int> GemSeletedAction;
        }

        // CONSTANTS

        private readonly string[] _filterListGemsTypes =
        {
            "forms-troopsInfo-filterAll",
            "forms-troopsInfo-filterAttack",
            "forms-troopsInfo-filterDefense"
        };

        /// <summary>
        /// List positions 0 to 4 are mapped to troop groups by the switch in OnGemsPurposeSelected,
        /// so reordering this list means changing that switch too.
        /// </summary>
        private readonly string[] _filterListGemsPurpose =
        {
            "forms-troopsInfo-filterAll",
            "forms-unitInfo-troopsGroupInfantry",
            "forms-unitInfo-troopsGroupCavalery",
            "forms-common-troopsOrderIdArtillery",
            "forms-common-troopsOrderIdAerospace"
        };

        // GENERAL

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // PROPERTIES
        public readonly IntProperty StorageSate = new IntProperty();
        /// <summary>
        /// The drop-down index is cast straight to GemsHelper.FilterGemTroopsType, so list position
        /// n selects enum value n.
        /// </summary>
        public readonly DropDownContext   GemsTypeDropDownItems    = new DropDownContext();
        public readonly DropDownContext   GemsPurposeDropDownItems = new DropDownContext();
        public readonly BoolProperty StorageDisabled             = new BoolProperty();
        public readonly BoolProperty CraftAllGemsEnabled         = new BoolProperty();
        /// <summary>
        /// True when the collection shows nothing, and GemsCollectionEmtyText then says why.
        /// </summary>
        public readonly BoolProperty GemsCollectionEmty          = new BoolProperty();
        public readonly Collection<TrophyItemRegularContext> CollectionGemsItems = new Collection<TrophyItemRegularContext>();
        public readonly StringProperty GemsCollectionEmtyText      = new StringProperty();
        public readonly StringProperty TitleText = new StringProperty();

        // FIELDS
        private Action<long, int, int> _onGemSelected;
        /// <summary>
        /// -1 means no troop-group filter, so SendGemsToFiltering accepts every group.
        /// </summary>
        private int _filterGemByTroopsGroup = -1;
        private GemsHelper.FilterGemTroopsType _filterGemByTroopsType;
        /// <summary>
        /// Cached by Refresh, and also read by the drop-down handlers, which do not re-read it.
        /// </summary>
        private int _gemLabLevel;

        // MANAGER METHODS

        public void Set(Params value)
        {
            StorageSate.Set((int)value.StorageState);
            // Any mode other than Activation, including None, gets the crafting title.
            TitleText.Set(value.StorageState != State.Activation ?
                Localizer.Instance.Localize("forms-gems-craftingGemsStorage-title") :
                Localizer.Instance.Localize("forms-gems-activationGemsStorageTitle"));
            _onGemSelected = value.GemSeletedAction;
            MarkAsDirty();
        }

        // CONTEXT METHODS

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Gem.OnChanged);
            // A gem set into a slot is told by its own event.
            Subscriber.Enable(user.Gem.OnStateChanged);
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Returns early before touching the collection, so a context not yet Set shows
            // nothing.
            if (StorageSate.Value == (int)State.None)
                return;

            var gemWorkshopBuilding = user.Sector.GetBuildingByType((int)ConstructionsOld.GemWorkshop);
            // Without a gem workshop, Refresh stops here. _gemLabLevel and the collection then
            // keep their previous values.
            if (gemWorkshopBuilding == null)
                return;
            _gemLabLevel = gemWorkshopBuilding.Level;

            IList<SceneObject> gems;
            Dictionary<int, BmiBox> chests;

            GetGemsItems(user, out gems, out chests);

            GemItemsFiltering(user, gems, chests);

            // "Craft all" is enabled only in crafting mode, and only when the craft pair count
            // over all owned gems (not just the filtered ones) reaches the configured threshold.
            // For example, with the setting at 3, a count of 3 enables it and a count of 2 does
            // not.
            if (StorageSate.Value == (int)State.Crafting && gems != null)
            {
                var gemsCraftPairCount = GemsHelper.GetGemsCraftPairCount(user, gems.ToList());
                CraftAllGemsEnabled.Set(gemsCraftPairCount >= AppModel.Settings.Features.AllGemsCraftPairCount);
            }
            else
                CraftAllGemsEnabled.Set(false);
        }

        /// <summary>
        /// gems is the user's live gem list, left unfiltered. chests maps each chest id to a BmiBox
        /// holding that id's owned count. The result dictionary is never null, though it may be
        /// empty.
        /// </summary>
        private void GetGemsItems(UserReadContext user, out IList<SceneObject> gems, out Dictionary<int, BmiBox> chests)
        {
            gems = user.Gem.Gems;

            var activationTime = user.Normalization.Time;

            // Owned copies of each gem chest id in the ChestOfGems to ChestOfAncientGems range;
            // ids without a nonzero active count at the current normalized time are left out.
            var chestsKvps = Enumerable.Range((int)GemWorkshop.GemChestsIds.ChestOfGems, GemWorkshop.GemChestsIds.ChestOfAncientGems - GemWorkshop.GemChestsIds.ChestOfGems + 1)
                .Select(id => new KeyValuePair<int, BmiBox>(id, new BmiBox { Count = user.BlackMarket.GetItemsCount(id) }))
                .Where(kvp => kvp.Value.GetAciveCount(activationTime) > 0);

            chests = chestsKvps.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// GemActivationAllowed uses the gem's next level (Level + 1) in crafting mode and its own
        /// level in activation mode. For example, a level 2 gem is checked at level 3 for crafting
        /// and at level 2 for activation, each against the cached lab level.
        /// </summary>
        private void FillCollectionGemItems(UserReadContext user, List<SceneObject> gems, Dictionary<int, BmiBox> chests)
        {
            var gemsVoList = GemsHelper.GetGemsVoList(user, gems, chests);

            CollectionGemsItems.Set(user,
                gemsVoList.Select(gemVo =>
                    new Parameters
                    {
                        GemId = gemVo.Id,
                        TypeId = gemVo.TypeId,
                        GemLevel = gemVo.Level,
                        OnGemSelected = _onGemSelected,
                        Count = gemVo.Count,
                        Trophy = gemVo.Type,
                        GemActivationAllowed =
                            GemsHelper.GetGemActivationState(_gemLabLevel,
                                StorageSate.Value != (int)State.Activation ? gemVo.Level + 1 : gemVo.Level)
                    }));

            // Tests the owned gem list rather than the filtered one, so a filter that hides every
            // owned gem still reaches the second message.
            var ownedGems = user.Gem.Gems;
            // The first message means nothing is owned at all.
            if ((ownedGems == null || ownedGems.Count == 0) && (chests == null || chests.Count == 0))
            {
                GemsCollectionEmtyText.Set(Localizer.Instance.Localize("forms-gems-storageControl-emptyListText"));
                GemsCollectionEmty.Set(true);
            }
            else
            {
                // The second message means items are owned, but none of them built into the
                // collection.
                if (CollectionGemsItems.Count == 0)
                {
                    GemsCollectionEmtyText.Set(Localizer.Instance.Localize("forms-gems-storageControl-emptyListText2"));
                    GemsCollectionEmty.Set(true);
                }
                else
                    GemsCollectionEmty.Set(false);
            }
        }

        /// <summary>
        /// Resets both filters' drop-downs to their first entry each time the context is enabled,
        /// then attaches the selection handlers.
        /// </summary>
        protected override void OnEnabled()
        {
            GemsTypeDropDownItems.Set(_filterListGemsTypes, index: 0, useEmptyItem: true, expanded: true);
            GemsPurposeDropDownItems.Set(_filterListGemsPurpose, index: 0, useEmptyItem: true, expanded: true);
            GemsTypeDropDownItems.OnItemSelected += OnGemsTypeSelected;
            GemsPurposeDropDownItems.OnItemSelected += OnGemsPurposeSelected;
        }

        /// <summary>
        /// Gems are kept only if SendGemsToFiltering accepts them. The result is then sorted by
        /// influence type against a level cap, and chests are ordered by type id, before the
        /// collection is rebuilt. With no gems, the filtered list stays null.
        /// </summary>
        private void GemItemsFiltering(UserReadContext user, IList<SceneObject> gems, Dictionary<int, BmiBox> chests)
        {
            List<SceneObject> filteredGemList = null;

            if(gems != null && gems.Count > 0)
                filteredGemList = gems.Where(SendGemsToFiltering).ToList();

            // The sort cap is the lab level plus 1 in crafting mode and plus 2 otherwise. With a
            // lab level of 3, that gives 4 for crafting and 5 for activation.
            var gemLevelHighest = StorageSate.Value != (int)State.Activation ? _gemLabLevel + 1 : _gemLabLevel + 2;

            if(filteredGemList != null)
                filteredGemList.Sort((gem1, gem2) => GemsHelper.SortGemsByInfluenceType(gem1, gem2, gemLevelHighest));

            // Chest keys are sorted by GemsHelper.SortGemChestsRemovalsByTypeId, and the
            // dictionary is rebuilt from them in that order.
            var sortedChestKeys = chests.Keys.ToList();
            sortedChestKeys.Sort(GemsHelper.SortGemChestsRemovalsByTypeId);

            var sortedGemChests = sortedChestKeys.ToDictionary(key => key, key => chests[key]);

            FillCollectionGemItems(user, filteredGemList, sortedGemChests);
        }

        /// <summary>
        /// A gem is kept only if it passes both tests. forAttack records the type test and
        /// forDeffence the troop-group test. The type test decides attack versus defence from the
        /// first level's AttackBonus: any value above zero counts as attack. For example, with the
        /// Attack filter and no group filter, a gem with AttackBonus 5 is kept and one with 0 is
        /// dropped.
        /// </summary>
        private bool SendGemsToFiltering(SceneObject gem)
        {
            var forAttack = false;
            var forDeffence = true;

            var gemLevelInfo = gem.Type.GemInfo.LevelInfos.First();
            var isAttackGem = gemLevelInfo.Bonus.AttackBonus > 0;

            if (_filterGemByTroopsType == GemsHelper.FilterGemTroopsType.All)
                forAttack = true;
            else if (_filterGemByTroopsType == GemsHelper.FilterGemTroopsType.Attack && isAttackGem)
                forAttack = true;
            else if (_filterGemByTroopsType == GemsHelper.FilterGemTroopsType.Deffence && !isAttackGem)
                forAttack = true;

            // The group test looks only at the first affected type's troop group.
            if (_filterGemByTroopsGroup != -1)
            {
                // ReSharper disable once PossibleMultipleEnumeration
                var templateId = gem.Type.GemInfo.AffectedTypes.First();
                var customObjectType = StaticData.GetObjectType(templateId);

                TroopsGroupId troopGroupId = customObjectType.TroopsInfo.GroupId;
                forDeffence = _filterGemByTroopsGroup == (int) troopGroupId ;
            }

            return forAttack && forDeffence;
        }

        private void OnGemsTypeSelected()
        {
            // Selecting the filter that is already active does nothing, which avoids a needless
            // rebuild.
            if(GemsTypeDropDownItems.Index == (int)_filterGemByTroopsType)
                return;

            _filterGemByTroopsType = (GemsHelper.FilterGemTroopsType)GemsTypeDropDownItems.Index;

            using (var user = AppModel.ReadUser())
            {
                IList<SceneObject> gems;
                Dictionary<int, BmiBox> chests;

                GetGemsItems(user, out gems, out chests);
                GemItemsFiltering(user, gems, chests);
            }
        }

        private void OnGemsPurposeSelected()
        {
            // An index outside 0 to 4 leaves the group filter as it was, but the list is still
            // rebuilt.
            switch (GemsPurposeDropDownItems.Index)
            {
                case 0:
                    _filterGemByTroopsGroup = -1;
                    break;
                case 1:
                    _filterGemByTroopsGroup = (int)TroopsGroupId.Infantry;
                    break;
                case 2:
                    _filterGemByTroopsGroup = (int)TroopsGroupId.Cavalery;
                    break;
                case 3:
                    _filterGemByTroopsGroup = (int)TroopsGroupId.Artillery;
                    break;
                case 4:
                    _filterGemByTroopsGroup = (int)TroopsGroupId.Air;
                    break;
            }

            using (var user = AppModel.ReadUser())
            {
                IList<SceneObject> gems;
                Dictionary<int, BmiBox> chests;

                GetGemsItems(user, out gems, out chests);
                GemItemsFiltering(user, gems, chests);
            }
        }
    }
}
