/*
 * Gathers static helpers that location, mine, raid and garrison views call. Some are plain
 * formatters and formulas over map positions, tower levels and mine data. Others read a
 * UserReadContext passed in by the caller, or open one themselves, to count raid locations, mines
 * and troops. The garrison methods build ordered lists of TroopInSectorItemContext rows through
 * UnitHelper, switching between emitter and alliance city filter categories.
 * CollectResourcesFromDynamicMine and Send reach AppViewModel to open a dialog or a form, and the
 * dialog path sends a command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Forms.CommandCenter.TroopsInSector;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Common.Misc {
	public static class LocationsHelper {
		public const int KmPerLevel = 30;
		public const int DefBonusPerLevel = 5;
		public const int TowerUpgradesCountPerLevel = 100;

		public static string GetMapPosString(MapPos mapPos) {
			// A null position is still formatted, with "??" in place of both coordinates.
			return (mapPos == null) ? GetMapPosString("??", "??") : GetMapPosString(mapPos.X, mapPos.Y);
		}

		public static string GetMapPosString(int x, int y) {
			return string.Format("{0} {1}; {2} {3}", Localizer.Instance.Localize("forms-common-mapPosX"), x, Localizer.Instance.Localize("forms-common-mapPosY"), y);
		}

		public static string GetMapPosString(string x, string y) {
			return string.Format("{0} {1}; {2} {3}", Localizer.Instance.Localize("forms-common-mapPosX"), x, Localizer.Instance.Localize("forms-common-mapPosY"), y);
		}

		/// <summary>
		/// The radius grows linearly with level, so level 3 gives 3 * 30 = 90.
		/// </summary>
		public static int GetTowerInfluenceRadius(int level) {
			return level * KmPerLevel;
		}

		/// <summary>
		/// Level 3 gives 3 * 5 = 15.
		/// </summary>
		public static int GetTowerDefenceBonus(int level) {
			return level * DefBonusPerLevel;
		}

		public static string GetLocationName(LocationNote location) {
			if(location == null) {
				return string.Empty;
			}

			// Only dynamic mines take their name from the static mine type, which is looked up
			// through MineInfo.TypeId, so MineInfo must be set for them; an unknown type gives an
			// empty name.
			if(!location.IsDynamicMine) {
				return location.Name;
			}

			MineType mineType = StaticData.Current.MineData.GetMineType(location.MineInfo.TypeId);
			return (mineType != null) ? mineType.TypeName : string.Empty;
		}

		public static bool CheckRaidLocationExistance(UserReadContext user) {
			// A null Locations collection counts as no location; only locations that are open and
			// have a Type count.
			IEnumerable<RaidLocation> locations = user.Raids.Locations?.Where(loc => !loc.Closed && loc.Type != null);
			return locations != null && locations.Any();
		}

		public static bool IsAvailable(RaidLocation location) {
			// Story raids count as available only while the StoryRaidsEnabled feature flag is on.
			return location != null && !location.Closed && location.Type != null && (location.StoryInfo == null || AppModel.Settings.Features.StoryRaidsEnabled);
		}

		/// <summary>
		/// Asks the user to confirm and, on Yes, sends the user's own troops that are in another
		/// sector and target this location back with a Return order, carrying the same troops.
		/// </summary>
		public static void CollectResourcesFromDynamicMine(long locationId, Action onOkAction = null) {
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("items-dynamicMine-onSend"), DialogResult.Yes | DialogResult.No, true, result => {
				if(result != DialogResult.Yes) {
					return;
				}

				Unit unit;
				MapPos mapPos;

				// The read context is open only for the unit lookup and the position read, and it
				// is closed before the command is built.
				using(UserReadContext user = AppModel.ReadUserOrUseCurrent()) {
					unit = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.InOtherSector, UnitFilterOwnerId.ThisUser, TroopsOrderId.All).FirstOrDefault(u => u.TargetLocationId == locationId);
					mapPos = user.MapPos;
				}

				// With no matching unit nothing is sent and onOkAction is not called.
				if(unit == null) {
					return;
				}

				TroopsPayload troopsPayload = new TroopsPayload {
					Order = TroopsOrderId.Return,
					Troops = unit.TroopsPayload.Troops
				};

				UnitSendCmd cmd = new UnitSendCmd(AppModel.UserId, -locationId, null, troopsPayload, MapObjectTypeId.UserOrLocation);
				// onOkAction runs only from the command's success callback, not when the dialog
				// closes.
				cmd.IfOk(cmd1 => {
					if(onOkAction != null) {
						onOkAction();
					}
				}).Execute();
			}, null, null, false, ButtonColor.Red);
		}

		/// <summary>
		/// Measures from the next UTC midnight of server time back to the user's normalization
		/// time; at server time 22:30, with a normalization time of 22:00 on the same day, it gives
		/// 2 hours.
		/// </summary>
		public static TimeSpan GetTimeLeftToNextday(UserReadContext user) {
			DateTime nextDay = AppModel.ServerTime.UtcNow.Date.AddDays(1);
			return nextDay - user.Normalization.Time;
		}

		public static int GetRaidLocationsCount(UserReadContext user) {
			// Counts open locations, and gives 0 when the collection is null.
			return user.Raids.Locations?.Count(l => !l.Closed) ?? 0;
		}

		public static int GetMineCount(UserReadContext user) {
			List<long> radarLocations = user.Locations.CachedRadarLocationsIds;
			// The cached radar id list acts only as a gate: when it is null the count is 0,
			// otherwise it counts mines among the available location notes.
			return radarLocations == null ? 0 : AppModel.LocationNotes.GetAvailableMines().Count(note => note.IsMine);
		}

		public static string GetMineLevelTypeIndex(int kind, int level) {
			// Turns a 1-based level into a 0-based index, so kind 2 at level 3 gives "2_2".
			return string.Format("{0}_{1}", kind, level - 1);
		}

		public static double GetMineResourcesCount(Location location) {
			// Any missing link in the chain from location to DynamicMineData gives 0.
			return (location != null &&
				location.GameData != null &&
				location.GameData.MineData != null &&
				location.GameData.MineData.DynamicMineData != null
			) ? location.GameData.MineData.DynamicMineData.Resources : 0;
		}

		public static double GetMineResourcesCount(LocationNote locationNote) {
			// A null note, null MineInfo or null Resources all give 0.
			return (locationNote != null && locationNote.MineInfo != null) ? (locationNote.MineInfo.Resources ?? 0) : 0;
		}

		/// <summary>
		/// Compares as sets by size and membership only, and ignores order. With duplicates,
		/// {1,1,2} and {1,2,2} have equal counts and each element of the first is found in the
		/// second, so the result is true.
		/// </summary>
		public static bool IsEqual(ICollection<long> fst, ICollection<long> scd) {
			if(fst.Count != scd.Count) {
				return false;
			}

			foreach(long guid in fst) {
				if(!scd.Contains(guid)) {
					return false;
				}
			}

			return true;
		}

		public static int GetAllyTroopsInEmitterAmount(Location location, bool onlyThisUser) {
			// location, its GameData and WorldData must be non-null; only a null Units list is
			// handled below.
			return GetAllyTroopsAmount(location.GameData.WorldData.Units, onlyThisUser);
		}

		public static int GetAllyTroopsAmount(IEnumerable<Unit> locationUnits, bool onlyThisUser) {
			if(locationUnits == null) {
				return 0;
			}

			int ally = 0;
			// Only units that have a StateInTargetSector count, and with onlyThisUser only units
			// owned by the current user.
			List<Unit> inSectorUnits = locationUnits.Where(unit => unit.StateInTargetSector != null && (!onlyThisUser || unit.OwnerUserId == AppModel.UserId)).ToList();

			if(inSectorUnits.Count == 0) {
				return ally;
			}

			// Adds every type count of every counted unit: units holding {1:10, 2:5} and {1:3}
			// give 18.
			foreach(Unit unit in inSectorUnits) {
				foreach(KeyValuePair<int, long> kvp in unit.TroopsPayload.Troops.CountByType) {
					ally += (int)kvp.Value;
				}
			}

			return ally;
		}

		/// <summary>
		/// Builds the ally rows: the user's own ally units first, then either empty placeholder
		/// rows or the foreign ally units.
		/// </summary>
		private static IEnumerable<TroopInSectorItemContext> CreateAllyUnitsContexts(UserReadContext user, List<Unit> locationUnits, bool isLowRank, TroopsFilterCategories filterCategory, Action loadLocation) {
			var contexts = new List<TroopInSectorItemContext>();
			List<Unit> yoursAllyUnits = UnitHelper.GetYoursAllyUnits(locationUnits);
			List<Unit> allyUnits = UnitHelper.GetAllyUnits(locationUnits);
			bool foreighAllyExist = allyUnits.Count != 0;
			bool yourAllyExist = yoursAllyUnits.Count > 0;
			// An empty foreign-ally row appears when the user has no own ally units and either has
			// a low rank or no foreign ally units exist.
			bool emptyForeignAllyRowExist = !yourAllyExist && (isLowRank || !foreighAllyExist);

			if(yourAllyExist) {
				contexts.AddRange(UnitHelper.CreateAllyUnitsList(user, yoursAllyUnits, filterCategory, loadLocation, true, !foreighAllyExist));
			}

			if(emptyForeignAllyRowExist) {
				contexts.Add(UnitHelper.CreateEmptyTroopInSectorItem(user, true, filterCategory));

				// For a user who is not low rank, a placeholder means there is nothing to list, so
				// the method stops here.
				if(!isLowRank) {
					return contexts;
				}
			}

			// Low rank users never see foreign ally units; they get a second empty row, added with
			// false as its flag, instead.
			if(isLowRank) {
				contexts.Add(UnitHelper.CreateEmptyTroopInSectorItem(user, false, filterCategory));
				return contexts;
			}

			contexts.AddRange(UnitHelper.CreateAllyUnitsList(user, allyUnits, filterCategory, loadLocation, !yourAllyExist, true));

			// The first row carries the general parameters for the own and foreign ally units
			// together, under the Foreigh owner type.
			if(contexts.Count > 0) {
				contexts[0].SetGeneralTroopsParameters(user, yoursAllyUnits.Union(allyUnits), filterCategory, TroopsOwnerType.Foreigh);
			}

			return contexts;
		}

		public static IEnumerable<TroopInSectorItemContext> GetEmitterGarrisonUnitsList(UserReadContext user, Location location, Action loadLocation) {
			// A null location gives null rather than an empty list.
			return location == null ? null : GetLocationGarrisonUnitsList(user, location.GameData.WorldData.Units, location.Id, loadLocation, true);
		}

		public static IEnumerable<TroopInSectorItemContext> GetAllianceCityGarrisonUnitsList(UserReadContext user, List<Unit> units, long locationId) {
			return (units == null) ? null : GetLocationGarrisonUnitsList(user, units, locationId, null, false);
		}

		private static IEnumerable<TroopInSectorItemContext> GetLocationGarrisonUnitsList(UserReadContext user, List<Unit> units, long locationId, Action loadLocation, bool isEmitter) {
			if(units == null) {
				return null;
			}

			// isEmitter chooses between the emitter filter categories and the alliance city ones
			// for both the ally rows and the user's own rows.
			var allyFilterCategory = isEmitter ? TroopsFilterCategories.EmitterGarrisonYoursAllyTroopFilter : TroopsFilterCategories.AllianceCityGarrisonOwnersTroopFilter;
			var yourFilterCategory = isEmitter ? TroopsFilterCategories.EmitterGarrisonYoursTroopFilter : TroopsFilterCategories.AllianceCityGarrisonYoursTroopFilter;
			bool isLowRank = user.Alliance.HasLowRang;
			IEnumerable<TroopInSectorItemContext> allUnitsContexts = CreateAllyUnitsContexts(user, units, isLowRank, allyFilterCategory, loadLocation);
			IEnumerable<TroopInSectorItemContext> generalUnitsContext = UnitHelper.GetEmitterGeneralTroopsCategories(user, units, locationId, isLowRank, yourFilterCategory);
			// Low rank users get only the ally rows; others get the general troops categories
			// first, followed by the ally rows.
			IEnumerable<TroopInSectorItemContext> consequence = isLowRank ? allUnitsContexts : generalUnitsContext.Concat(allUnitsContexts);
			List<TroopInSectorItemContext> list = consequence.ToList();
			TroopInSectorItemContext leaderContext = list.FirstOrDefault(context => context.UsageTypeId == (int)TroopsUsageTypeId.Leader);
			// When any row has the Leader usage type, all rows with the Neighbor usage type are
			// dropped.
			return leaderContext != null ? list.Where(context => context.UsageTypeId != (int)TroopsUsageTypeId.Neighbor) : list;
		}

		/// <summary>
		/// A null location id opens nothing. Otherwise it opens the troops sending form filtered to
		/// that target and the current user's troops of all kinds, with no preselected payload or
		/// bunker troops.
		/// </summary>
		public static void Send(long? locationId, TroopsFilterCategories filterCategory, TroopsOrderId orderId) {
			if(locationId == null) {
				return;
			}

			AppViewModel.Forms.Open(FormType.TroopsSending, new TroopsSendingContext.State {
				FilterSettings = new TroopsFilterHelper.FilterSettings {
					TargetId = locationId,
					OwnerId = AppModel.UserId
				},
				Filter = new TroopsFilterHelper.Filter {
					CategoryFilter = filterCategory,
					KindIdfilter = TroopsKindId.All
				},
				OrderId = orderId,
				SelectedSectorTroopsPayload = null,
				SelectedBunkerTroops = null
			});
		}

		public static bool ValidateRaidLocationsCount(UserReadContext user) {
			int count = user.Raids.GetActiveRaidLocationsCount();
			int maxLevel = user.Raids.MaxWonLevel;
			int minActiveLocations = StaticData.Current.MaxActiveLocations;
			// The result is true only when the active raid location count is below
			// MaxActiveLocations and MaxWonLevel is at least 4.
			bool anyClusterCompleted = maxLevel < 4;
			return count < minActiveLocations && !anyClusterCompleted;
		}
	}
}
