/*
 * Merges GemsCountToUpgrade inactive gems of the same type and level into one gem a level higher.
 * Validate collects the gems into _oldGems and checks the count, distinct ids, matching type and
 * level, the maximum level and the lab's craft limit. PreEdit builds the new gem locally and swaps
 * it in. Edit applies the Output's gem list and subtracts its Price when set. Undo removes the new
 * gem and restores the old ones.
 */
using System;
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Gems.Commands
{
    public class UpgradeGemCmd : UserEditCmd<UpgradeGemCmd.Input, UpgradeGemCmd.Output>
    {
        public class Input
        {
            [Json("g")]
            public long[] GemIds;
        }

        /// <summary>
        /// Output holds the resulting gem list, merged by Id, and the price that is charged.
        /// </summary>
        public class Output
        {
            [Json("g")]
            public System.Collections.Generic.List<SceneObject> Gems;

            [Json("p")]
            public Resources Price;
        }

        private SceneObject[] _oldGems;
        private SceneObject _newGem;
        
        public UpgradeGemCmd(params long[] gemIds)
        {
            EventCategory = EventCategory.Gems;
            Init("UpgradeGem", new Input { GemIds = gemIds});
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // With GemsCountToUpgrade at 2, exactly two ids are required.
            if (input.GemIds == null || input.GemIds.Length != GemWrapperReadOnly.GemsCountToUpgrade)
                throw new ClientLogicException(ErrorCode.Gem_IncorrectGemsCountForUpgrade, "Gems count to upgrade is incorrect");

            if (!user.Gem.HasData || user.Gem.Gems == null || user.Gem.Gems.Count == 0)
                throw new ClientLogicException(ErrorCode.Gem_UserDoesntHaveGems, "User doesn't have gems");

            // Get searches only the inactive Gems, so active gems cannot be merged.
            SceneObject gem = user.Gem.Get(input.GemIds[0]); 
            if (gem == null)
                throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Can't find gem");
            SceneObjectType type = StaticData.GetObjectType(gem.TypeId);

            _oldGems = new SceneObject[input.GemIds.Length];

            _oldGems[0] = gem;
            // The maximum level is LevelInfos.Length + 1; e.g. with 4 level infos, a level 5 gem
            // is rejected.
            if (gem.Level >= type.GemInfo.LevelInfos.Length + 1)
                throw new ClientLogicException(ErrorCode.Gem_GemIsAlreadyOfMaxLevel, "Gem is already of max level");

            for (int gemIdsIndex = 1; gemIdsIndex < input.GemIds.Length; gemIdsIndex++)
            {
                var gemForCompare = user.Gem.Get(input.GemIds[gemIdsIndex]);
                // IndexOf returns the first position of an id, so a lower index means a duplicate;
                // e.g. ids {7, 7}: at index 1 IndexOf returns 0 and the request is rejected.
                // Levels are compared through ConstructionInfo.Level.
                if (gemForCompare == null || Array.IndexOf(input.GemIds, input.GemIds[gemIdsIndex]) < gemIdsIndex || gemForCompare.TypeId != gem.TypeId || gemForCompare.ConstructionInfo.Level != gem.ConstructionInfo.Level)
                    throw new ClientLogicException(ErrorCode.Gem_IncostintentGemsTypeOrLevel, "Gems to upgrade are of different types or levels");

                _oldGems[gemIdsIndex] = gemForCompare;
            }

            SceneObject sect = user.Sector.GetBuildingByType((int)GemCraftSectorBuildings.GemCraftingLab);
            var gemLabLevelInfo = sect.Type.BuildingInfo.GetLevelInfo(sect.Level);
            // Checks the level the result would have; e.g. with a limit of 3, level 3 gems cannot
            // be merged.
            if (gemLabLevelInfo.GemCraftLevelLimit != null && gem.Level + 1 > gemLabLevelInfo.GemCraftLevelLimit)
                throw new ClientLogicException(ErrorCode.Gem_GemLabIsNotAppropriateLevel, "Gem lab is not appropriate level for crafting such gem");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // The id comes from IncrementNextObjectId, which returns the current counter and then
            // advances it.
            _newGem = new SceneObject
            {
                Id = user.Gem.IncrementNextObjectId(),
                TypeId = _oldGems[0].TypeId,
                GemInfo = new GemObjInfo { },
                ConstructionInfo = new ConstructionObjInfo { Level = _oldGems[0].ConstructionInfo.Level + 1},
            };

            // Removes each gem whose id appears in the input, then adds the merged gem.
            user.Gem.Gems.RemoveAll(g => input.GemIds.Contains(g.Id));
            user.Gem.Gems.Add(_newGem);

            user.Gem.OnChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // Merges the returned gems by Id into the stored list and raises OnChanged.
            user.Gem.UpdateGems(output.Gems);

            if (output.Price != null)
                user.Resources.Substract(output.Price);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            user.Gem.Gems.Remove(_newGem);
            // The old gems are appended, so they return at the end of the list.
            user.Gem.Gems.AddRange(_oldGems);

            user.Gem.OnChanged.Enqueue();
        }
    }
}
