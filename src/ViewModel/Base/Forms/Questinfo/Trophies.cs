/*
 * Models quest trophies. The Types enum names each trophy kind, Parameters carries in one flat
 * object every value any kind may need, and static arrays group the kinds. Parameters.ToString
 * builds a label from the kind and the one field that matters for it. SetTrophyAmountZero clears
 * the amounts and checks TournamentTophyTypesWithIndex to decide whether DoubleValue is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Model.Base.Common;
using Assets.Model.Common;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.SharedStructure;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.Model.Base.Gameplay.Quests.Completions;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
	public static class Trophies
	{
		public enum Types
		{
			Resources,
			Experience,
			Troops,
			ResourceBoost,
			TimeBoost,
			SkillPoints,
			Antigen,
			Worker,
			GlobalQuestBonus,
			PvpPoints,
			Rating,
			VipActivator,
			VipPointsItem,
			VipPoints,
			ConstructionBlocks,
			Robberies,
			TroopsBoost,
			Gem,
			GemChest,
			GemRemoval,
			GemSlotKey,
			TournamentPoints,
			SectorTeleport,
			UpgradePack,
			InventoryItem,
			InventoryChest,
			InventoryKey,
			DiscardSkill,
			SectorUpgradeItem,
			TemporalWorker,
			ConsumptionReduce,
			ResetDaily,
			CancelUnitItem,
			AutoMoveTroopsBunkerItem,
			AdditionalRaidLocationsItem,
			IncreasePowerItem,
			DragonResources,
			DragonPoints,
			AllianceCityTeleportItem,
			AllianceResources,
		}

		public enum ResouceBoostId
		{
			UraniumBoost,
			TitaniteBoost,
			MoneyBoost,
			AllResBoostShort,
			AllResBoostLong,
		}

		public enum RatingTypes
		{
			RatingPointsAttacker,
			RatingPointsDefender,
			RatingPointsRobber,
			RatingPointsRaids,
		}

		public enum TrophyBackgroundType
		{
			None,
			Rect,
			Circle,
		}

		/// <summary>
		/// One flat set of fields covers all trophy kinds; ToString shows which field it treats as
		/// relevant for each kind.
		/// </summary>
		public class Parameters
		{
			public ResourceTypeId Resource;
			public TroopsTypeId Troop;
			public Types Trophy;
			public RatingTypes Rating;
			public double DoubleValue;
			public MessageInventoryItemData InventoryItem;
			public InventoryKeyData InventoryKey;
			public InventoryItemQuestBonus QuestInventoryItem;
			public int DailyQuestKind;
			public int BoostId;
			public int ResourceBoostIndex;
			public int TimeBoostIndex;
			/// <summary>
			/// Count and DoubleValue are separate amount fields, and SetTrophyAmountZero clears
			/// them by different rules.
			/// </summary>
			public long Count;
			public string StringValue;
			public long GemId;
			public int TypeId;
			public int GemLevel;
			public bool GemChestCantBeOpen;
			public bool SectorTeleportDirectedType;
			public bool GemActivationAllowed;
			public Action<long, int, int> OnGemSelected;
			public long Weight;
			public TournamentStatsType? TournamentType;
			public BlackMarketPackType PackType;
			public UpdateSectorType UpdateSectorType;
			public bool NumberFormatRequired;
			public double Duration;
			public int SelectableId;
			/// <summary>
			/// Nested trophy parameters, so one trophy can carry a list of other trophies.
			/// </summary>
			public List<Parameters> Selectable;
			public DragonResourceTypeId DragonResource;
			public AllianceResourceType AllianceResourceType;
			public bool IsSquareFormat;

			public override string ToString()
			{
				// Output always starts with the kind name; for example, Resources gives "Resources
				// : " followed by the Resource value.
				var valueString = new StringBuilder($"{Trophy} : ");

				switch (Trophy)
				{
					case Types.Resources:
						valueString.Append(Resource);
						break;
					case Types.Troops:
						break;
					case Types.ResourceBoost:
						valueString.Append(ResourceBoostIndex);
						break;
					case Types.TimeBoost:
						valueString.Append(TimeBoostIndex);
						break;
					// Count-based kinds print the count, so Experience with Count 250 gives
					// "Experience : 250".
					case Types.Experience:
					case Types.SkillPoints:
					case Types.Antigen:
					case Types.PvpPoints:
					case Types.VipPointsItem:
					case Types.VipPoints:
						valueString.Append(Count);
						break;
					case Types.Rating:
						valueString.Append(Rating);
						break;
					// Level and type id are appended with no separator, so GemLevel 3 and TypeId
					// 12 give "Gem : 312".
					case Types.Gem:
						valueString.Append(GemLevel);
						valueString.Append(TypeId);
						break;
					// The remaining listed kinds, and any kind not listed, print only the prefix.
					case Types.Worker:
						break;
					case Types.GlobalQuestBonus:
						break;
					case Types.VipActivator:
						break;
					case Types.ConstructionBlocks:
						break;
					case Types.Robberies:
						break;
					case Types.TroopsBoost:
						break;
					case Types.GemChest:
						break;
					case Types.GemRemoval:
						break;
					case Types.GemSlotKey:
						break;
					case Types.TournamentPoints:
						break;
					case Types.SectorTeleport:
						break;
					case Types.UpgradePack:
						break;
					case Types.InventoryItem:
						break;
					case Types.InventoryChest:
						break;
					case Types.InventoryKey:
						break;
					case Types.DiscardSkill:
						break;
					case Types.SectorUpgradeItem:
						break;
					case Types.AllianceCityTeleportItem:
						break;

				}
				return valueString.ToString();
			}

			public void SetTrophyAmountZero()
			{
				// DoubleValue is cleared only for kinds outside TournamentTophyTypesWithIndex. For
				// example, Experience loses both amounts, while ResourceBoost keeps DoubleValue
				// and loses only Count.
				if (!Trophies.TournamentTophyTypesWithIndex.Contains(Trophy))
					if (Trophy != Types.Resources || Count > 0)
						DoubleValue = 0;
			     
				// Count is zeroed for every kind.
				Count = 0;
			}
			
		};

		/// <summary>
		/// Each kind listed here also appears in ItemsWithTopIndex.
		/// </summary>
		public static readonly Types[] AggressivepackItemsWithTopIndex =
		{
			Types.TimeBoost,
			Types.AutoMoveTroopsBunkerItem,
			Types.IncreasePowerItem,
		};

		public static readonly Types[] ItemsWithTopIndex =
		{
			Types.Resources,
			Types.TimeBoost,
			Types.ResourceBoost,
			Types.VipActivator,
			Types.TroopsBoost,
			Types.ConsumptionReduce,
			Types.AutoMoveTroopsBunkerItem,
			Types.IncreasePowerItem
		};

		/// <summary>
		/// SetTrophyAmountZero reads this list to decide which kinds keep DoubleValue when their
		/// amounts are zeroed.
		/// </summary>
		public static readonly Types[] TournamentTophyTypesWithIndex =
		{
			Types.Resources,
			Types.ResourceBoost,
			Types.VipActivator,
			Types.VipPointsItem,
			Types.TroopsBoost,
			Types.ConsumptionReduce
		};
	}
}
