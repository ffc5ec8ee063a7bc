/*
 * Lists the emitter towers of the alliance given by State.AllianceId, choosing between two data
 * sources. For the user's own alliance, the first refresh after enabling sends GetOwnLocationsCmd
 * for the occupied tower ids. It holds IsLoading while that command runs and marks the context
 * dirty when it finishes, so the next Refresh builds the list from cached locations. For any other
 * alliance, the list comes from location notes occupied by that alliance. ShowList, ShowNewbieInfo
 * and EnemyNotHasEmitters select which panel the view shows.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Units;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Emitters;

namespace Assets.ViewModel.Base.Forms.Embassy
{
	public abstract class AllianceEmittersContext : FormContext<AllianceEmittersContext.State>
	{
		public class State
		{
			public long AllianceId;
		}

		public readonly Collection<EmittersListItemContext> Emitters = new Collection<EmittersListItemContext>();
		public readonly BoolProperty IsLoading = new BoolProperty();
		public readonly BoolProperty EnemyNotHasEmitters = new BoolProperty();
		public readonly BoolProperty ShowList = new BoolProperty();
		public readonly BoolProperty ShowNewbieInfo = new BoolProperty();
		/// <summary>
		/// Set on enable and cleared once the own-alliance fetch is considered, so locations are
		/// requested at most once per enabling.
		/// </summary>
		private bool _isDirty;
		private long _lastAllianceId = 0;

		protected AllianceEmittersContext()
		{
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Locations.LocationsChanged);
		}

		protected override void OnEnabled()
		{
			_isDirty = true;
		}

		protected override void Refresh(UserReadContext user)
		{
			// While the fetch runs, the previous list stays as it is; the finish handler marks the
			// context dirty so the list is rebuilt afterwards.
			if (IsLoading)
			{
				return;
			}

			// Switching to another alliance clears the list so its towers are not shown under the
			// new one.
			if (_lastAllianceId != CurrentState.AllianceId)
			{
				Emitters.Set(null);
			}

			_lastAllianceId = CurrentState.AllianceId;
			
			if (user.Alliance.HasAlliance && CurrentState.AllianceId == user.Alliance.UserAllianceId)
			{
				if (_isDirty)
				{
					_isDirty = false;

					var ownTowerIds = user.Alliance.Towers.OccupiedTowerIds;
					// With no occupied towers, no request is sent and the code falls through to
					// the cached list, which then yields no towers.
					if (ownTowerIds != null && ownTowerIds.Count() > 0)
					{
						var cmd = new GetOwnLocationsCmd(ownTowerIds);
						cmd.IfStarting(cmd1 =>
							{
								IsLoading.Set(true);
							})
							.IfFinished(cmd12 =>
							{
								IsLoading.Set(false);
								MarkAsDirty();
							});

						cmd.Execute();
						// Returns before reading the cache; the data is used on the Refresh that
						// follows the command's finish.
						return;
					}
				}
				var userTowers = user.Locations.CachedLocations;
				
				var occupiedTowerIds = user.Alliance.Towers.OccupiedTowerIds;

				// Only cached locations that have tower data and appear among the occupied ids
				// count; ownTowers stays null when the alliance has no id list.
				var ownTowers = occupiedTowerIds != null ? userTowers.Where(location => location.GameData.TowerData != null && occupiedTowerIds.Contains(location.Id)).ToList() : null;
				if (ownTowers != null && ownTowers.Count > 0)
				{
					// Order is the user's troop capacity descending, then tower level descending,
					// then id ascending. For example, capacities 500, 500, 200 at levels 3, 5, 9
					// sort as the level 5 tower, the level 3 tower, then the level 9 tower.
					ownTowers.Sort((location, location1) =>
					{
						var locationTroops = GetMyTroops(location, user.Id);
						var location1Troops = GetMyTroops(location1, user.Id);

						//bigger the better
						var troopsComparer = location1Troops.CompareTo(locationTroops);
						if (troopsComparer != 0)
						{
							return troopsComparer;
						}

						//bigger the better
						var levelComparer = location1.GameData.TowerData.Level.CompareTo(location.GameData.TowerData.Level);
						return levelComparer == 0
							? location.Id.CompareTo(location1.Id)
							: levelComparer;
					});

					// When no own towers are found, Emitters is left unchanged and only ShowList
					// hides it.
					Emitters.Set2(user, ownTowers);
				}

				ShowList.Set(user.Alliance.Towers != null && ownTowers != null && ownTowers.Count > 0);
				ShowNewbieInfo.Set(!ShowList);
				EnemyNotHasEmitters.Set(false);
			}
			else
			{
				_isDirty = false;
				// For other alliances, towers come from location notes occupied by that alliance,
				// sorted by level descending, then by id ascending.
				var locations = AppModel.LocationNotes.Get().Where(l => l.TowerInfo != null && l.OccupantAllianceId == CurrentState.AllianceId).ToList();

				ShowList.Set(locations.Count > 0);
				EnemyNotHasEmitters.Set(!ShowList);
				ShowNewbieInfo.Set(false);

				if (locations.Count > 0)
				{
					locations.Sort((left, right) =>
					{
						//bigger the better
						var levelComparer = right.TowerInfo.Level.CompareTo(left.TowerInfo.Level);
						return levelComparer == 0
							? left.Id.CompareTo(right.Id)
							: levelComparer;
					});

					Emitters.Set2(locations);
				}

			}
		}

		/// <summary>
		/// Sums the troop capacity of the units the user owns in the location; units without a
		/// troop payload add nothing, so a tower holding none of the user's troops scores 0.
		/// </summary>
		private static long GetMyTroops(Location location, long userId)
		{
			var capacity = 0L;
			foreach (var unit in location.GameData.WorldData.Units)
			{
				if (unit.OwnerUserId == userId && unit.TroopsPayload != null)
				{
					capacity += unit.TroopsPayload.Troops.Capacity();
				}
			}

			return capacity;
		}
	}
}
