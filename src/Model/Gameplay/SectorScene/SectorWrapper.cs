/*
 * Adds the editing side of a user's sector: name and avatar changes, placing and removing scene
 * objects, and collecting from resource buildings. A click moves resources from a building's local
 * storage into the user's resources. It also records the click in ClickedBuildings, keyed by
 * building id and numbered from Sector.LastResourceBuildingClickId. PurgeClickedBuildings drains
 * those pending records into a list sorted by click id, subject to a collection cooldown.
 * UndoPurgeClickedBuildings collects again and re-records them, and ApplyClickedBuildings replays
 * records that are still pending. SlotsForSceneObjects maps each slot id to the object placed
 * there, or null, and OnObjectAdded and OnObjectRemoved keep it in step.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Quests;
using Assets.Model.Gameplay.Users;
using System.Linq;


namespace Assets.Model.Gameplay.SectorScene
{
	public class SectorWrapper : SectorWrapperReadOnly
	{
		/// <summary>
		/// Every slot id from static data starts as null, then each scene object overwrites its own
		/// slot. If two objects share a slot the later one wins, and a slot id absent from static
		/// data still gets a key.
		/// </summary>
		public SectorWrapper(User user, UserWrapper wrapper) : base(user, wrapper)
		{
			var slots = StaticData.Current.SlotData.Slots;
			SlotsForSceneObjects = new Dictionary<int, SceneObject>(slots.Count);
			foreach (var slot in slots)
			{
				SlotsForSceneObjects[slot.Id] = null;
			}

			foreach (var so in Scene.SceneObjects)
			{
				SlotsForSceneObjects[so.GraphicsInfo.SlotId] = so;
			}
		}
		
		public string Name
		{
			get { return Sector.Name; }
			// Name and Avatar setters queue OnUserInfoChanged after writing; the SkinData setter
			// below writes without queuing anything.
			set
			{
				Sector.Name = value;
				OnUserInfoChanged.Enqueue();
			}
		}

		public String Avatar
		{
			get { return Sector.Avatar; }
			set
			{
				Sector.Avatar = value;
				OnUserInfoChanged.Enqueue();
			}
		}
		
		public UserCitySkinData SkinData
		{
			get { return GameData.CitySkinsData; }
			set
			{
				GameData.CitySkinsData = value; 
			}
		}
		
		public Resources ClickResourceBuilding(SceneObject building)
		{
			// сначала чистим хранилище в здании и добавляем в ресурсы
			Resources resourcesDelta = ChangeLocalStorage(building);
			// Null means nothing moved: not a building, no local storage, or no room left. While
			// the ResourceClickers quest exists, an empty Resources is recorded anyway so the
			// click still counts.
			if (resourcesDelta == null)
			{
				if (User.Quests.GetByPrototype(FluentQuestId.ResourceClickers) != null)
				{
					resourcesDelta = new Resources();
				}
				else
				{
					return null;
				}
			}

			// The counter is pre-incremented, so each recorded click takes the next id. If the
			// building already has a pending entry, AddToRequestDto keeps that entry's earlier id
			// instead.
			AddToRequestDto(building, ++Sector.LastResourceBuildingClickId, resourcesDelta);
			
			// Returns a clone, so changes the caller makes don't reach the delta stored in
			// ClickedBuildings.
			return resourcesDelta.Clone();
		}

		/// <summary>
		/// Collects a resource building that has something in its store. False when there is
		/// nothing to collect; true with null resources when the user's storage is full.
		/// </summary>
		public bool TryClickResourceBuilding(SceneObject building, out Resources resources)
		{
			resources = null;
			if (!CanClickResourceBuilding(building))
				return false;
			resources = ClickResourceBuilding(building);
			return true;
		}

		public bool TryClickResourceBuilding(SceneObject building)
		{
			Resources resources;
			return TryClickResourceBuilding(building, out resources);
		}

		/// <summary>
		/// Keeps one entry per building. Repeated clicks add their resources into
		/// CollectedResources, while the first click id and object stay.
		/// </summary>
		private void AddToRequestDto(SceneObject building, Int64 clickId, Resources resources)
		{
			ClickedBuildingInfo cbi;
			if (ClickedBuildings.TryGetValue(building.Id, out cbi))
			{
				cbi.CollectedResources.Add(resources);
			}
			else
			{
				ClickedBuildings.Add(building.Id, new ClickedBuildingInfo
				{
					BuildingId = building.Id, 
					ClickId = clickId,
					CollectedResources = resources,
					Building = building
				});
			}
		}
		
		private Resources ChangeLocalStorage(SceneObject so)
		{
			if (!so.IsBuilding)
			{
				return null;
			}
			
			if (so.BuildingInfo.LocalStorage == null)
			{
				return null;
			}
			
			// ratio is the user's free room, limit minus current holdings; a limit of 1000 with
			// 900 held gives 100.
			var ratio = User.Resources.ResourcesLimit.Clone();
   			ratio.Substract(User.Resources.Raw);
			
            // Works on a clone so the building's storage stays unchanged until the amount to take
            // is settled by ThresholdMax.
            var resources = so.BuildingInfo.LocalStorage.Clone();
            resources.ThresholdMax(ratio);
            
            if (resources.Capacity() <= 0)
            {
            	return null;
            }

			// The same amount leaves the building and enters the user's resources, so nothing is
			// created or lost.
			so.BuildingInfo.LocalStorage.Substract(resources);
			User.Resources.Add(resources);
			return resources;
		}
		

		/// <summary>
		/// Subtracts each pending entry's collected amount from its building's local storage again
		/// and adds it to the user. Buildings without a pending entry or without local storage are
		/// skipped.
		/// </summary>
		public void ApplyClickedBuildings()
		{
			foreach (var so in Sector.SectorScene.SceneObjects)
			{
				if (!so.IsBuilding) continue;
				
				ClickedBuildingInfo cbi;
				if (!ClickedBuildings.TryGetValue(so.Id, out cbi)) continue;

				var local = so.BuildingInfo.LocalStorage;
				if (local != null)
				{
					local.Substract(cbi.CollectedResources);
					User.Resources.Add(cbi.CollectedResources);
				}
			}
		}

		
		public void UndoPurgeClickedBuildings(List<ClickedBuildingInfo> clickedBuildings)
		{
			// Only entries numbered above the sector's current click counter are restored; entries
			// with a null ClickId fail this comparison and drop out.
			var restore = clickedBuildings
				.Where(b => b.ClickId > Sector.LastResourceBuildingClickId)
				.ToList();

			if (restore.Count == 0)
			{
				return;
			}
			
			foreach (var b in restore)
			{
				var building = GetBuilding(b.BuildingId);
				
				// уменьшаем локал стораж на это же значение
				var res = ChangeLocalStorage(building);
				// The first building with nothing to collect ends the whole restore, so the
				// entries after it are not re-recorded.
				if (res == null)
				{
					return;
				}
				if (!b.ClickId.HasValue)
				{
					throw new ArgumentException("click id must has value");
				}
				// кладем в очередь на отправку
				AddToRequestDto(building, b.ClickId.Value, res);
			}
		}

		public List<ClickedBuildingInfo> PurgeClickedBuildings()
		{
			// Returns null, not an empty list, when nothing is pending.
			if (ClickedBuildings.Count == 0) return null;
			
			List<ClickedBuildingInfo> cbis = null;
			
			foreach (var pair in ClickedBuildings)
			{
				var cbi = pair.Value;
				var building = cbi.Building;

                // Если снимать деньги в городе слишком часто
                if (building.BuildingInfo.LastTimeCollected != null)
                {
	                // Any building collected too recently aborts the whole purge with null and
	                // removes no entry.
	                double cooldownM = AppModel.Settings.Features.LocalStorage.MinimumCollectionIntervalMinutes;
	                
                    var timespan = User.Normalization.Time - (DateTime)building.BuildingInfo.LastTimeCollected;
					// With a 5-minute minimum, a building last collected 4 minutes ago gives 4 ≤ 5
					// and aborts; at 6 minutes it passes.
					if (timespan <= TimeSpan.FromMinutes(cooldownM))
					{
						Log.ErrorFormat("ClickedBuilding does not added with interval: {0} s", timespan.TotalSeconds);
						return null;
					}
                }
				// Stamps the collection time that the next purge checks its cooldown against.
				building.BuildingInfo.LastTimeCollected = User.Normalization.Time;

				(cbis ?? (cbis = new List<ClickedBuildingInfo>())).Add(cbi);
			}
			
			if (cbis != null)
			{
				// Entries are removed after the loop because removing from a dictionary during its
				// foreach would throw.
				foreach (var cbi in cbis)
				{
					ClickedBuildings.Remove(cbi.BuildingId);
				}
					
				// Sorts by click id ascending; a pair where either id is null compares as equal.
				cbis.Sort((lhs, rhs) => 
				{
					return lhs.ClickId != null && rhs.ClickId != null 
						? lhs.ClickId.Value.CompareTo(rhs.ClickId.Value) 
						: 0;
				});
			}

			return cbis;
		}

		public void PlaceObject(SceneObject obj)
		{
			// Adds to the scene, updates the shop tabs for that object type, then updates the slot
			// map and queues the event.
			Scene.SceneObjects.Add(obj);
			User.Buying.TryRemoveFromShopTabs(obj.Type);
			OnObjectAdded(obj);
		}

		public void RemoveSceneObject(SceneObject obj)
		{
			Scene.SceneObjects.Remove(obj);
			User.Buying.TryAddToShopTabs(obj.Type);
			OnObjectRemoved(obj);
		}

		public void OnObjectAdded(SceneObject obj)
		{
			OnBuildingsAdded.Enqueue(obj);
			// Overwrites whatever the slot held; removal sets the slot back to null rather than
			// deleting the key.
			SlotsForSceneObjects[obj.GraphicsInfo.SlotId] = obj;
		}

		public void OnObjectRemoved(SceneObject obj)
		{
			OnBuildingsRemoved.Enqueue(obj);
			SlotsForSceneObjects[obj.GraphicsInfo.SlotId] = null;
		}
    }
}
