/*
 * Turns a user's gems, gem chests and gem-removal items into grouped display records, maps their
 * type ids to icon indices, picks gems for crafting and chest ids for a level, and ranks gems for
 * sorting. GetGemsVoList merges each source through GetGemVoDic, which folds duplicates into one
 * GemVo and counts them. GetGemIdsForCrafting reads the current user through AppModel.ReadUser
 * inside a using block. SortGemsByInfluenceType ranks gems by a score from CalculateSValue, and
 * both sort helpers return -1, 0 or 1.
 */
namespace Assets.Model.Base.Common.Misc
{
    using System.Collections.Generic;
    using System.Linq;
    using Assets.Dependencies.Service;
    using Assets.Dependencies.Unity.Managers;
    using Assets.Dependencies.Utility;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Gameplay.Common.SceneObjects;
    using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
    using Assets.Model.Base.Gameplay.Static;

    public static class GemsHelper
    {
        public enum GemType
        {
            None,
            InfantryAttack,
            InfantryDefence,
            ArmouredAttack,
            ArmouredDefence,
            ArtilleryAttack,
            ArtilleryDefence,
            AerospaceAttack,
            AerospaceDefence,
        }

        public enum FilterGemTroopsType
        {
            All,
            Attack,
            Deffence
        }

        /// <summary>
        /// Subtracted from a gem TypeId to get its GemType, so TypeId 3003 becomes 3,
        /// ArmouredAttack.
        /// </summary>
        private const int GemTypeIdDiff = 3000;

        /// <summary>
        /// One grouped entry: Id is taken from the first item that created it, and Count is how
        /// many items were merged into it.
        /// </summary>
        public class GemVo
        {
            public long Id;
            public int TypeId;
            public int Level;
            public int Count;
            public GemActivationState ActivationState;
            public Types Type;
        }

        /// <summary>
        /// Inclusive range, so 405 and 411 both count as bonus chests.
        /// </summary>
        public static bool IsGemChestBonus(int typeId)
        {
            return typeId >= 405 && typeId <= 411;
        }

        public static List<GemVo> GetGemsVoList(List<SceneObject> gems, List<UserBlackMarketItem> chests, List<UserBlackMarketItem> removals = null, List<UserBlackMarketItem> chestsBonus = null)
        {
            // Records are appended in group order: chests first, then removals, then gems; a null
            // list adds nothing because GetGemVoDic skips it.
            var result = GetGemVoDic(chests).Select(chVo => chVo.Value).ToList();
            result.AddRange(GetGemVoDic(removals).Select(rmVo => rmVo.Value));
            result.AddRange(GetGemVoDic(null, gems).Select(gVo => gVo.Value));

            return result;
        }

        /// <summary>
        /// Market items are grouped by TypeId alone; gems are grouped by type and level together,
        /// so the same gem type at two levels gives two entries.
        /// </summary>
        private static Dictionary<long, GemVo> GetGemVoDic(IEnumerable<UserBlackMarketItem> list = null, IEnumerable<SceneObject> gems = null)
        {
            var dic = new Dictionary<long, GemVo>();

            if (list != null)
            {
                foreach (var chestVo in list)
                {
                    int key = (int)chestVo.TypeId;
                    GemVo gemVo;

                    if (!dic.TryGetValue(key, out gemVo))
                    {
                        // Ids outside 400–404 and 450–455, such as bonus chests 405–411, keep the
                        // GemChest default.
                        Types type = Types.GemChest;

                        if ((int)chestVo.TypeId >= 400 && (int)chestVo.TypeId <= 404) type = Types.GemChest;
                        else if ((int)chestVo.TypeId >= 450 && (int)chestVo.TypeId <= 455) type = Types.GemRemoval;

                        gemVo = new GemVo
                                    {
                                        Id = chestVo.Id,
                                        TypeId = key,
                                        Type = type,
                                    };
                        dic[key] = gemVo;
                    }

                    // Incremented for every item, including the one that created the entry, so a
                    // new entry ends with Count 1.
                    gemVo.Count++;
                }
            }

            if (gems != null)
            {                
                foreach (var gemVo in gems)
                {
                    // Packs type and level into one key, e.g. TypeId 3001 at level 4 gives 300104.
                    var key = gemVo.TypeId * 100 + gemVo.Level;
                    GemVo gemListVo;

                    if (!dic.TryGetValue(key, out gemListVo))
                    {
                        gemListVo = new GemVo
                                        {
                                            Id = gemVo.Id,
                                            TypeId = gemVo.TypeId,
                                            Level = gemVo.Level,
                                            Type = Types.Gem
                                        };
                        dic[key] = gemListVo;
                    }

                    gemListVo.Count++;
                }
            }

            return dic;
        }

