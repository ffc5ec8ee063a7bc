/*
 * Turns a building type and level into one display bonus. The bonus is a localized label plus
 * either a text value with optional trailing text, or a resource bundle. GetBonus reads that
 * level's BuildingLevelInfo and tests its fields in a fixed priority order, returning on the first
 * branch that matches, so a level carrying several kinds of bonus shows only the earliest one.
 * Some branches are also taken because of the type's id, even when the matching field is empty or
 * zero. When there is no building info, the level is 0 or above the level count, or no branch
 * matches, an empty bonus comes back.
 */
namespace Assets.Model.Gameplay.Common
{
    using System;
    using System.Linq;

    using Assets.Model.Common.Localization;
    using Assets.Model.Common.Misc;
    using Assets.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Model.Gameplay.Static;

    using UnityEngine;

    public class BuildingBonus
    {
        /// <summary>
        /// Localized label of the bonus; it stays null on an empty bonus.
        /// </summary>
        public string Name;
        /// <summary>
        /// Formatted number shown after the label, such as "+20%"; branches that report a Resources
        /// bundle instead leave it null.
        /// </summary>
        public string Value;
        /// <summary>
        /// Extra text shown after the value, set only for caravan speed (the absolute speed in
        /// parentheses) and for mining acceleration ("%").
        /// </summary>
        public string PostValue;
        /// <summary>
        /// Defaults to the shared Resources.Zero instance, so every bonus that does not set its own
        /// bundle points at that one mutable object, and it must not be changed in place.
        /// </summary>
        public Resources Resources = Resources.Zero;

        /// <summary>
        /// Levels are treated as 1-based: a level equal to LevelInfos.Length is accepted and is the
        /// top one, which the syndicate branch below relies on.
        /// </summary>
        public static BuildingBonus GetBonus(SceneObjectType type, int level)
        {
            var info = type.BuildingInfo;
            if (info == null || info.LevelInfos.Length < level || level == 0)
            {
                return new BuildingBonus();
            }

            var lInfo = info.GetLevelInfo<BuildingLevelInfo>(level);
            var resources = lInfo.Resources;
            var storageLimit = lInfo.StorageLimit;
            var miningAcceleration = lInfo.MiningAcceleration;
            // Any nonzero consumption percentage wins first, and the financial corporation type
            // takes this branch even at 0. A value of 14.6 is rounded to 15 and shown as "- 15%".
            if (Math.Abs(lInfo.ConsumptionBonusPercent) > double.Epsilon || type.Id == BuildingTypeId.BuildingIdFinancialCorporation)
            {
                return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-reducebuildingConsumptionSpeed"),
                        Value = 
                            string.Format("{0}{1}%", "- ", Mathf.RoundToInt((float)lInfo.ConsumptionBonusPercent))
                    };
            }

            // ReSharper disable once PossibleInvalidOperationException
            if (lInfo.BuildingAcceleration.HasValue || type.Id == BuildingTypeId.BuildingIdSenate)
            {
                // The sign depends only on the UI language: English gets "-", any other language
                // gets "+".
                return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-buildingSpeed"),
                        Value = 
                            string.Format(
                                "{0}{1}%", Localizer.IsEnglish ? "-" : "+", lInfo.BuildingAcceleration)
                    };
            }

            // Because Resources defines no operator, != here compares references, so only the
            // shared MaxValue instance itself is excluded, not a bundle with equal values.
            if (resources != null && resources != Resources.MaxValue)
            {
                // Only money, uranium and titanite make this count as production; a bundle with
                // just gold or biochips falls through to the later branches.
                if (resources.Money > 0 || resources.Uranium > 0 || resources.Titanite > 0)
                {
                    return new BuildingBonus
                               {
                                   Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-produces"),
                                   Resources = resources
                               };
                }
            }

            if (lInfo.CaravanQuantity.HasValue)
            {
                return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-caravans"), 
                        Value = string.Format("{0} {1}", lInfo.CaravanQuantity, Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-items"))
                    };
            }

