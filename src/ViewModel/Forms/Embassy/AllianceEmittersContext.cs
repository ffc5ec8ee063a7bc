/*
 * Lists the emitter towers held by one alliance, chosen by State.AllianceId, ordered by tower
 * level. For the user's own alliance, the first refresh after enabling fetches the occupied tower
 * locations from the server, and later refreshes build the list from cached locations. For any
 * other alliance, only location notes already stored locally are used. IsLoading blocks refreshes
 * while the fetch runs, and switching to another alliance clears the list.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.Emitters;

namespace Assets.ViewModel.Forms.Embassy
{
	public class AllianceEmittersContext : FormContext<AllianceEmittersContext.State>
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
		public readonly Collection<RelatedObjItemContext> Pirates = new Collection<RelatedObjItemContext>();

		/// <summary>
		/// Set whenever the form is enabled, so the next own-alliance refresh fetches fresh
		/// locations instead of reading the cache.
		/// </summary>
		private bool _isDirty;
		private long _lastAllianceId;

		protected override void Initialize(UserReadContext user)
		{
			TitleText.SetLocalizedValue("forms-embassy-emitters-title");
			Pirates.Set(new[] { 53, 54, 55, 56 }.Select(i => StaticData.GetObjectType(i)));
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
			// Refreshes are ignored during the fetch; its finish handler clears the flag and calls
			// MarkAsDirty.
			if (IsLoading)
				return;
			// Clears the old rows when the alliance differs from the one shown last.
			if (_lastAllianceId != CurrentState.AllianceId)
				Emitters.Set(null);
			_lastAllianceId = CurrentState.AllianceId;
			if (user.Alliance.UserInAlliance && CurrentState.AllianceId == user.Alliance.UserAllianceId)
			{
				IEnumerable<long> ids = user.Alliance.Towers.OccupiedTowerIds;
				// After starting the fetch the method returns; _isDirty is then false, so a later
				// refresh builds the list from the cache.
				if (_isDirty)
				{
					new GetOwnLocationsCmd(ids)
						.IfStarting(
							cmd => IsLoading.Set(true))
						.IfFinished(cmd =>
						{
							IsLoading.Set(false);
							MarkAsDirty();
						})
						.Execute();
					_isDirty = false;
					return;
				}
				var locations = user.Locations.CachedLocations;
				// Keeps cached locations that have tower data and are among the alliance's
				// occupied towers.
				var towersLocations = locations.Where(location =>
					location.GameData.TowerData != null &&
					user.Alliance.Towers.OccupiedTowerIds.Contains(location.Id)
					);
				var orderedLocations = towersLocations as List<Location> ?? towersLocations.ToList();
				if (orderedLocations.AotAny())
				{
					// Orders by tower level descending and breaks ties by id ascending; levels 5,
					// 3, 5 with ids 9, 7, 2 become 5 (id 2), 5 (id 9), 3 (id 7).
					orderedLocations.Sort(//сортируем по убыванию уровня башни, при равности по возрастанию id к сожалению не делается linq'ом
						(location, location1) =>
						{
							var result = location1.GameData.TowerData.Level.CompareTo(location.GameData.TowerData.Level);
							return result == 0 ? location.Id.CompareTo(location1.Id) : result;
						});
					CollectionUtils.Set2(Emitters, user, orderedLocations);
				}
				// Without any towers to show, the newbie info is shown in place of the list.
				ShowList.Set(user.Alliance.Towers != null && orderedLocations.AotAny());
				ShowNewbieInfo.Set(!ShowList);
				EnemyNotHasEmitters.Set(false);
			}
			else
			{
				// только локальный кэшь
				_isDirty = false;
				IEnumerable<LocationNote> locationNotes = AppModel.LocationNotes.Get();
				var locations = locationNotes as LocationNote[] ?? locationNotes.ToArray();
				// ShowList checks only that the note is occupied by this alliance, while the rows
				// below also require tower info.
				ShowList.Set(locations.Where(location => location.OccupantAllianceId == CurrentState.AllianceId).AotAny());
				EnemyNotHasEmitters.Set(!ShowList);
				ShowNewbieInfo.Set(false);
				var orderedEnemyEmitters = locations
					.Where(note => note.TowerInfo != null && note.OccupantAllianceId == CurrentState.AllianceId)
					.ToList();
				if (orderedEnemyEmitters.AotAny())
				{
					// Same ordering as for the user's own towers, using the level from each note's
					// tower info.
					orderedEnemyEmitters.Sort((location, location1) =>
					{
						var result = location1.TowerInfo.Level.CompareTo(location.TowerInfo.Level);
						return result == 0 ? location.Id.CompareTo(location1.Id) : result;
					});
					CollectionUtils.Set2(Emitters, orderedEnemyEmitters);
				}
			}
		}
	}
}