        /// <summary>
        /// Icons are laid out in blocks of 12 per gem type, in GemType order, with a 1-based level.
        /// TypeId 3004 (ArmouredDefence) at level 2 gives 3 * 12 + 1 = 37. None or an unknown type
        /// falls through and returns 0.
        /// </summary>
        public static int GetGemIconIndex(int typeId, int level)
        {
            var result = 0;
            var levelIndex = level - 1;
            var type = (GemType)(typeId - GemTypeIdDiff);
            var resultType = (int)type - 1;

            switch (type)
            {
                case GemType.InfantryAttack:
                    result = levelIndex;
                    break;

                case GemType.InfantryDefence:
                    // Same value the general formula gives, since resultType is 1 here.
                    result = 12 + levelIndex;
                    break;

                case GemType.ArmouredAttack:
                    result = resultType * 12 + levelIndex;
                    break;

                case GemType.ArmouredDefence:
                    result = resultType * 12 + levelIndex;
                    break;

                case GemType.ArtilleryAttack:
                    result = resultType * 12 + levelIndex;
                    break;

                case GemType.ArtilleryDefence:
                    result = resultType * 12 + levelIndex;
                    break;

                case GemType.AerospaceAttack:
                    result = resultType * 12 + levelIndex;
                    break;

                case GemType.AerospaceDefence:
                    result = resultType * 12 + levelIndex;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Chest ids start at 400, so 402 maps to icon 2.
        /// </summary>
        public static int GetChestIconIndex(int typeId)
        {
            var result = typeId - 400;
            return result;
        }

        /// <summary>
        /// Removal ids start at 450, so 453 maps to icon 3.
        /// </summary>
        public static int GetRemovalIconIndex(int typeId)
        {
            var result = typeId - 450;
            return result;
        }

        /// <summary>
        /// Returns at most two of the user's gems matching both type and level, in the user's gem
        /// order. If fewer match, the shorter list is returned.
        /// </summary>
        public static List<SceneObject> GetGemIdsForCrafting(int typeId, int level)
        {
            var countGems = 0;
            var result = new List<SceneObject>();

            using (var readUser = AppModel.ReadUser())
            {
                foreach (var gem in readUser.Gem.Gems)
                {
                    // Checked before the next gem is examined, so the loop ends right after the
                    // second match; the using block still disposes the read handle on this early
                    // return.
                    if (countGems >= 2)
                    {
                        return result;
                    }

                    if (gem.TypeId == typeId && gem.Level == level)
                    {
                        result.Add(gem);
                        countGems++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A ranged chest is listed for each level it covers, so level 2 gets Lvl2 and Lvl2To4,
        /// while level 4 gets only Lvl2To4. Levels outside 1–5 give an empty list.
        /// </summary>
        public static List<int> GetProperChest(int level)
        {
            var result = new List<int>();

            switch (level)
            {
                case 1:
                    ListSpecExtensions.Add(result, BlackMarketItemId.Gem2ChestsLvl1);
                    break;
                case 2:
                    ListSpecExtensions.Add(result, BlackMarketItemId.Gem2ChestsLvl2);
                    ListSpecExtensions.Add(result, BlackMarketItemId.Gem2ChestsLvl2To4);
                    break;
                case 3:
                    ListSpecExtensions.Add(result, BlackMarketItemId.Gem2ChestsLvl3);
                    ListSpecExtensions.Add(result, BlackMarketItemId.Gem2ChestsLvl3To5);
                    break;
                case 4:
                    ListSpecExtensions.Add(result, BlackMarketItemId.Gem2ChestsLvl2To4);
                    break;
                case 5:
                    ListSpecExtensions.Add(result, BlackMarketItemId.Gem2ChestsLvl3To5);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Orders items ascending by their BlackMarketItemId value.
        /// </summary>
        public static int SortGemChestsRemovalsByTypeId(UserBlackMarketItem chest1, UserBlackMarketItem chest2)
        {
            BlackMarketItemId typeId1 = chest1.TypeId;
            BlackMarketItemId typeId2 = chest2.TypeId;

            if (typeId1 > typeId2) return 1;
            if (typeId1 < typeId2) return -1;
            return 0;
        }

        /// <summary>
        /// Ascending by score, so attack gems come before defence gems, and gems above
        /// gemLevelHighest come last.
        /// </summary>
        public static int SortGemsByInfluenceType(SceneObject gem1, SceneObject gem2, int gemLevelHighest)
        {
            int gem1CompareValue = CalculateSValue(gem1, gemLevelHighest);
            int gem2CompareValue = CalculateSValue(gem2, gemLevelHighest);

            if (gem1CompareValue > gem2CompareValue) return 1;
            if (gem1CompareValue < gem2CompareValue) return -1;
            return 0;
        }

        /// <summary>
        /// Score tiers: 1000 for attack or 2000 otherwise; +200 Aerospace, +300 Artillery, +400
        /// Armoured, +500 Infantry, +0 for other groups; +5000 above gemLevelHighest; plus 20 minus
        /// level. An Infantry attack gem at level 3 with highest 5 scores 1000 + 500 + 17 = 1517.
        /// </summary>
        private static int CalculateSValue(SceneObject gem, int gemLevelHighest)
        {
            int sValue = 0;

            // Only the first affected troop type decides the group; First throws if AffectedTypes
            // is empty.
            int troopsInfoType = gem.Type.GemInfo.AffectedTypes.First();
            var affectedGroupId = StaticData.GetObjectType(troopsInfoType).TroopsInfo.GroupId;
            // LevelInfos is indexed from zero, so Level is treated as 1-based.
            var bonusType = gem.Type.GemInfo.LevelInfos[gem.Level - 1].Bonus;
            // A bonus whose AttackBonus is zero or negative is scored as defence.
            var isAttackBonus = bonusType.AttackBonus > 0;

            if (isAttackBonus)
            {
                sValue += 1000;
            }
            else
            {
                sValue += 2000;
            }

            if (affectedGroupId == Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Aerospace)
            {
                sValue += 200;
            }
            else if (affectedGroupId == Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Artillery)
            {
                sValue += 300;
            }
            else if (affectedGroupId == Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Armoured)
            {
                sValue += 400;
            }
            else if (affectedGroupId == Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Infantry)
            {
                sValue += 500;
            }

            if (gem.Level > gemLevelHighest)
            {
                sValue += 5000;
            }

            // Higher levels give lower scores, so within the same tier higher-level gems sort
            // first.
            sValue += 20 - gem.Level;

            return sValue;
        }
    }
}
