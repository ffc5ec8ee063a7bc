/*
 * Decides whether a noted dynamic mine has run out, and copies a location's game data into the
 * note. Update overwrites the id, revision, position, name and occupant fields on every call. It
 * rebuilds the mine, tower, city and effect parts only when the location carries them, so a part
 * missing from the new data leaves the note's earlier value in place. Expiry reads the mine part
 * that Update fills, against server time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Mines;
using Assets.Model.Gameplay.Locations.Towers;
using Assets.Model.Gameplay.Static;

namespace Assets.Model.Gameplay.Locations.Notes
{
    /// <summary>
    /// The parts of the note that read the game's state: expiry of a dynamic mine, and filling the
    /// note from a location.
    /// </summary>
    public partial class LocationNote
    {
		public bool IsExpiredDynamicMine()
		{
			// A note that is not a dynamic mine, or whose mine holds no resources, counts as
			// expired at once.
			if (!HasResourcesInDynamicMine())
				return true;

			// Reached only when the mine has resources, so MineInfo is set here.
			return IsFinalizedByInactivity();
		}

		private bool HasResourcesInDynamicMine()
		{
			return IsDynamicMine && MineInfo.Resources > 0;
		}

		private bool IsFinalizedByInactivity()
		{
			// A mine with no FreeFrom never expires this way; for example, free from 10:00 with a
			// 24-hour timeout, it is finalized from 10:00 the next day.
			var timeout = AppModel.Settings.Features.DynamicMines.GetFreeMineInactivityTimeoutHours();
			return MineInfo.FreeFrom != null && MineInfo.FreeFrom.Value.AddHours(timeout) <= AppModel.ServerTime.UtcNow;
		}

		public void Update(Location location)
		{
			Id = location.Id;
			Revision = location.GameData.Revision;
			MapPos = location.GameData.MapPos;
			Name = location.GameData.Name;

			LocationGameData gameLocationData = location.GameData;

			LocationMineData mineData = location.GameData.MineData;
			if (mineData != null)
			{
				MineInfo = new LocationNoteMineData
				{
					TypeId = mineData.TypeId,
					ResourceTotal = mineData.ResourceTotal,
					MaxArtifactIssueCost = mineData.MaxArtifactIssueCost,
					TimeFound = mineData.TimeFound,
					TimeToLiveDays = mineData.TimeToLiveDays,
					CollectedResourceLimit = mineData.CollectedResourceLimit,
					CollectionTimeDelayHours = mineData.CollectionTimeDelayHours,
					AttackersMinimalLevel = mineData.AttackersMinimalLevel,
					AttackersMaximalLevel = mineData.AttackersMaximalLevel
				};

				DynamicMineData dynamicMineData = location.GameData.MineData.DynamicMineData;
				if (dynamicMineData != null)
				{
					// FreeFrom and Resources are set only for a dynamic mine; for other mines they
					// keep the new object's defaults.
					MineInfo.FreeFrom = dynamicMineData.FreeFrom;
					MineInfo.Resources = dynamicMineData.Resources;
				}
			}


			LocationTowerData towerData = location.GameData.TowerData;
			if (towerData != null)
			{
				TowerInfo = new LocationNoteTowerData
				{
					Level = towerData.Level,
					ConsumptionStartTime = towerData.ConsumptionStartTime
				};
			}

			LocationCityData cityData = location.GameData.AllianceCityData;
			if (cityData != null)
			{
				// Influence sums the bonus of each technology built to level 1 or more, at its
				// level capped by the city level; a level-5 technology in a level-3 city reads
				// index 2. A level-0 city gets 0 without its technologies being read.
				CityInfo = new LocationNoteCityData
				{
					AllianceId = cityData.AllianceId,
					TimeCreated = cityData.TimeCreated,
					LastDowngradeTime = cityData.LastDowngradeTime,
					Level = cityData.Level,
					InfluenceByTechnologies = cityData.Level == 0 ? 0 :
						cityData.TechnologyData.Technologies
							.Where(t => t.ConstructionObjInfo.Level > 0)
							.Sum(t => StaticData.Current.AllianceCityData
									.GetTechnologyType(t.TypeId).LevelInfos[Math.Min(t.ConstructionObjInfo.Level - 1, cityData.Level - 1)]
									.InfluenceBonus)
				};
			}

			EffectData effectData = gameLocationData.EffectData;
			if (effectData != null && effectData.EffectItems != null)
			{
				EffectItems = new List<LightEffectItem>();
				foreach (var effect in effectData.EffectItems)
				{
					// Only effects in the Active state are kept, each cut down to owner, type,
					// power and end time.
					if (effect.ActiveState != null && effect.ActiveState.StateOrderId == StateEffectOrderId.Active)
					{
						EffectItems.Add(new LightEffectItem
						{
							OwnerUserId = effect.OwnerUserId,
							TypeId = effect.TypeId,
							Power = effect.ActiveState.Power,
							Until = effect.ActiveState.Until
						});
					}
				}
			}

			// Copied even when null, which clears an earlier occupant.
			OccupantUserId = location.GameData.OccupantUserId;
			OccupantAllianceId = location.GameData.OccupantAllianceId;
			OccupationStartTime = location.GameData.OccupationStartTime;
		}
    }
}
