/*
 * Merges the gems in the Gems list in pairs of the same type and level into gems one level higher,
 * repeating level by level up to the cap from the building of type 151. PreEdit snapshots the gem
 * list, performs the merges and signals the change. Undo puts the snapshot back through
 * UpdateGems. Edit replaces the gems with those in the Output and subtracts its Price when one is
 * given.
 */
using Assets.Model.Common.Analytics;
using System.Collections.Generic;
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
using Assets.Serialization;
using System.Linq;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Gems.Commands
{
    public class UpgradeAllGemsCmd : UserEditCmd<UpgradeAllGemsCmd.Output>
    {
        public class Output
        {
            [Json("g")] public List<SceneObject> Gems;
            [Json("p")] public Resources Price;
        }

        /// <summary>
        /// Holds the entries of Gems as they were before PreEdit merged any, for Undo.
        /// </summary>
        private readonly List<SceneObject> _oldGems;

        public UpgradeAllGemsCmd() {
            EventCategory = EventCategory.Gems;
            Init("UpgradeAllGems");
            _oldGems = new List<SceneObject>();
        }

        protected override void Validate(UserReadContext user) {
            if (!user.Gem.HasData || user.Gem.Gems == null || user.Gem.Gems.Count == 0) {
                throw new ClientLogicException(ErrorCode.Gem_UserDoesntHaveGems, "User doesn't have gems");
            }
        }

        protected override void PreEdit(UserEditContext user) {
            _oldGems.AddRange(user.Gem.Gems);
            // A missing lab gives a null limit, so nothing is merged.
            SceneObject gemLabObj = user.Sector.GetBuildingByType(151);
            var gemCraftLimit = gemLabObj?.Type.BuildingInfo.GetLevelInfo(gemLabObj.Level).GemCraftLevelLimit;

            int maxLevel = 1; //At start we want to upgrade all gems lvl 1 to gems lvl 2
            // Each pass merges gems of level maxLevel into maxLevel + 1, so the highest level
            // created equals the cap. For example, with a cap of 3 and five level 1 gems of one
            // type, the first pass makes two level 2 gems and leaves one level 1 gem, the second
            // pass merges those two into one level 3 gem, and then the loop stops.
            while (gemCraftLimit != null && maxLevel < gemCraftLimit.Value)
            {
                // Grouping is redone on each pass so that gems made in the previous pass take
                // part.
                var gemsPerLevel = user.Gem.Gems.GroupBy(g => g.TypeId).ToList();
                foreach (var group in gemsPerLevel)
                {
                    int currentLevel = maxLevel;
                    List<SceneObject> levelGemsOfType = group.Where(g => g.Level == currentLevel).ToList();
                    

                    // Pairs are taken in list order; with an odd count, the last gem is left
                    // unmerged.
                    for (int i = 0; i+1 < levelGemsOfType.Count; i+=2)
                    {
                        var first = levelGemsOfType[i];
                        var second = levelGemsOfType[i + 1];

                        var newObj = new SceneObject()
                        {
                            Id = user.Gem.IncrementNextObjectId(),
                            TypeId=group.Key,
                            GemInfo = new GemObjInfo(),
                            ConstructionInfo = new ConstructionObjInfo { Level = maxLevel + 1},
                        };

                        user.Gem.Gems.Add(newObj);
                        user.Gem.Gems.RemoveAll(g => g.Id == first.Id || g.Id == second.Id);
                    }
                }
                ++maxLevel;
            }
            user.Gem.OnChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, Output output) {
            user.Gem.UpdateGems(output.Gems);
            if (output.Price != null)
                user.Resources.Substract(output.Price);
        }

        protected override void Undo(UserEditContext user) {
            user.Gem.UpdateGems(_oldGems);
            return;
        }
    }
}