            // ReSharper disable once PossibleInvalidOperationException
            if (lInfo.CaravanCapacityPercent.HasValue)
            {
                return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-caravanCapacity"), 
                        Value = string.Format("+{0}%", lInfo.CaravanCapacityPercent)
                    };
            }

            // ReSharper disable once PossibleInvalidOperationException
            if (lInfo.CaravanSpeed.HasValue)
            {
                // The absolute speed is the base caravan speed scaled by the percentage and
                // multiplied by 60; with CaravanSpeed 20 and a base of 0.5 it gives 1.2 × 0.5 × 60
                // = 36.
                string postValue = string.Format(
                    "({0} {1})", ((100 + lInfo.CaravanSpeed) / 100.0 * StaticData.Current.CaravanSpeed) * 60, 
                    Localizer.Instance.Localize("forms-formUnitDescription_kmh"));
                return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-caravanSpeed"), 
                        Value = string.Format("+{0}%", lInfo.CaravanSpeed), 
                        PostValue = postValue
                    };
            }

            // ReSharper disable once PossibleInvalidOperationException
            if (lInfo.DefenceBonusPoints.HasValue)
            {
                return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-defence"), 
                        Value = string.Format("+{0}", lInfo.DefenceBonusPoints)
                    };
            }

            // ReSharper disable once PossibleInvalidOperationException
            if (lInfo.FreeLossesResurrectionPercent.HasValue)
            {
                return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-freeResurrectionInfo"), 
                        Value = string.Format("{0}%", lInfo.FreeLossesResurrectionPercent.Value)
                    };
            }

            // ReSharper disable once PossibleInvalidOperationException
            if (lInfo.DefenceIntelligencePoints.HasValue)
            {
                return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-defenceFromIntelligence"), 
                        Value = string.Format("+{0}", lInfo.DefenceIntelligencePoints)
                    };
            }

            // ReSharper disable once PossibleInvalidOperationException
            if (lInfo.NumberOfAllies.HasValue)
            {
                return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-alliesMax"),
                        Value = string.Format("+{0}", lInfo.NumberOfAllies)
                    };
            }

            // ReSharper disable once PossibleInvalidOperationException
            if (lInfo.MineRadarRadius.HasValue || type.Id == BuildingTypeId.BuildingIdIndustrialRadar)
            {
                return new BuildingBonus
                           {
                               Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-searchRedius"), 
                               Value =
                                   string.Format(
                                       "{0} {1}", lInfo.MineRadarRadius, Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-km"))
                           };
            }

            // Below the top level the value grows by 20 for each level above the first, so level 3
            // shows "+40%"; at the top level it shows one extra mine instead.
            if (type.Id == BuildingTypeId.BuildingIdIndustrialSyndicate) // mine
            {
                if (type.BuildingInfo.LevelInfos.Length != level)
                {
                    return new BuildingBonus
                               {
                                   Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-mineMax1"), 
                                   Value = string.Format("+{0}%", (level - 1) * 20)
                               };
                }

                return new BuildingBonus
                           {
                               Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-mineMax2"), 
                               Value =
                                   string.Format("+1 {0}", Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-mine"))
                           };
            }

            // bunker
            if (type.Id == BuildingTypeId.BuildingIdBunker)
            {
                // Shows the bunker's protected amounts rather than any production.
                return new BuildingBonus
                           {
                               Name = Localizer.Instance.Localize("forms_Bunker_resources_capacity"), 
                               Resources = lInfo.ProtectedResources
                           };
            }

            // ReSharper disable once PossibleInvalidOperationException
            if (lInfo.ResearchAcceleration.HasValue)
            {
                return new BuildingBonus
                           {
                               Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-researchSpeed"), 
                               Value = string.Format("+{0}%", lInfo.ResearchAcceleration)
                           };
            }

            // As above, the MaxValue test is by reference; IsEmpty also rejects a limit whose
            // fields sum to zero or less.
            if (storageLimit != null && storageLimit != Resources.MaxValue && !storageLimit.IsEmpty())
            {
                return new BuildingBonus
                           {
                               Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-containingCapacity"),
                               Resources = storageLimit
                           };
            }

            if (miningAcceleration != null && miningAcceleration != Resources.MaxValue)
            {
                if (miningAcceleration.Money > 0 || miningAcceleration.Uranium > 0 || miningAcceleration.Titanite > 0)
                {
                    // Fractions become percentages with gold left at 0, so a money acceleration of
                    // 0.25 is shown as 25 followed by the "%" PostValue; biochips and black
                    // crystals are not carried over.
                    var r = new Resources(
                        0, 
                        miningAcceleration.Money * 100, 
                        miningAcceleration.Uranium * 100, 
                        miningAcceleration.Titanite * 100);
                    return new BuildingBonus
                               {
                                   Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-bonus"), 
                                   PostValue = "%", 
                                   Resources = r
                               };
                }
            }

            // Reached only when the earlier production branch did not return, so the bundle shown
            // here may be null, may be MaxValue, or may lack positive money, uranium and titanite.
            if (type.Id == 800)
            {
                return new BuildingBonus
                           {
                               Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-bonus"), 
                               Resources = resources
                           };
            }

            // ReSharper disable once PossibleInvalidOperationException
            if (lInfo.TroopsAcceleration != null && lInfo.TroopsAcceleration.Count > 0)
            {
                // Only the first entry's value is shown, whatever the other entries hold.
                var first = lInfo.TroopsAcceleration.First();
                return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-troopsAcceleration"), 
                        Value = string.Format("{0}%", first.Value)
                    };
            }

            // ReSharper disable once PossibleInvalidOperationException
            if (lInfo.TroopsQueueHoursLimit != null && AotFixes.AotCount(lInfo.TroopsQueueHoursLimit) != 0)
            {
                var firstHours = lInfo.TroopsQueueHoursLimit.First();
                // The first entry's value is read as hours and passed to the shared date formatter
                // in its short mode.
                TimeSpan queueLimit = TimeSpan.FromHours(firstHours.Value);
                var queueLimitText = DateFormatHelper.GetDateTimeString(queueLimit, DateFormatModes.Short, false, true);
                return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-troopsQueue"), 
                        Value = queueLimitText
                    };
            }

            // No field matched, so the caller gets a bonus with null texts and the Resources.Zero
            // bundle.
            return new BuildingBonus();
        }
    }
}
