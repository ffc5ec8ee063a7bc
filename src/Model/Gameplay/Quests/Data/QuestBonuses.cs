/*
 * Describes a reward bundle: resources, drawing parts, troops, experience, skill and VIP points,
 * artifacts, sector skins, black market items, workers and non-item bonuses. It also holds
 * settings that scale the bundle by how many items a user collected. Merge, ScaleByCount and
 * ScaleMinMax all start from Clone. ScaleMinMax takes the full amount from GetMaxBonusValue and
 * interpolates an amount between MinBonusValue and that figure across the collected-count range.
 * It then hands the amount to ScaleByCount, which writes that one number into every positive
 * reward. IsEmpty reports whether the bundle gives anything.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Technologies;
using Assets.Model.Gameplay.Troops;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Quests.Data
{
    public class QuestBonuses
    {
        [Json("i")]
        public int BonusesId;

        [Json("r")]
        public Resources Resources;

        [Json("d")]
        public List<DrawingPart> DrawingParts;
        
        [Json("t")]
        public Troops.Troops Troops;

        [Json("e")]
        public long Experience;
        
        [Json("s")]
        public int SkillPoints;

        [Json("v")]
        public int VipPoints;

        [Json("a")]
        public List<int> ArtifactTypes;

        [Json("k")]
        public List<int> SectorSkinTypes;

        /// <summary>
        /// Maps an item key to a count. Merge sums counts per key, and ScaleByCount overwrites
        /// every count.
        /// </summary>
        [Json("b")]
        public Dictionary<int, int> BlackMarketItems;

        [Json("w")]
        public int ConstructionWorkers;

        [Json("nb")]
        public List<NonItemBonus> NonItemBonuses;
		
		/// <summary>
		/// MinUserCollectedCount and MaxUserCollectedCount bound the range ScaleMinMax interpolates
		/// over. Below the minimum it pays FloorBonusValue. At or above the maximum it returns the
		/// unscaled clone.
		/// </summary>
		[Json("un")]
        public int MinUserCollectedCount;

		[Json("ux")]
        public int MaxUserCollectedCount;

        /// <summary>
        /// FloorBonusValue is the amount paid below MinUserCollectedCount and the lower bound of
        /// any interpolated amount. MinBonusValue is the amount at exactly MinUserCollectedCount. A
        /// positive BonusValueStep makes the interpolated amount round down to a multiple of the
        /// step.
        /// </summary>
        [Json("bz")]
        public int FloorBonusValue;

        [Json("bn")]
        public int MinBonusValue;

        [Json("bs")]
        public int BonusValueStep;

        [Json("z")]
        public int? BonusMiniGameCoin;

        [Json("m")]
        public bool MoveTroopsBonusToBunker;

        /// <summary>
        /// Returns a clone of this bundle with the argument added. List entries are appended with
        /// duplicates kept, and positive counters are summed. Resources are added unless IsNegative
        /// flags the argument's resources, troops are added through AddTroops, and black market
        /// counts are summed per key. A null argument yields a plain clone. BonusesId and the
        /// scaling settings always come from this bundle; the argument's are ignored.
        /// </summary>
        public QuestBonuses Merge(QuestBonuses bonuses)
        {
            QuestBonuses result = Clone();

            if (bonuses == null) return result;

            if (bonuses.ArtifactTypes != null && bonuses.ArtifactTypes.Count > 0)
            {
                if (result.ArtifactTypes == null)
                {
                    result.ArtifactTypes = new List<int>();
                }

                result.ArtifactTypes.AddRange(bonuses.ArtifactTypes);
            }

            if (bonuses.DrawingParts != null && bonuses.DrawingParts.Count > 0)
            {
                if (result.DrawingParts == null)
                {
                    result.DrawingParts = new List<DrawingPart>();
                }

                result.DrawingParts.AddRange(bonuses.DrawingParts);
            }

            // Only positive counters are added, so a zero or negative value in the argument never
            // lowers the result.
            if (bonuses.Experience > 0)
            {
                result.Experience += bonuses.Experience;
            }

            if (bonuses.Resources != null && !bonuses.Resources.IsNegative())
            {
                if (result.Resources == null)
                {
                    result.Resources = new Resources();
                }

                result.Resources.Add(bonuses.Resources);
            }

            if (bonuses.SkillPoints > 0)
            {
                result.SkillPoints += bonuses.SkillPoints;
            }

            if (bonuses.VipPoints > 0)
            {
                result.VipPoints += bonuses.VipPoints;
            }

            if (bonuses.ConstructionWorkers > 0)
            {
                result.ConstructionWorkers += bonuses.ConstructionWorkers;
            }

            if (bonuses.NonItemBonuses != null && bonuses.NonItemBonuses.Count > 0)
            {
                if (result.NonItemBonuses == null)
                {
                    result.NonItemBonuses = new List<NonItemBonus>();
                }

                result.NonItemBonuses.AddRange(bonuses.NonItemBonuses);
            }

            if (bonuses.SectorSkinTypes != null && bonuses.SectorSkinTypes.Count > 0)
            {
                if (result.SectorSkinTypes == null)
                {
                    result.SectorSkinTypes = new List<int>();
                }

                result.SectorSkinTypes.AddRange(bonuses.SectorSkinTypes);
            }

            if (bonuses.Troops != null)
            {
                if (result.Troops == null)
                {
                    result.Troops = new Troops.Troops();
                }
                result.Troops.AddTroops(bonuses.Troops);
            }

            // Example: {5:2} merged with {5:3, 7:1} gives {5:5, 7:1}.
            if (bonuses.BlackMarketItems != null)
            {
                if (result.BlackMarketItems == null)
                {
                    result.BlackMarketItems = new Dictionary<int, int>();
                }

                foreach (var pair in bonuses.BlackMarketItems)
                {
                    if (result.BlackMarketItems.ContainsKey(pair.Key))
                    {
                        result.BlackMarketItems[pair.Key] += pair.Value;
                    }
                    else
                    {
                        result.BlackMarketItems[pair.Key] = pair.Value;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The bundle is empty when no list has entries, the troops have zero capacity, every
        /// counter is zero, black market counts sum to zero and the resources give nothing.
        /// Resources give nothing when Capacity is below 1 or IsNegative flags them, and Merge and
        /// ScaleByCount also skip resources IsNegative flags.
        /// </summary>
        public bool IsEmpty()
        {
            return (ArtifactTypes == null || ArtifactTypes.Count == 0) &&
                   (DrawingParts == null || DrawingParts.Count == 0) &&
                  (Troops == null || Troops.Capacity() == 0) &&
                   (Resources == null || Resources.Capacity() < 1 || Resources.IsNegative()) &&
                   (SkillPoints == 0 && Experience == 0 && VipPoints == 0 && ConstructionWorkers == 0) &&
                   (BlackMarketItems == null || BlackMarketItems.Values.Sum() == 0) &&
                   (NonItemBonuses == null || NonItemBonuses.Count == 0);
        }

        /// <summary>
        /// Example: Min 10, Max 110, MinBonusValue 50, FloorBonusValue 0, step 100, and 1050 as the
        /// largest reward. A count of 60 gives a factor of (1050-50)/100 = 10 and a bonus of
        /// (60-10)*10+50 = 550. Step rounding makes that 500, so every positive reward becomes 500.
        /// </summary>
        public QuestBonuses ScaleMinMax(long userCollectedCount)
        {
            if (userCollectedCount < MinUserCollectedCount)
            {
                return ScaleByCount(FloorBonusValue);
            }

            var result = Clone();
            if (userCollectedCount >= MaxUserCollectedCount)
            {
                return result;
            }

            var maxBonus = result.GetMaxBonusValue();
            // At this point MinUserCollectedCount <= count < MaxUserCollectedCount, so the divisor
            // is always positive. The cast to double keeps the fraction.
            var factor = ((double)maxBonus - result.MinBonusValue) / (result.MaxUserCollectedCount - result.MinUserCollectedCount);
            // The cast to int truncates toward zero.
            var bonus = (int)((userCollectedCount - result.MinUserCollectedCount) * factor + result.MinBonusValue);
            if (BonusValueStep > 0)
            {
                bonus = (bonus / BonusValueStep) * BonusValueStep;         //попадаем в нужный шаг
            }

            // The floor is applied after step rounding, so a raised amount can fall off the step
            // grid.
            if (bonus < result.FloorBonusValue)
            {
                bonus = result.FloorBonusValue;
            }

            result = ScaleByCount(bonus);

            return result;
        }

        /// <summary>
        /// Writes count into a clone: every positive resource, experience, skill and VIP points,
        /// workers, every listed troop type and every black market key, zero-valued ones included.
        /// Drawing parts and artifacts are cut to their first count entries. Sector skins and
        /// non-item bonuses pass through unchanged.
        /// </summary>
        public QuestBonuses ScaleByCount(int count)
        {
            var result = Clone();

            if (result.Resources != null && !result.Resources.IsNegative())
            {
                if (result.Resources.GoldMoney > 0)
                {
                    result.Resources.GoldMoney = count;
                }
                if (result.Resources.Uranium > 0)
                {
                    result.Resources.Uranium = count;
                }
                if (result.Resources.Titanite > 0)
                {
                    result.Resources.Titanite = count;
                }
                if (result.Resources.Money > 0)
                {
                    result.Resources.Money = count;
                }
                if (result.Resources.Biochips > 0)
                {
                    result.Resources.Biochips = count;
                }
                if (result.Resources.BlackCrystals > 0)
                {
                    result.Resources.BlackCrystals = count;
                }
            }

            if (result.DrawingParts != null && result.DrawingParts.Count > 0)
            {
                // Take keeps the whole list when count exceeds its length, and empties it when
                // count is zero or negative.
                result.DrawingParts = result.DrawingParts.Take(count).ToList();
            }

            if (result.Troops != null && result.Troops.Capacity() > 0)
            {
                // Keys are copied with ToList first, so the dictionary is not enumerated while it
                // is written to.
                foreach (var type in result.Troops.CountByType.Keys.ToList())
                {
                    result.Troops.CountByType[type] = count;
                }
            }

            if (result.Experience > 0)
            {
                result.Experience = count;
            }

            if (result.SkillPoints > 0)
            {
                result.SkillPoints = count;
            }

            if (result.VipPoints > 0)
            {
                result.VipPoints = count;
            }

            if (result.ConstructionWorkers > 0)
            {
                result.ConstructionWorkers = count;
            }

            if (result.ArtifactTypes != null && result.ArtifactTypes.Count > 0)
            {
                result.ArtifactTypes = result.ArtifactTypes.Take(count).ToList();
            }

            if (BlackMarketItems != null && BlackMarketItems.Values.Sum() > 0)
            {
                result.BlackMarketItems = BlackMarketItems.ToDictionary(k => k.Key, k => count);
            }

            return result;
        }

        /// <summary>
        /// Returns the first positive amount, checked in this order: gold money, uranium, titanite,
        /// money, biochips, black crystals, then drawing part count, troop capacity, experience,
        /// skill points, VIP points, workers, artifact count and black market total. With none
        /// positive it returns MinUserCollectedCount. A bundle of 100 money and 5 experience gives
        /// 100. Convert.ToInt32 throws OverflowException for amounts beyond the int range.
        /// </summary>
        public int GetMaxBonusValue()
        {
            if (Resources != null && !Resources.IsNegative())
            {
                if (Resources.GoldMoney > 0)
                {
                    return System.Convert.ToInt32(Resources.GoldMoney);
                }
                if (Resources.Uranium > 0)
                {
                    return System.Convert.ToInt32(Resources.Uranium);
                }
                if (Resources.Titanite > 0)
                {
                    return System.Convert.ToInt32(Resources.Titanite);
                }
                if (Resources.Money > 0)
                {
                    return System.Convert.ToInt32(Resources.Money);
                }
                if (Resources.Biochips > 0)
                {
                    return System.Convert.ToInt32(Resources.Biochips);
                }
                if (Resources.BlackCrystals > 0)
                {
                    return System.Convert.ToInt32(Resources.BlackCrystals);
                }
            }
            if (DrawingParts != null && DrawingParts.Count > 0)
            {
                return DrawingParts.Count;
            }
            if (Troops != null && Troops.Capacity() > 0)
            {
                return System.Convert.ToInt32(Troops.Capacity());
            }
            if (Experience > 0)
            {
                return System.Convert.ToInt32(Experience);
            }
            if (SkillPoints > 0)
            {
                return System.Convert.ToInt32(SkillPoints);
            }
            if (VipPoints > 0)
            {
                return VipPoints;
            }
            if (ConstructionWorkers > 0)
            {
                return ConstructionWorkers;
            }
            if (ArtifactTypes != null && ArtifactTypes.Count > 0)
            {
                return ArtifactTypes.Count;
            }
            if (BlackMarketItems != null)
            {
                int bonus = BlackMarketItems.Sum(pair => pair.Value);
                if (bonus > 0) return bonus;
            }

            return MinUserCollectedCount;
        }

        /// <summary>
        /// Lists and the black market dictionary get new containers, so adding to the clone's lists
        /// leaves this bundle's lists unchanged. The list elements themselves are shared.
        /// </summary>
        public QuestBonuses Clone()
        {
            var result = new QuestBonuses
                {
                    BonusesId = BonusesId,
                    Resources = Resources == null ? null : Resources.Clone(),
                    DrawingParts = DrawingParts == null ? null : new List<DrawingPart>(DrawingParts),
                    Troops = Troops == null ? null : new Troops.Troops(Troops),
                    Experience = Experience,
                    SkillPoints = SkillPoints,
                    VipPoints = VipPoints,
                    ConstructionWorkers = ConstructionWorkers,
                    NonItemBonuses = NonItemBonuses == null ? null : new List<NonItemBonus>(NonItemBonuses),
                    SectorSkinTypes = SectorSkinTypes == null ? null : new List<int>(SectorSkinTypes),
                    ArtifactTypes = ArtifactTypes == null ? null : new List<int>(ArtifactTypes),
                    BlackMarketItems = BlackMarketItems == null ? null : BlackMarketItems.ToDictionary(k => k.Key, k => k.Value),
                    MinUserCollectedCount = MinUserCollectedCount,
                    MaxUserCollectedCount = MaxUserCollectedCount,
                    FloorBonusValue = FloorBonusValue,
                    MinBonusValue = MinBonusValue,
                    BonusValueStep = BonusValueStep
                };
            return result;
        }
    }
}
