/*
 * Merges two gems of the same type and level into one new gem a level higher. Validate checks the
 * ids, type, level, maximum level and the cap from the building of type 151, and collects the gems
 * into a field that PreEdit and Undo rely on, so it must run first. PreEdit builds the new gem
 * with a fresh id and a fresh GemInfo, swaps it in for the two old gems and signals the change;
 * Undo swaps them back. Edit replaces the gems with those in the Output and subtracts its Price
 * when one is given.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Collections;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Gems.Data;
using Assets.Model.Network.GameServer;
using Assets.Model.Base.Gameplay.Static;
using Assets.Serialization;
using System.Linq;

namespace Assets.Model.Base.Gameplay.Gems.Commands
{
    public class UpgradeGemCmd : UserEditCmd<UpgradeGemCmd.Input, UpgradeGemCmd.Output>
    {
        public class Input
        {
            [Json("g")] public long[] GemIds;
        }

        public class Output
        {
            [Json("g")] public CachedList<SceneObject, long> Gems;
            [Json("p")] public Resources Price;
        }

        public UpgradeGemCmd(params long[] gemIds) {
            EventCategory = EventCategory.Gems;
            Init("UpgradeGem", new Input {GemIds = gemIds});
        }

        private SceneObject[] _oldGems;
        /// <summary>
        /// Created by PreEdit; Undo removes exactly this object.
        /// </summary>
        private SceneObject _newGem;

        protected override void Validate(UserReadContext user, Input input) {
            if (input.GemIds == null || input.GemIds.Length != 2)
                throw new ClientLogicException(ErrorCode.Gem_IncorrectGemsCountForUpgrade, "Gems count to upgrade is incorrect");

            if (!user.Gem.HasData || user.Gem.Gems == null || user.Gem.Gems.Count == 0) {
                throw new ClientLogicException(ErrorCode.Gem_UserDoesntHaveGems, "User doesn't have gems");
            }

            SceneObject gem = user.Gem.Get(input.GemIds[0]);
            if (gem == null)
                throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Can't find gem");

            SceneObjectType gemType = StaticData.GetObjectType(gem.TypeId);

            // Filled here rather than in PreEdit, in the same order as GemIds.
            _oldGems = new SceneObject[input.GemIds.Length];
            _oldGems[0] = gem;

            // Levels run up to LevelInfos.Length + 1: with four level infos, a level 5 gem is
            // refused.
            if (gem.Level >= gemType.GemInfo.LevelInfos.Length + 1)
                throw new ClientLogicException(ErrorCode.Gem_GemIsAlreadyOfMaxLevel, "Gem is already of max level");

            // An id passed twice is refused, so the gem is not compared with itself.
            for (int i = 1; i < input.GemIds.Length; i++)
            {
                SceneObject g = user.Gem.Get(input.GemIds[i]);
                if (g == null)
                    throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Can't find gem");

                // Levels are compared on ConstructionInfo.Level, the same field PreEdit sets on
                // the new gem.
                if (System.Array.IndexOf(input.GemIds, input.GemIds[i]) < i || g.TypeId != gem.TypeId || g.ConstructionInfo.Level != gem.ConstructionInfo.Level)
                    throw new ClientLogicException(ErrorCode.Gem_IncostintentGemsTypeOrLevel, "Gems to upgrade are of different types or levels");
                _oldGems[i] = g;
            }

            SceneObject gemLabObj = user.Sector.GetBuildingByType(151);
            if (gemLabObj == null)
                throw new ClientLogicException(ErrorCode.Gem_GemLabIsNotAppropriateLevel,
                    "Gem lab is not appropriate level for crafting such gem");
            var gemCraftLimit = gemLabObj.Type.BuildingInfo.GetLevelInfo(gemLabObj.Level).GemCraftLevelLimit;
            // The cap applies to the resulting level: with a cap of 3, two level 3 gems are
            // refused because the result would be 4, while ActivateGemCmd would accept a level 3
            // gem under the same cap.
            if (gemCraftLimit != null && gem.Level + 1 > gemCraftLimit.Value)
                throw new ClientLogicException(ErrorCode.Gem_GemLabIsNotAppropriateLevel,
                    "Gem lab is not appropriate level for crafting such gem");
        }

        protected override void PreEdit(UserEditContext user, Input input) {
            // The new gem takes the next object id and only the type and level of the first old
            // gem; its slot data starts empty.
            _newGem = new SceneObject()
            {
                Id = user.Gem.IncrementNextObjectId(),
                TypeId = _oldGems[0].TypeId,
                GemInfo = new GemObjInfo(),
                ConstructionInfo = new ConstructionObjInfo { Level = _oldGems[0].ConstructionInfo.Level+ 1},
            };
            user.Gem.Gems.RemoveAll(g => input.GemIds.Contains(g.Id));
            user.Gem.Gems.Add(_newGem);
            user.Gem.OnChanged.Enqueue();     
        }

        protected override void Edit(UserEditContext user, Input input, Output output) {
            user.Gem.UpdateGems(output.Gems);
            if (output.Price != null)
                user.Resources.Substract(output.Price);
        }

        protected override bool Undo(UserEditContext user, Input input) {
            user.Gem.Gems.Remove(_newGem);
            // The old gems are appended, so their original positions in the list are not kept.
            user.Gem.Gems.AddRange(_oldGems);
            user.Gem.OnChanged.Enqueue();
            return false;
        }
    }
}
