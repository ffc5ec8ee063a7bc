/*
 * Static helpers behind the gem screens. They build display rows from gem chests, removal items
 * and owned gems, pick and count gems for crafting, and give the sort keys for these lists. They
 * also check gem activation against the gem lab building's level data and produce localized bonus
 * text. Level limits come from StaticData through the shared GemLabTypeId. Every text comes from
 * Localizer.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.ViewModel.Base.Popups.ActivategemPopup;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class GemsHelper
    {
        /// <summary>
        /// Used both to find the player's building (user.Sector.GetBuildingByType) and to read
        /// static building data (StaticData.GetObjectType), so both lookups depend on this single
        /// id.
        /// </summary>
        private const int GemLabTypeId = 151;

        public enum FilterGemTroopsType
        {
            All,
            Attack,
            Deffence
        }

        /// <summary>
        /// All is -1 so that GetGemBonusTypes can skip it. The other members are numbered 0 to 4 in
        /// declaration order, and that order is the order in which GetGroupBonusesList yields rows.
        /// </summary>
        public enum GemBonusType
        {
            All = -1,
            Attack,
            DefenceInfantry,
            DefenceArmoured,
            DefenceArtillery,
            DefenceAerospace
        }

        /// <summary>
        /// One display row. Count accumulates over all sources merged into the row. Id stays 0 for
        /// chest and removal rows, and for gem rows it holds the id of the first gem seen with that
        /// type and level.
        /// </summary>
        public class GemVo
        {
            /// <summary>
            /// Объект
            /// </summary>
            public long Id;
            /// <summary>
            /// Тип объекта 
            /// </summary>
            public int TypeId;
            /// <summary>
            /// Уровень объекта
            /// </summary>
            public int Level;
            /// <summary>
            /// Количество
            /// </summary>
            public int Count;
            /// <summary>
            /// Тип трофея
            /// </summary>
            public Types Type;
        }

        /// <summary>
        /// Inclusive range check: 404 gives false, 405 and 411 give true, 412 gives false.
        /// </summary>
        public static bool IsGemChestBonus(int typeId)
        {
            return typeId >= 405 && typeId <= 411;
        }

        public static IEnumerable<GemVo> GetGemsVoList(UserReadContext user,
            IEnumerable<SceneObject> gems,
            Dictionary<int, BmiBox> chests, 
            Dictionary<int, BmiBox> removals = null)
        {
            // Chests, removals and gems are turned into rows in three separate calls. GemVo does
            // not override equality, so Union compares by reference and keeps every row, even when
            // a chest and a removal share a type id. A null removals dictionary adds nothing.
            return GetGemVoDic(user, chests).Union(GetGemVoDic(user, removals)).Union(GetGemVoDic(user, null, gems));
        }

        /// <summary>
        /// Merges rows by an int key. Box entries are keyed by their dictionary key, and gems by a
        /// key built from type and level. Each call in this class passes only one source, so gem
        /// keys never meet box keys.
        /// </summary>
        private static IEnumerable<GemVo> GetGemVoDic(UserReadContext user, Dictionary<int, BmiBox> dict = null, IEnumerable<SceneObject> gems = null)
        {
            var dictVo = new Dictionary<int, GemVo>();
            if (dict != null)
            {
                foreach (var kv in dict)
                {
                    var id = kv.Key;
                    var box = kv.Value;

                    GemVo vo;
                    if (!dictVo.TryGetValue(id, out vo))
                    {
                        var type = Types.GemChest;
                        // Ids 450–455 become removals. Every other id, 400–404 included, stays a
                        // chest.
                        if (id >= 400 && id <= 404)
                        {
                            type = Types.GemChest;
                        }
                        else if (id >= 450 && id <= 455)
                        {
                            type = Types.GemRemoval;
                        }
                        dictVo[id] = vo = new GemVo
                        {
                            Id = 0,
                            Level = 0,
                            TypeId = id,
                            Type = type
                        };
                    }
                    // Boxes add their count that is active at the user's normalized time, not a
                    // fixed count.
                    vo.Count += box.GetAciveCount(user.Normalization.Time);
                }
            }

            if (gems != null)
            {
                foreach (var gem in gems)
                {
                    // For example, type 12 at level 3 gives key 1203, so all gems of one type and
                    // level share one row. This holds only while Level stays below 100.
                    var id = gem.TypeId*100 + gem.Level;

                    GemVo vo;
                    if (!dictVo.TryGetValue(id, out vo))
                    {
                        dictVo[id] = vo = new GemVo
                        {
                            Id = gem.Id,
                            TypeId = gem.TypeId,
                            Level = gem.Level,
                            Type = Types.Gem
                        };
                    }
                    // Each gem adds one, so Count is the number of owned gems of that type and
                    // level.
                    vo.Count ++;
                }
            }
            return dictVo.Values;
        }

        public static int GetChestIconIndex(int typeId)
        {
            // Maps a chest type id to a zero-based icon index: 403 gives 3. Ids below 400 give
            // negative indices, because nothing checks the range.
            return typeId - 400;
        }

        public static int GetRemovalIconIndex(int typeId)
        {
            // Same mapping for removals: 452 gives 2.
            return typeId - 450;
        }

        /// <summary>
        /// Opens its own user read context, disposed by the using block, and collects at most two
        /// gems of the given type and level in the order of user.Gem.Gems. If fewer match, it
        /// returns what it found, possibly an empty list.
        /// </summary>
        public static List<SceneObject> GetGemIdsForCrafting(int typeId, int level)
        {
            var countGems = 0;
            var gemList = new List<SceneObject>();
            using (var user = AppModel.ReadUser())
            {
                foreach (var gem in user.Gem.Gems)
                {
                    // The limit is checked at the top of each pass. The method returns once two
                    // gems are held and another gem comes up, or after the loop ends.
                    if (countGems >= 2)
                    {
                        return gemList;
                    }

                    if (gem.TypeId == typeId && gem.Level == level)
                    {
                        gemList.Add(gem);
                        countGems++;
                    }
                }
            }

            return gemList;
        }

        /// <summary>
        /// Plain ascending integer comparison, shaped to be used as a Comparison delegate for
        /// sorting chest and removal type ids.
        /// </summary>
        public static int SortGemChestsRemovalsByTypeId(int chestTypeId, int chestTypeId2)
        {
            var source = chestTypeId;
            var other = chestTypeId2;
            if (source > other)
                return 1;
            return source < other ? -1 : 0;
        }

        /// <summary>
        /// Sorts ascending by the key from CalculateSValue, so smaller keys come first.
        /// </summary>
        public static int SortGemsByInfluenceType(SceneObject gem1, SceneObject gem2, int gemLevelHighest)
        {
            var source = CalculateSValue(gem1, gemLevelHighest);
            var other = CalculateSValue(gem2, gemLevelHighest);
            if (source > other)
                return 1;
            return source < other ? -1 : 0;
        }

        /// <summary>
        /// Builds a sort key from four parts: function (attack 1000, defence 2000), troop group
        /// (100s), a 5000 penalty for levels above gemLevelHighest, and 20 minus the level. For
        /// example, an attack gem for armoured troops at level 3 with highest 10 gives
        /// 1000+400+17=1417. A defence infantry gem at level 12 with highest 10 gives
        /// 2000+500+5000+8=7508.
        /// </summary>
        private static int CalculateSValue(SceneObject gem, int gemLevelHighest)
        {
            var key = 0;
            // Only the first affected type decides the group, and First throws if AffectedTypes is
            // empty.
            var affectedType = gem.Type.GemInfo.AffectedTypes.First();
            var groupId = StaticData.GetObjectType(affectedType).TroopsInfo.GroupId;
            // LevelInfos is indexed from zero while levels start at 1, so Level must be at least
            // 1.
            var gemBonus = gem.Type.GemInfo.LevelInfos[gem.Level - 1].Bonus;
            // Any positive attack bonus makes the gem an attack gem; zero or negative counts as
            // defence.
            var isAttack = gemBonus.AttackBonus > 0.0;
            if (isAttack)
            {
                // Атака раньше защиты
                key = key + 1000;
            }
            else
            {
                // защита
                key = key + 2000;
            }
            // Groups not listed here add nothing, so those gems sort before the listed groups
            // within the same function.
            if (groupId == TroopsGroupId.Aerospace)
            {
                // авиация 
                key = key + 200;
            }
            else if (groupId == TroopsGroupId.Artillery)
            {
                // арта
                key = key + 300;
            }
            else if (groupId == TroopsGroupId.Armoured)
            {
                // броня
                key = key + 400;
            }
            else if (groupId == TroopsGroupId.Infantry)
            {
                // пехота
                key = key + 500;
            }
            // Any key without this penalty is at most 2000+500+19=2519, so penalized gems always
            // sort after the others.
            if (gem.Level > gemLevelHighest)
            {
                // отключенные гемы всегда вниз
                key = key + 5000;
            }
            // внутри более низшие в начале
            key += 20 - gem.Level;
            return key;
        }

        public static string GetRemovalTitle(int typeId)
        {
            // Each extractor and its Bonus variant share one title. Any other id gives an empty
            // string.
            switch ((BlackMarketItemId) typeId)
            {
                case BlackMarketItemId.GemExtractorLvl1To4:
                case BlackMarketItemId.GemExtractorLvl1To4Bonus:
                    return Localizer.Instance.Localize("controls-trophyItem-gemRemoval4lvl");
                case BlackMarketItemId.GemExtractorLvl1To8:
                case BlackMarketItemId.GemExtractorLvl1To8Bonus:
                    return Localizer.Instance.Localize("controls-trophyItem-gemRemoval8lvl");
                case BlackMarketItemId.GemExtractorLvl1To12:
                case BlackMarketItemId.GemExtractorLvl1To12Bonus:
                    return Localizer.Instance.Localize("controls-trophyItem-gemRemoval12lvl");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Counts possible crafting pairs: for each level from 1 up to, but not including, the gem
        /// lab's GemCraftLevelLimit, it adds floor(count/2) per gem type. For example, with a limit
        /// of 4, three level-1 gems and two level-2 gems of one type give 1+1=2. A null limit gives
        /// 0.
        /// </summary>
        public static int GetGemsCraftPairCount(UserReadContext user, List<SceneObject> gems)
        {
            var count = 0;
            var gemLab = user.Sector.GetBuildingByType(GemLabTypeId);
            var buildingLevelInfo = gemLab.Type.BuildingInfo.GetLevelInfo(gemLab.Level);
            var gemCraftLevelLimit = buildingLevelInfo.GemCraftLevelLimit;

            var currentLevel = 1;
            while (gemCraftLevelLimit.HasValue && currentLevel < gemCraftLevelLimit.Value)
            {
                // The grouping is rebuilt on every level pass; only gems of currentLevel are
                // counted within each type.
                foreach (var grp in gems.GroupBy(g => g.TypeId).ToList())
                {
                    count += grp.Count(g => g.Level == currentLevel)/2;
                }
                currentLevel++;
            }
            return count;
        }

        public static bool GetGemActivationState(int gemLabLevel, int level)
        {
            // True only when the lab level's data defines a limit and the gem level does not
            // exceed it.
            var activationAllowed = CheckActivationAvailability(gemLabLevel, level);
            return activationAllowed;
        }

        public static string GetActivationInfoText(bool activationAllowed, int buldingLevel)
        {
            // The building level goes in as a format argument only for the message shown when
            // activation is not allowed.
            return !activationAllowed
                ? Localizer.Instance.Localize("popups-gems-activationGemPopup-attentionArticle-gemHighLevel",
                    buldingLevel)
                : Localizer.Instance.Localize("popups-gems-activationGemPopup-attentionArticle");
        }

        public static string GetButtonText(bool activationAllowed)
        {
            return !activationAllowed
                ? Localizer.Instance.Localize("popups-gems-activationGemPopup-buttonUpdateBuildingLabel")
                : Localizer.Instance.Localize("forms-gems-activationGemsControl-buttonActivateLabel");
        }

        /// <summary>
        /// Reads static data for the given lab level, not the user's building. The check is
        /// inclusive here (level &lt;= limit), while GetGemsCraftPairCount stops below the limit. A
        /// missing limit means not allowed.
        /// </summary>
        private static bool CheckActivationAvailability(int gemLabLevel, int level)
        {
            var gemLabType = StaticData.GetObjectType(GemLabTypeId);
            var gemCraftLevelLimit = gemLabType.BuildingInfo.GetLevelInfo(gemLabLevel).GemCraftLevelLimit;
            return gemCraftLevelLimit.HasValue && level <= gemCraftLevelLimit.Value;
        }

        /// <summary>
        /// Scans lab levels from the current one up to LevelInfos.Length and returns the first
        /// level whose limit is missing or at least gemLevel. For example, from level 3, with
        /// limits of 6 at level 4 and 8 at level 5, a level-7 gem gives 5. If no level qualifies,
        /// the current level comes back unchanged.
        /// </summary>
        public static int GetRequiredGemLabLevel(int gemLabLevel, int gemLevel)
        {
            var gemLabType = StaticData.GetObjectType(GemLabTypeId);
            var levelInfosCount = gemLabType.BuildingInfo.LevelInfos.Length;
            for (var newBuildingLevel = gemLabLevel; newBuildingLevel <= levelInfosCount; newBuildingLevel++)
            {
                var levelInfo = gemLabType.BuildingInfo.GetLevelInfo(newBuildingLevel);
                var gemCraftLevelLimit = levelInfo.GemCraftLevelLimit;
                // A level with no limit counts as enough here, unlike CheckActivationAvailability,
                // where a missing limit means not allowed.
                if (gemCraftLevelLimit.HasValue && gemLevel > gemCraftLevelLimit)
                {
                    continue;
                }

                gemLabLevel = newBuildingLevel;
                break;
            }
            return gemLabLevel;
        }

        /// <summary>
        /// Yields every bonus type except All, in ascending numeric order, so Attack comes first
        /// and the four defence types follow.
        /// </summary>
        private static IEnumerable<GemBonusType> GetGemBonusTypes()
        {
            foreach (var type in Enum.GetValues(typeof(GemBonusType)))
            {
                if ((int) type >= 0)
                {
                    yield return (GemBonusType) type;
                }
            }
        }

        /// <summary>
        /// Both outputs start empty. A null bonus, the All type, or a bonus whose chosen field is
        /// zero within double.Epsilon gives false. Negative values still pass, because the test
        /// uses Math.Abs. The return value depends only on whether a value string was set.
        /// </summary>
        private static bool GetGemBonusText(GemBonus bonus, GemBonusType bonusType,
            out string bonusValue, out string text)
        {
            bonusValue = string.Empty;
            text = string.Empty;
            if (bonus == null)
            {
                return false;
            }

            var type = bonusType;
            switch (type)
            {
                case GemBonusType.Attack:
                    if (Math.Abs(bonus.AttackBonus) > double.Epsilon)
                    {
                        bonusValue = Localizer.Instance.Localize(
                            "popups-gems-activationGemPopup-gemBonus-value", bonus.AttackBonus);
                        text = Localizer.Instance.Localize(
                            "popups-gems-activationGemPopup-gemBonus-attackBonus");
                    }
                    break;
                case GemBonusType.DefenceInfantry:
                    if (Math.Abs(bonus.DefenceInfantryBonus) > double.Epsilon)
                    {
                        bonusValue = Localizer.Instance.Localize(
                            "popups-gems-activationGemPopup-gemBonus-value", bonus.DefenceInfantryBonus);
                        text = Localizer.Instance.Localize(
                            "popups-gems-activationGemPopup-gemBonus-defenceInfantryBonus");
                    }
                    break;
                case GemBonusType.DefenceArmoured:
                    if (Math.Abs(bonus.DefenceArmouredBonus) > double.Epsilon)
                    {
                        bonusValue = Localizer.Instance.Localize(
                            "popups-gems-activationGemPopup-gemBonus-value", bonus.DefenceArmouredBonus);
                        text = Localizer.Instance.Localize(
                            "popups-gems-activationGemPopup-gemBonus-defenceArmouredBonus");
                    }
                    break;
                case GemBonusType.DefenceArtillery:
                    if (Math.Abs(bonus.DefenceArtilleryBonus) > double.Epsilon)
                    {
                        bonusValue = Localizer.Instance.Localize(
                            "popups-gems-activationGemPopup-gemBonus-value", bonus.DefenceArtilleryBonus);
                        text = Localizer.Instance.Localize(
                            "popups-gems-activationGemPopup-gemBonus-defenceArtilleryBonus");
                    }
                    break;
                case GemBonusType.DefenceAerospace:
                    if (Math.Abs(bonus.DefenceAerospaceBonus) > double.Epsilon)
                    {
                        bonusValue = Localizer.Instance.Localize(
                            "popups-gems-activationGemPopup-gemBonus-value", bonus.DefenceAerospaceBonus);
                        text = Localizer.Instance.Localize(
                            "popups-gems-activationGemPopup-gemBonus-defenceAerospaceBonus");
                    }
                    break;
            }
            return !string.IsNullOrEmpty(bonusValue);
        }

        /// <summary>
        /// Returns the first non-zero field, checked in the order attack, infantry, armoured,
        /// artillery, aerospace, or null when all are zero. Unlike GetGemBonusText, there is no
        /// null check on bonus.
        /// </summary>
        public static GemBonusType? GetGemBonusType(GemBonus bonus)
        {
            if (Math.Abs(bonus.AttackBonus) > double.Epsilon)
            {
                return GemBonusType.Attack;
            }
            if (Math.Abs(bonus.DefenceInfantryBonus) > double.Epsilon)
            {
                return GemBonusType.DefenceInfantry;
            }
            if (Math.Abs(bonus.DefenceArmouredBonus) > double.Epsilon)
            {
                return GemBonusType.DefenceArmoured;
            }
            if (Math.Abs(bonus.DefenceArtilleryBonus) > double.Epsilon)
            {
                return GemBonusType.DefenceArtillery;
            }
            if (Math.Abs(bonus.DefenceAerospaceBonus) > double.Epsilon)
            {
                return GemBonusType.DefenceAerospace;
            }
            return null;
        }

        /// <summary>
        /// A null input gives null, not an empty list. Otherwise the result holds distinct troop
        /// group ids in first-seen order. Type ids with no static type or no TroopsInfo are
        /// skipped. The duplicate check is a linear Contains.
        /// </summary>
        public static List<int> GetAffectedTroopGroupsList(IEnumerable<int> affectedTypes)
        {
            if (affectedTypes == null)
            {
                return null;
            }
            var groups = new List<int>();
            foreach (var typeId in affectedTypes)
            {
                var unitTypeInfo = StaticData.GetObjectType(typeId);
                if (unitTypeInfo == null || unitTypeInfo.TroopsInfo == null)
                {
                    continue;
                }
                if (groups.Contains((int) unitTypeInfo.TroopsInfo.GroupId))
                {
                    continue;
                }
                groups.Add((int) unitTypeInfo.TroopsInfo.GroupId);
            }
            return groups;
        }

        public static string GetAffectedTypesString(IEnumerable<int> affectedGroups)
        {
            if (affectedGroups == null)
            {
                return string.Empty;
            }
            var groups = string.Empty;
            foreach (var v in affectedGroups)
            {
                // Each pass replaces the previous value, so the result is the localized title of
                // the last group only. A null or empty input gives an empty string.
                groups = Localizer.Instance.Localize(TroopsLocalizationHelper.GetTroopsGroupIdTitle((TroopsGroupId)v));
            }
            return groups;
        }

        public static string GetAffectedFunctionString(GemBonus bonus)
        {
            // Uses the same test as CalculateSValue: a positive attack bonus means attacking,
            // anything else means defence.
            var result = bonus.AttackBonus > 0.0
                ? TroopsKindId.Attacking
                : TroopsKindId.Defence;
            return TroopsTypeInfoHelper.GetUnitKind(result);
        }

        /// <summary>
        /// Lazy: nothing is localized until the caller enumerates. It yields one state per bonus
        /// type whose GetGemBonusText succeeds, so a null bonus yields nothing. The label is
        /// blanked when showText is false, but the value is always filled.
        /// </summary>
        public static IEnumerable<GemBonusItemContext.State> GetGroupBonusesList(GemBonus bonus, bool showText)
        {
            foreach (var group in GetGemBonusTypes())
            {
                string bonusValue;
                string text;
                if (GetGemBonusText(bonus, group, out bonusValue, out text))
                {
                    yield return new GemBonusItemContext.State
                    {
                        BonusType = @group,
                        Value = bonusValue,
                        Text = showText ? text : string.Empty,
                        Bonuses = bonus
                    };
                }
            }
        }

        /// <summary>
        /// Formats "label: +value", with the plus sign written literally before the localized
        /// value. Attack uses the attacking troops-kind label, and the defence types use group or
        /// order labels. All, or any other value, gives an empty string.
        /// </summary>
        public static string GetBonusTroopsTypeInfluence(GemBonusType bonusType, GemBonus bonuses)
        {
            switch (bonusType)
            {
                case GemBonusType.Attack:
                    return string.Format("{0}: +{1}",
                        Localizer.Instance.Localize("forms-unitInfo-troopsKindAttacking"),
                        Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value",
                            bonuses.AttackBonus));

                case GemBonusType.DefenceInfantry:
                    return string.Format("{0}: +{1}",
                        Localizer.Instance.Localize("forms-common-troopsGroupIdInfantry"),
                        Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value",
                            bonuses.DefenceInfantryBonus));

                case GemBonusType.DefenceArmoured:
                    return string.Format("{0}: +{1}",
                        Localizer.Instance.Localize("forms-common-troopsOrderIdArmoured"),
                        Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value",
                            bonuses.DefenceArmouredBonus));

                case GemBonusType.DefenceArtillery:
                    return string.Format("{0}: +{1}",
                        Localizer.Instance.Localize("forms-common-troopsOrderIdArtillery"),
                        Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value",
                            bonuses.DefenceArtilleryBonus));

                case GemBonusType.DefenceAerospace:
                    return string.Format("{0}: +{1}",
                        Localizer.Instance.Localize("forms-common-troopsOrderIdAerospace"),
                        Localizer.Instance.Localize("popups-gems-activationGemPopup-gemBonus-value",
                            bonuses.DefenceAerospaceBonus));
            }
            return string.Empty;
        }
    }
}
