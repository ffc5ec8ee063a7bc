// A stand-in for the game's server: the world map, teleport, marches, mines, radar and side missions.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Mines;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.World;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Units.States;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Users.Notes;
using Void = Assets.Model.Network.GameServer.Void;

namespace GameServerStub
{
    /// <summary>
    /// The map answers from the places the data file holds and the user's own sector. A march is
    /// kept with its departure and the arrival that distance and its slowest troops give; nothing
    /// is fought, so a march that reaches its target waits there until it is recalled, and a
    /// march home ends at the first request after its arrival (the city part's FinishDue).
    /// </summary>
    public sealed partial class GameMethods
    {
        // The block sizes of MapManager: a block (x, y) covers x*size .. x*size+size-1.
        private const int MapBlockSize = 20;
        private const int TowersBlockSize = 2000;

        // When each held mine was last emptied
        private readonly Dictionary<long, DateTime> _mineCollections = new Dictionary<long, DateTime>();
        private readonly Random _random = new Random();

        partial void RegisterMap()
        {
            GameCommand<MapCmd.Input, MapOutput>("GetMap", input => PlacesInBlocks(input.Blocks, MapBlockSize, note => true, true));
            GameCommand<MapCmd.Input, MapOutput>("GetTowersMap", input => PlacesInBlocks(input.Blocks, TowersBlockSize, note => note.IsTower || note.IsCity, false));
            UserCommand<TeleportCmd.Input, TeleportCmd.Output>("Teleport", Teleport, true);

            UserCommand<UnitSendCmd.Input, Unit>("SendUnit", SendUnit);
            // The unit turns home on the stand-in's copy; the client sees it in the whole user.
            UserCommand<UnitCancelCmd.Input, Void>("CancelUnit", CancelUnit, true);
            UserCommand<UnitReturnInstantlyCmd.Input, UnitReturnInstantlyCmd.Output>("UnitReturnInstantly", ReturnInstantly);
            UserCommand<UnitReturnBoostCmd.Input, UnitReturnBoostCmd.Output>("UnitReturnBoost", ReturnBoost);

            GameCommand<GetOwnLocationsFromSegmentCmd.Input, GetOwnLocationsFromSegmentCmd.Output>("GetOwnLocations", input => new GetOwnLocationsFromSegmentCmd.Output
            {
                Locations = Places.LocationNotes.Where(note => input.LocationIds.Contains(note.Id) && (note.OccupantUserId == _user.Id
                    || note.IsTower && note.OccupantAllianceId == _user.GameData.AllianceData.AllianceId)).Select(ToLocation).ToList(),
                UserNotes = new List<UserNote> { new UserNote(_user, 0) }
            });
            GameCommand<CollectMineResourcesCmd.Input, int>("CollectMineResources", CollectMine);
            UserCommand<Void, MapOutput>("GetRadarLocations", (user, input) => RadarPlaces(user));
            GameCommand<GetLocationNotesCmd.Input, List<LocationNote>>("GetLocationNotes", input =>
                Places.LocationNotes.Where(note => input.LocationIds.Contains(note.Id)).ToList());
        }

        private MapOutput Places
        {
            get { return _data.MapPlaces ?? (_data.MapPlaces = new MapOutput { UserNotes = new List<UserNote>(), LocationNotes = new List<LocationNote>() }); }
        }

        #region Map and teleport

        /// <summary>
        /// The sectors (the user's own among them) and locations that lie in the asked blocks.
        /// </summary>
        private MapOutput PlacesInBlocks(List<MapPos> blocks, int blockSize, Func<LocationNote, bool> kind, bool withUsers)
        {
            Func<MapPos, bool> inBlocks = pos => pos != null && blocks != null && blocks.Any(block =>
                Math.Floor((double)pos.X / blockSize) == block.X && Math.Floor((double)pos.Y / blockSize) == block.Y);

            var users = new List<UserNote>();
            if (withUsers)
            {
                users.Add(new UserNote(_user, 0));
                users.AddRange(Places.UserNotes);
            }
            return new MapOutput
            {
                UserNotes = users.Where(note => inBlocks(note.MapPos)).ToList(),
                LocationNotes = Places.LocationNotes.Where(note => kind(note) && inBlocks(note.MapPos)).ToList(),
                AllianceNotes = new List<AllianceNote>()
            };
        }

