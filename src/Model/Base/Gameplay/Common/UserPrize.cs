/*
 * Holds a bundle of rewards read from JSON under short keys and combines such bundles. Merge,
 * Subtract and Scale each work on a copy made by Clone() and return that copy. Merge adds another
 * prize on top. Subtract removes one, flooring the plain counters at zero. Scale multiplies the
 * amounts by a factor, truncating numbers and shortening lists. IsEmpty and ContainAllianceReward
 * report whether anything would be granted. Resource bundles that report IsNegative are skipped by
 * Merge and Scale and count as empty in IsEmpty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Collections;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Serialization;
using Assets.Model.Gameplay.Technologies;
using Assets.Model.Gameplay.Common;

namespace Assets.Model.Base.Gameplay.Common
{
	public class UserPrize
	{
		[JsonAttribute("i")]
		public int BonusesId;

		[JsonAttribute("r")]
		public Resources Resources;

		[JsonAttribute("ar")]
		public AllianceResources AllianceResources;

		[JsonAttribute("d")]
		public List<DrawingPart> DrawingParts;

		[JsonAttribute("t")]
		public Assets.Model.Gameplay.Troops.Troops Troops;

		[JsonAttribute("e")]
		public long Experience;

		[JsonAttribute("s")]
		public int SkillPoints;

		[JsonAttribute("v")]
		public int VipPoints;

		[JsonAttribute("a")]
		public List<int> ArtifactTypes;

		[JsonAttribute("k")]
		public List<int> SectorSkinTypes;

		[JsonAttribute("b")]
		public Dictionary<int, int> BlackMarketItems;

		[JsonAttribute("c")]
		public int ConstructionBlocks;

		[JsonAttribute("w")]
		public int ConstructionWorkers;

		[JsonAttribute("ii")]
		public List<InventoryItemQuestBonus> InventoryItems;

		/// <summary>
		/// Starts true on a new instance. Merge ORs this flag, so a merged prize is true if either
		/// side is true.
		/// </summary>
		[JsonAttribute("m")]
		public bool MoveTroopsBonusToBunker = true;

		/// <summary>
		/// Nullable so that "not given" differs from zero. Merge adopts the other prize's value
		/// when this one is null, and Subtract changes it only when both sides have a value.
		/// </summary>
		[JsonAttribute("x")]
		public int? Mobilizers;

		[JsonAttribute("z")]
		public int? BonusMiniGameCoin;

		[JsonAttribute("n")]
		public DragonResources DragonResources;

		[JsonAttribute("p")]
		public int? DragonPoints;
		
		[JsonAttribute("un")]
		public int MinUserCollectedCount;
		
		[JsonAttribute("ux")]
		public int MaxUserCollectedCount;
		
		[JsonAttribute("bz")]
		public int FloorBonusValue;
		
		[JsonAttribute("bn")]
		public int MinBonusValue;
		
		[JsonAttribute("bs")]
		public int BonusValueStep;
		
		[JsonAttribute("g")]
		public QuestBonusesWeights Weights;

		/// <summary>
		/// Returns a copy of this prize with the argument's contents added; a null argument yields
		/// a plain copy. Lists are appended without removing duplicates, so if both prizes list
		/// artifact 4 the result has [4, 4]. Numeric counters are added only when the argument's
		/// value is positive, so an argument with Experience -10 leaves Experience unchanged.
		/// Fields not handled here, such as BonusesId, the collected-count and bonus-value settings
		/// and Weights, keep this instance's values.
		/// </summary>
		public UserPrize Merge(UserPrize prize)
		{
			var result = Clone();
			if (prize == null)
			{
				return result;
			}
			// A resource bundle in the argument that reports IsNegative is ignored rather than
			// added.
			if (prize.Resources != null && !prize.Resources.IsNegative())
			{
				// The copy may have no bundle yet, so an empty one is created before adding into
				// it.
				if (result.Resources == null)
				{
					result.Resources = new Resources();
				}
				result.Resources.Add(prize.Resources);
			}
			if (prize.AllianceResources != null && !prize.AllianceResources.IsNegative())
			{
				if (result.AllianceResources == null)
				{
					result.AllianceResources = new AllianceResources();
				}
				result.AllianceResources.Add(prize.AllianceResources);
			}
			if (!prize.DrawingParts.IsNullOrEmpty())
			{
				if (result.DrawingParts == null)
				{
					result.DrawingParts = new List<DrawingPart>();
				}
				result.DrawingParts.AddRange(prize.DrawingParts);
			}
			if (prize.Troops != null)
			{
				if (result.Troops == null)
				{
					result.Troops = new Assets.Model.Gameplay.Troops.Troops();
				}
				result.Troops.AddTroops(prize.Troops);
			}
			if (prize.Experience > 0)
			{
				result.Experience += prize.Experience;
			}
			if (prize.SkillPoints > 0)
			{
				result.SkillPoints += prize.SkillPoints;
			}
			if (prize.VipPoints > 0)
			{
				result.VipPoints += prize.VipPoints;
			}
			if (!prize.ArtifactTypes.IsNullOrEmpty())
			{
				if (result.ArtifactTypes == null)
				{
					result.ArtifactTypes = new List<int>();
				}
				result.ArtifactTypes.AddRange(prize.ArtifactTypes);
			}
			if (!prize.SectorSkinTypes.IsNullOrEmpty())
			{
				if (result.SectorSkinTypes == null)
				{
					result.SectorSkinTypes = new List<int>();
				}
				result.SectorSkinTypes.AddRange(prize.SectorSkinTypes);
			}
			if (!prize.BlackMarketItems.IsNullOrEmpty())
			{
				if (result.BlackMarketItems == null)
				{
					result.BlackMarketItems = new Dictionary<int, int>();
				}
				// How counts for a key present on both sides combine is up to MergeDictionaries.
				result.BlackMarketItems.MergeDictionaries(prize.BlackMarketItems);
			}
			if (prize.ConstructionBlocks > 0)
			{
				result.ConstructionBlocks += prize.ConstructionBlocks;
			}
			if (prize.ConstructionWorkers > 0)
			{
				result.ConstructionWorkers += prize.ConstructionWorkers;
			}
			result.MoveTroopsBonusToBunker |= prize.MoveTroopsBonusToBunker;
			if (!prize.InventoryItems.IsNullOrEmpty())
			{
				if (result.InventoryItems == null)
				{
					result.InventoryItems = new List<InventoryItemQuestBonus>();
				}
				result.InventoryItems.AddRange(prize.InventoryItems);
			}
			// A null count plus a value takes that value; two values are summed, so 3 and 2 give
			// 5.
			if (prize.Mobilizers.HasValue)
			{
				if (result.Mobilizers.HasValue)
				{
					result.Mobilizers += prize.Mobilizers.Value;
				}
				else
				{
					result.Mobilizers = prize.Mobilizers.Value;
				}
			}
			// Uses the same null-aware sum as Mobilizers.
			if (prize.BonusMiniGameCoin.HasValue)
			{
				if (result.BonusMiniGameCoin.HasValue)
				{
					result.BonusMiniGameCoin += prize.BonusMiniGameCoin.Value;
				}
				else
				{
					result.BonusMiniGameCoin = prize.BonusMiniGameCoin.Value;
				}
			}
			if (prize.DragonResources != null && !prize.DragonResources.IsNegative())
			{
				if (result.DragonResources == null)
				{
					result.DragonResources = new DragonResources();
				}
				result.DragonResources.Add(prize.DragonResources);
			}
			// Uses the same null-aware sum as Mobilizers.
			if (prize.DragonPoints.HasValue)
			{
				if (result.DragonPoints.HasValue)
				{
					result.DragonPoints += prize.DragonPoints.Value;
				}
				else
				{
					result.DragonPoints = prize.DragonPoints.Value;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns a copy of this prize with the argument's contents removed. When the argument is
		/// null it returns null, whereas Merge returns a copy. Plain counters are floored at zero,
		/// so Experience 100 minus 150 gives 0. Resource bundles are subtracted only when neither
		/// side reports IsNegative.
		/// </summary>
		public UserPrize Subtract(UserPrize prize)
		{
			if (prize == null)
			{
				return null;
			}
			var userPrize = Clone();
			if (userPrize.Resources != null && !userPrize.Resources.IsNegative() && prize.Resources != null && !prize.Resources.IsNegative())
			{
				userPrize.Resources.Substract(prize.Resources);
			}
			if (userPrize.AllianceResources != null && !userPrize.AllianceResources.IsNegative() && prize.AllianceResources != null && !prize.AllianceResources.IsNegative())
			{
				userPrize.AllianceResources.Substract(prize.AllianceResources);
			}
			if (userPrize.DrawingParts != null && prize.DrawingParts != null)
			{
				// Drops every element that appears anywhere in the argument, judged by element
				// equality. The number of times it appears there does not matter.
				userPrize.DrawingParts = userPrize.DrawingParts.Where(d => !prize.DrawingParts.Contains(d)).ToList();
			}
			if (userPrize.Troops != null && prize.Troops != null)
			{
				userPrize.Troops.RemoveTroopsSafe(prize.Troops);
			}
			userPrize.Experience = prize.Experience <= userPrize.Experience ? userPrize.Experience - prize.Experience : 0;
			userPrize.SkillPoints = prize.SkillPoints <= userPrize.SkillPoints ? userPrize.SkillPoints - prize.SkillPoints : 0;
			userPrize.VipPoints = prize.VipPoints <= userPrize.VipPoints ? userPrize.VipPoints - prize.VipPoints : 0;
			if (userPrize.ArtifactTypes != null && prize.ArtifactTypes != null)
			{
				// This is set-style removal: artifacts [1, 1, 2] minus [1] give [2], not [1, 2].
				userPrize.ArtifactTypes = userPrize.ArtifactTypes.Where(a => !prize.ArtifactTypes.Contains(a)).ToList();
			}
			if (userPrize.SectorSkinTypes != null && prize.SectorSkinTypes != null)
			{
				userPrize.SectorSkinTypes = userPrize.SectorSkinTypes.Where(a => !prize.SectorSkinTypes.Contains(a)).ToList();
			}
			// Builds a fresh dictionary. Each key's count is reduced by the argument's count for
			// that key and floored at zero, and entries left at zero or below are dropped. For
			// example, {5:3, 7:2} minus {5:1, 7:4} gives {5:2}. Keys found only in the argument
			// are ignored.
			if (userPrize.BlackMarketItems != null && prize.BlackMarketItems != null)
			{
				var bms = new Dictionary<int, int>();
				foreach (var pair in userPrize.BlackMarketItems)
				{
					var v = pair.Value;
					if (prize.BlackMarketItems.ContainsKey(pair.Key))
					{
						var pv = prize.BlackMarketItems[pair.Key];
						v = pv <= pair.Value ? pair.Value - pv : 0;
					}
					if (v > 0)
					{
						bms.Add(pair.Key, v);
					}
				}
				userPrize.BlackMarketItems = bms;
			}

			userPrize.ConstructionBlocks = prize.ConstructionBlocks <= userPrize.ConstructionBlocks ? userPrize.ConstructionBlocks - prize.ConstructionBlocks : 0;
			userPrize.ConstructionWorkers = prize.ConstructionWorkers <= userPrize.ConstructionWorkers ? userPrize.ConstructionWorkers - prize.ConstructionWorkers : 0;
			if (userPrize.InventoryItems != null && prize.InventoryItems != null)
			{
				userPrize.InventoryItems = userPrize.InventoryItems.Where(i => !prize.InventoryItems.Contains(i)).ToList();
			}
			// These nullable counts are plain differences with no zero floor. If only one side has
			// a value, this prize's value stays as it is.
			if (userPrize.Mobilizers.HasValue && prize.Mobilizers.HasValue)
			{
				userPrize.Mobilizers = userPrize.Mobilizers - prize.Mobilizers;
			}
			if (userPrize.BonusMiniGameCoin.HasValue && prize.BonusMiniGameCoin.HasValue)
			{
				userPrize.BonusMiniGameCoin = userPrize.BonusMiniGameCoin - prize.BonusMiniGameCoin;
			}
			if (userPrize.DragonResources != null && prize.DragonResources != null)
			{
				userPrize.DragonResources.Substract(prize.DragonResources);
			}
			if (userPrize.DragonPoints.HasValue && prize.DragonPoints.HasValue)
			{
				userPrize.DragonPoints = userPrize.DragonPoints - prize.DragonPoints;
			}
			return userPrize;
		}

		/// <summary>
		/// Copies every field. The lists and the black-market dictionary become new collections
		/// holding the same elements, so adding or removing entries on the copy leaves this
		/// instance's collections unchanged. Resources, alliance resources and dragon resources go
		/// through their own Clone, and troops through the Troops copy constructor.
		/// </summary>
		public UserPrize Clone()
		{
			var prize = new UserPrize();
			prize.BonusesId = BonusesId;
			prize.Resources = Resources != null ? Resources.Clone() : null;
			prize.AllianceResources = AllianceResources != null ? AllianceResources.Clone() : null;
			prize.DrawingParts = DrawingParts != null ? new List<DrawingPart>(DrawingParts) : null;
			prize.Troops = Troops != null ? new Assets.Model.Gameplay.Troops.Troops(Troops) : null;
			prize.Experience = Experience;
			prize.SkillPoints = SkillPoints;
			prize.VipPoints = VipPoints;
			prize.ArtifactTypes = ArtifactTypes != null ? new List<int>(ArtifactTypes) : null;
			prize.SectorSkinTypes = SectorSkinTypes != null ? new List<int>(SectorSkinTypes) : null;
			prize.BlackMarketItems = BlackMarketItems != null ? BlackMarketItems.ToDictionary(k => k.Key, k => k.Value) : null;
			prize.ConstructionBlocks = ConstructionBlocks;
			prize.ConstructionWorkers = ConstructionWorkers;
			prize.MoveTroopsBonusToBunker = MoveTroopsBonusToBunker;
			prize.InventoryItems = InventoryItems != null ? new List<InventoryItemQuestBonus>(InventoryItems) : null;
			prize.Mobilizers = Mobilizers;
			prize.BonusMiniGameCoin = BonusMiniGameCoin;
			prize.MinUserCollectedCount = MinUserCollectedCount;
			prize.MaxUserCollectedCount = MaxUserCollectedCount;
			prize.FloorBonusValue = FloorBonusValue;
			prize.MinBonusValue = MinBonusValue;
			prize.BonusValueStep = BonusValueStep;
			prize.Weights = Weights;
			prize.DragonResources = DragonResources != null ? DragonResources.Clone() : null;
			prize.DragonPoints = DragonPoints;
			return prize;
		}

		/// <summary>
		/// True only when alliance resources are present and IsEmpty reports false for them.
		/// </summary>
		public bool ContainAllianceReward()
		{
			return AllianceResources != null && !AllianceResources.IsEmpty();
		}

		/// <summary>
		/// A resource bundle counts as nothing when it is null, has Capacity below 1 or reports
		/// IsNegative. Alliance resources count as nothing when null or empty, and dragon resources
		/// when null or negative. Troops count as nothing when null or of zero capacity. Mobilizers
		/// counts as nothing when null or 0, and DragonPoints when null or not positive. Lists and
		/// the dictionary count as nothing when null or empty.
		/// </summary>
		public bool IsEmpty()
		{
			return (Resources == null || Resources.Capacity() < 1 || Resources.IsNegative()) &&
				 (AllianceResources == null || AllianceResources.IsEmpty()) &&
				 DrawingParts.IsNullOrEmpty() && (Troops == null || Troops.Capacity() == 0) &&
				 Experience == 0 && SkillPoints == 0 && VipPoints == 0
				 && ConstructionBlocks == 0 && ArtifactTypes.IsNullOrEmpty()
				 && SectorSkinTypes.IsNullOrEmpty() && BlackMarketItems.IsNullOrEmpty()
				 && ConstructionWorkers == 0
				 && InventoryItems.IsNullOrEmpty()
				 && (Mobilizers == null || Mobilizers.Value == 0)
				 && (DragonResources == null || DragonResources.IsNegative())
				 && !(DragonPoints.HasValue && DragonPoints.Value > 0);
		}

		/// <summary>
		/// Returns a copy with quantities multiplied by coef. Numbers are cast to integers, which
		/// truncates toward zero, so SkillPoints 5 at coef 0.5 gives 2.
		/// </summary>
		public UserPrize Scale(double coef)
		{
			var prize = Clone();
			prize.Experience = (long)(prize.Experience * coef);
			prize.SkillPoints = (int)(prize.SkillPoints * coef);
			prize.VipPoints = (int)(prize.VipPoints * coef);
			prize.ConstructionBlocks = (int)(prize.ConstructionBlocks * coef);
			prize.ConstructionWorkers = (int)(prize.ConstructionWorkers * coef);
			if (prize.Mobilizers != null)
			{
				prize.Mobilizers = (int)(prize.Mobilizers.Value * coef);
			}
			if (prize.DragonPoints != null)
			{
				prize.DragonPoints = (int)(prize.DragonPoints.Value * coef);
			}
			// Bundles that report IsNegative are left unscaled.
			if (prize.Resources != null && !prize.Resources.IsNegative())
			{
				prize.Resources.Scale(coef);
			}
			if (prize.AllianceResources != null && !prize.AllianceResources.IsNegative())
			{
				prize.AllianceResources.Scale(coef);
			}
			if (!prize.DrawingParts.IsNullOrEmpty())
			{
				// Each list keeps only its first Count × coef entries, rounded half away from
				// zero. For example, 3 parts at coef 0.5 give 1.5, which rounds to 2 kept. Take
				// cannot add entries, so any coef above 1 leaves the list whole.
				prize.DrawingParts = prize.DrawingParts.Take((int)Math.Round(prize.DrawingParts.Count * coef, MidpointRounding.AwayFromZero)).ToList();
			}
			if (prize.Troops != null)
			{
				prize.Troops.ScaleTroops(coef);
			}
			if (!prize.ArtifactTypes.IsNullOrEmpty())
			{
				prize.ArtifactTypes = prize.ArtifactTypes.Take((int)Math.Round(prize.ArtifactTypes.Count * coef, MidpointRounding.AwayFromZero)).ToList();
			}
			if (!prize.SectorSkinTypes.IsNullOrEmpty())
			{
				prize.SectorSkinTypes = prize.SectorSkinTypes.Take((int)Math.Round(prize.SectorSkinTypes.Count * coef, MidpointRounding.AwayFromZero)).ToList();
			}
			// Each count is truncated on its own, and entries that fall to zero are dropped: {5:3,
			// 7:1} at 0.5 gives {5:1}.
			if (!prize.BlackMarketItems.IsNullOrEmpty())
			{
				var bms = new Dictionary<int, int>();
				foreach (var pair in prize.BlackMarketItems)
				{
					var v = (int)(pair.Value * coef);
					if (v > 0)
					{
						bms.Add(pair.Key, v);
					}
				}
				prize.BlackMarketItems = bms;
			}
			if (!prize.InventoryItems.IsNullOrEmpty())
			{
				prize.InventoryItems = prize.InventoryItems.Take((int)Math.Round(prize.InventoryItems.Count * coef, MidpointRounding.AwayFromZero)).ToList();
			}
			if (prize.DragonResources != null && !prize.DragonResources.IsNegative())
			{
				prize.DragonResources.Scale(coef);
			}
			return prize;
		}
	}
}