        /// <summary>
        /// Spends the item the client counted and moves the user at once: onto the free portal it
        /// chose (the place is taken) or, at random, onto a free place near its own.
        /// </summary>
        private TeleportCmd.Output Teleport(UserGameData user, TeleportCmd.Input input)
        {
            if (user.MapStateId != MapStateId.Active)
                throw new ServerFault(ErrorCode.SectorTeleportation_UserIsAlreadyMovingOrInactive, "User is already moving or inactive");

            var itemId = input.IsRandom ? BlackMarketItemId.TeleportationItemKmRandom : BlackMarketItemId.TeleportationItemKm;
            MapPos target;
            if (input.IsRandom)
            {
                do
                    target = new MapPos(user.MapPos.X + _random.Next(-50, 51), user.MapPos.Y + _random.Next(-50, 51));
                while (Places.UserNotes.Any(note => target.Equals(note.MapPos)) || Places.LocationNotes.Any(note => target.Equals(note.MapPos)) || target.Equals(user.MapPos));
            }
            else
            {
                var portal = Places.UserNotes.FirstOrDefault(note => note.Id == input.TargetUserId && note.MapStateId == MapStateId.InactiveFree);
                if (portal == null)
                    throw new ServerFault(ErrorCode.Generic_ObjectNotFound, "No free portal " + input.TargetUserId);
                target = portal.MapPos;
            }

            TakeItems(user, (int)itemId, 1, ErrorCode.BlackMarket_CannotFindItem);
            Places.UserNotes.RemoveAll(note => target.Equals(note.MapPos));
            user.MapPos = target;
            user.MapStateId = MapStateId.Active;
            user.ChangingToMapPos = null;
            user.MapData = user.MapData ?? new UserMapData();
            if (input.IsRandom)
                user.MapData.LastRandomTeleportationTime = DateTime.UtcNow;
            else
                user.MapData.LastTeleportationTime = DateTime.UtcNow;

            return new TeleportCmd.Output { Item = new UserBmiData { TypeId = (int)itemId }, NewMapPos = target };
        }

        #endregion

        #region Marches

        /// <summary>
        /// Takes the sent troops (or the caravan's resources) from the user and keeps the march
        /// with its departure now and its arrival from distance and speed.
        /// </summary>
        private Unit SendUnit(UserGameData user, UnitSendCmd.Input input)
        {
            if (input.OwnerUserId != _user.Id)
                throw new ServerFault(ErrorCode.Unit_UserIsNotUnitOwner, "The user does not own the unit");

            MapPos target = TargetPos(user, input.TargetUserId, input.TargetTypeId);
            if (target == null || user.MapPos == null)
                throw new ServerFault(ErrorCode.Generic_ObjectNotFound, "No target " + input.TargetUserId);

            double speed = double.MaxValue;
            if (input.TroopsPayload != null)
            {
                var troops = new Troops(input.TroopsPayload.Troops);
                if (input.BunkerTroops != null)
                    troops.RemoveTroops(input.BunkerTroops);
                if (troops.CountByType.Any(pair => user.TroopsData.Troops.Get((TroopsTypeId)pair.Key) < pair.Value))
                    throw new ServerFault(ErrorCode.Generic_WrongTroops, "Not enough troops");
                user.TroopsData.Troops.RemoveTroops(troops);
                foreach (int typeId in input.TroopsPayload.Troops.CountByType.Keys)
                {
                    var type = ObjectType(typeId);
                    if (type.TroopsInfo == null)
                        throw new ServerFault(ErrorCode.Generic_ObjectTypeNotFound, "No troops type " + typeId);
                    speed = Math.Min(speed, type.TroopsInfo.LevelInfos[0].Speed);
                }
            }
            if (input.TradingPayload != null)
            {
                if (input.TradingPayload.Resources != null)
                {
                    Pay(user, input.TradingPayload.Resources);
                    user.WorldData.ResourceCaravansSentToday++;
                }
                speed = _data.Static.CaravanSpeed;
            }

            // Minutes are distance over speed, at most a day and at least a minute.
            double minutes = Math.Max(1, Math.Min(24 * 60, target.GetDistance(user.MapPos) / speed));
            DateTime now = DateTime.UtcNow;
            var unit = new Unit
            {
                UnitId = ++user.WorldData.LastUnitId,
                OwnerUserId = input.OwnerUserId,
                TargetUserId = input.TargetUserId,
                TargetTypeId = input.TargetTypeId,
                TroopsPayload = input.TroopsPayload,
                TradingPayload = input.TradingPayload,
                StateMovingForward = new UnitStateMoving { DepartureTime = now, ArrivalTime = now.AddMinutes(minutes) }
            };
            user.WorldData.Units.Add(unit);
            return unit;
        }

        private MapPos TargetPos(UserGameData user, long targetId, MapObjectTypeId typeId)
        {
            if (typeId == MapObjectTypeId.RaidLocation)
            {
                var raid = user.RaidData == null ? null : user.RaidData.Locations.FirstOrDefault(location => location.Id == Math.Abs(targetId));
                return raid == null ? null : raid.MapPos;
            }
            if (targetId < 0)
            {
                var location = Places.LocationNotes.FirstOrDefault(note => note.Id == -targetId);
                return location == null ? null : location.MapPos;
            }
            var sector = Places.UserNotes.FirstOrDefault(note => note.Id == targetId && note.MapStateId == MapStateId.Active);
            return sector == null ? null : sector.MapPos;
        }

        /// <summary>
        /// A march still on its way out turns home and takes as long back as it has travelled; one
        /// bound for a raid place comes home at once, as the client has it.
        /// </summary>
        private Void CancelUnit(UserGameData user, UnitCancelCmd.Input input)
        {
            var unit = OwnUnit(user, input.UnitId);
            if (unit.StateMovingForward == null)
                throw new ServerFault(ErrorCode.Cancel_CouldCancelMovingForwardUnitOnly, "Could cancel moving forward unit only");
            if (input.BlackMarketItemId != null)
                TakeItems(user, input.BlackMarketItemId.Value, 1, ErrorCode.BlackMarket_CannotFindBoughtItem);

            DateTime now = DateTime.UtcNow;
            if (unit.TargetTypeId == MapObjectTypeId.RaidLocation)
            {
                user.WorldData.Units.Remove(unit);
                user.TroopsData.Troops.AddTroops(unit.TroopsPayload.Troops);
                return null;
            }
            unit.MoveBack(now, now - unit.StateMovingForward.DepartureTime);
            return null;
        }

        /// <summary>
        /// A march on its way home arrives now for its price in gold by the hours left.
        /// </summary>
        private UnitReturnInstantlyCmd.Output ReturnInstantly(UserGameData user, UnitReturnInstantlyCmd.Input input)
        {
            var unit = HomewardUnit(user, input.UnitId);
            DateTime now = DateTime.UtcNow;
            var price = Resources.Scale(_data.Static.InstantUnitReturnPricePerHour, Math.Ceiling((unit.StateMovingBack.ArrivalTime - now).TotalHours));
            Pay(user, price);
            unit.StateMovingBack.ArrivalTime = now;
            return new UnitReturnInstantlyCmd.Output { Price = price, ArrivalTime = now };
        }

        /// <summary>
        /// A boost item takes its time off the way home.
        /// </summary>
        private UnitReturnBoostCmd.Output ReturnBoost(UserGameData user, UnitReturnBoostCmd.Input input)
        {
            var unit = HomewardUnit(user, input.UnitId);
            var item = MarketItem(input.BlackMarketItemId);
            if (item.BoostData == null)
                throw new ServerFault(ErrorCode.BlackMarket_CannotFindItem, "Invalid item type");
            TakeItems(user, input.BlackMarketItemId, 1, ErrorCode.BlackMarket_CannotFindBoughtItem);
            DateTime now = DateTime.UtcNow;
            DateTime arrival = unit.StateMovingBack.ArrivalTime.AddSeconds(-item.BoostData.TimeSeconds);
            unit.StateMovingBack.ArrivalTime = arrival < now ? now : arrival;
            return new UnitReturnBoostCmd.Output { Price = new Resources(), ArrivalTime = unit.StateMovingBack.ArrivalTime };
        }

        private Unit OwnUnit(UserGameData user, long unitId)
        {
            var unit = user.WorldData.Units.FirstOrDefault(u => u.UnitId == unitId && u.OwnerUserId == _user.Id);
            if (unit == null)
                throw new ServerFault(ErrorCode.Unit_UnitNotFound, "Unit not found");
            return unit;
        }

        private Unit HomewardUnit(UserGameData user, long unitId)
        {
            var unit = OwnUnit(user, unitId);
            if (unit.StateMovingBack == null)
                throw new ServerFault(ErrorCode.Unit_WrongUnitState, "Unit is not moving back");
            return unit;
        }

        /// <summary>
        /// Marches whose way home is over give their troops and resources back, as the client's
        /// own normalization does; before each request and sign-in.
        /// </summary>
        private static void ArriveHome(UserGameData user)
        {
            DateTime now = DateTime.UtcNow;
            foreach (var unit in user.WorldData.Units.Where(u => u.StateMovingBack != null && u.StateMovingBack.ArrivalTime <= now).ToList())
            {
                if (unit.TroopsPayload != null)
                    user.TroopsData.Troops.AddTroops(unit.TroopsPayload.Troops);
                if (unit.TradingPayload != null && unit.TradingPayload.Resources != null)
                    user.Account.Resources.Add(unit.TradingPayload.Resources);
                user.WorldData.Units.Remove(unit);
            }
        }

        #endregion

        #region Mines and radar

        /// <summary>
        /// A held mine or tower as its holder sees it: the note's data and the user's units in it.
        /// </summary>
        private Location ToLocation(LocationNote note)
        {
            DateTime collected;
            return new Location
            {
                Id = note.Id,
                GameData = new LocationGameData
                {
                    Finalized = note.Finalized,
                    Revision = note.Revision,
                    NormalizationTime = DateTime.UtcNow,
                    MapPos = note.MapPos,
                    Name = note.Name,
                    OccupantUserId = note.OccupantUserId,
                    OccupantAllianceId = note.OccupantAllianceId,
                    OccupationStartTime = note.OccupationStartTime,
                    MineData = note.MineInfo == null ? null : new LocationMineData
                    {
                        TypeId = note.MineInfo.TypeId,
                        ResourceTotal = note.MineInfo.ResourceTotal,
                        TimeFound = note.MineInfo.TimeFound,
                        TimeToLiveDays = note.MineInfo.TimeToLiveDays,
                        CollectedResourceLimit = note.MineInfo.CollectedResourceLimit,
                        CollectionTimeDelayHours = note.MineInfo.CollectionTimeDelayHours,
                        LastCollectionTime = _mineCollections.TryGetValue(note.Id, out collected) ? collected : (DateTime?)null
                    },
                    TowerData = note.TowerInfo == null ? null : TowerOf(note),
                    WorldData = new LocationWorldData
                    {
                        Units = _user.GameData.WorldData.Units.Where(unit => unit.TargetUserId == -note.Id).ToList()
                    }
                }
            };
        }

        /// <summary>
        /// The user's mine hands over its full store (no more than the mine holds), at most once
        /// in its collection delay.
        /// </summary>
        private int CollectMine(CollectMineResourcesCmd.Input input)
        {
            var note = Places.LocationNotes.FirstOrDefault(n => n.Id == input.LocationId && n.IsMine);
            if (note == null)
                throw new ServerFault(ErrorCode.Mine_MineNotFound, "No mine " + input.LocationId);
            if (note.OccupantUserId != _user.Id)
                throw new ServerFault(ErrorCode.Mine_UserIsNotMineOwner, "The user does not hold the mine");
            DateTime collected;
            DateTime now = DateTime.UtcNow;
            if (_mineCollections.TryGetValue(note.Id, out collected) && collected.AddHours(note.MineInfo.CollectionTimeDelayHours) > now)
                throw new ServerFault(ErrorCode.Mine_TooEarlyToCollect, "Too early to collect");

            var typeId = _data.Static.MineData.GetMineType(note.MineInfo.TypeId).ResourceType ?? ResourceTypeId.Money;
            int amount = (int)Math.Min(note.MineInfo.CollectedResourceLimit, note.MineInfo.ResourceTotal);
            note.MineInfo.ResourceTotal -= amount;
            _mineCollections[note.Id] = now;
            _user.GameData.Account.Resources.Add(Resources.FromType(typeId, amount));
            _revision++;
            return amount;
        }

        /// <summary>
        /// The mines in the radius of the user's radar level, with the users who hold them.
        /// </summary>
        private MapOutput RadarPlaces(UserGameData user)
        {
            var radar = user.Sector.SectorScene.SceneObjects.FirstOrDefault(o => o.TypeId == BuildingTypeId.BuildingIdIndustrialRadar);
            var type = _data.Static.SceneObjectTypes.FirstOrDefault(t => t.Id == BuildingTypeId.BuildingIdIndustrialRadar);
            int radius = radar == null || type == null ? 0 : type.BuildingInfo.LevelInfos[radar.Level - 1].MineRadarRadius ?? 0;
            var mines = user.MapPos == null ? new List<LocationNote>()
                : Places.LocationNotes.Where(note => note.IsMine && note.MapPos.GetDistance(user.MapPos) <= radius).ToList();
            var holders = mines.Where(note => note.OccupantUserId != null).Select(note => note.OccupantUserId.Value).ToList();
            return new MapOutput
            {
                LocationNotes = mines,
                UserNotes = Places.UserNotes.Where(note => holders.Contains(note.Id)).ToList()
            };
        }

        #endregion
    }
}
