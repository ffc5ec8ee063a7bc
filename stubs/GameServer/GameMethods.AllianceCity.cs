// A stand-in for the game's server: the alliance city's methods (build, upgrade, boost, cash, rename, move).
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Alliances.Cities.Commands;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Locations.World;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Units;
using Assets.Model.Gameplay.Users.Data;
using Void = Assets.Model.Network.GameServer.Void;

namespace GameServerStub
{
    /// <summary>
    /// The city is its location (level, upgrade times, name, place), its note on the map and the
    /// alliance's city data (its id, cash, upgrade flag). Each change moves the location's revision,
    /// so that GetAllianceCity sends it again, and a change of the alliance's data moves the
    /// alliance's. An upgrade ends when it is boosted, or at the first request after its time.
    /// </summary>
    public sealed partial class GameMethods
    {
        /// <summary>
        /// An alliance as the stand-in holds it now, with its city and the city's note (null for an
        /// unknown id).
        /// </summary>
        public StandInAlliance HeldAlliance(long allianceId)
        {
            lock (_lock)
                return _alliances.FirstOrDefault(a => a.Id == allianceId);
        }

        partial void RegisterAllianceCity()
        {
            // The alliance's commands: the client makes no edit of its own, so the whole alliance comes back.
            AllianceCommand<CreateAllianceCityCmd.Input, Void>("CreateCity", (alliance, input) =>
            {
                RequireRank(alliance, AllianceMemberRankId.Leader);
                if (alliance.City != null)
                    throw new ServerFault(ErrorCode.AllianceCity_OperationIsNotPermitted, "The alliance has a city");
                RequireFreeCityPlace(input.Pos);
                BuildCity(alliance, input.Pos);
                return null;
            }, true);
            AllianceCommand<Void, AllianceResources>("UpgradeCity", (alliance, input) =>
            {
                RequireCityPermission(CityOf(_user.GameData));
                StartUpgrade(alliance);
                return alliance.Data.AllianceCityData.Resources;
            }, true);

            UserCommand<Void, Resources>("BoostCityUpgrade", (user, input) =>
            {
                var alliance = CityOf(user);
                var city = alliance.City.GameData.AllianceCityData;
                if (city.UpgradeFinishTime == null)
                    throw new ServerFault(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "The city is not upgrading");
                var price = Resources.FromGoldMoney(InstantPrice((city.UpgradeFinishTime.Value - DateTime.UtcNow).TotalHours));
                Pay(user, price);
                FinishUpgrade(alliance);
                return price;
            });
            UserCommand<BuyCashCmd.Input, Resources>("BuyCash", (user, input) =>
            {
                var alliance = CityOf(user);
                if (input.UpgradeCity)
                    RequireCityPermission(alliance);
                var resources = alliance.Data.AllianceCityData.Resources ?? (alliance.Data.AllianceCityData.Resources = new AllianceResources());
                double missing = NextLevel(alliance).UpgradePriceCash - resources.Cash;
                if (missing <= 0)
                    throw new ServerFault(ErrorCode.AllianceCity_CannotBuyCash, "No need to buy more cash");
                var price = Resources.FromGoldMoney(missing * _data.Static.AllianceCityData.AllianceCashPriceCrystals);
                Pay(user, price);
                resources.Cash += missing;
                if (input.UpgradeCity)
                    StartUpgrade(alliance);
                AllianceChanged(alliance);
                return price;
            });
            UserCommand<RenameCityCmd.Input, RenameCityCmd.Output>("RenameCity", (user, input) =>
            {
                var alliance = CityOf(user);
                if (string.IsNullOrEmpty(input.Name) || input.Name.Length > 40)
                    throw new ServerFault(ErrorCode.AllianceCity_TooLongName, "Too long alliance city name");
                RequireCityPermission(alliance);
                var price = _data.Static.AllianceCityData.RenamePrice;
                Pay(user, price);
                alliance.City.GameData.Name = alliance.CityNote.Name = input.Name;
                CityChanged(alliance);
                return new RenameCityCmd.Output { Price = price };
            });
            UserCommand<TeleportCityCmd.Input, TeleportCityCmd.Output>("TeleportCity", (user, input) =>
            {
                var alliance = CityOf(user);
                RequireCityPermission(alliance);
                RequireFreeCityPlace(input.Pos);
                TakeItems(user, (int)BlackMarketItemId.CityTeleporting, 1, ErrorCode.BlackMarket_CannotFindBoughtItem);
                alliance.City.GameData.MapPos = alliance.CityNote.MapPos = input.Pos;
                alliance.City.GameData.AllianceCityData.LastTeleportationTime = DateTime.UtcNow;
                CityChanged(alliance);
                return new TeleportCityCmd.Output { UsedItemTypeId = BlackMarketItemId.CityTeleporting };
            });
        }

        /// <summary>
        /// The user's alliance, which must have a city.
        /// </summary>
        private StandInAlliance CityOf(UserGameData user)
        {
            var alliance = _alliances.FirstOrDefault(a => a.Id == user.AllianceData.AllianceId);
            if (alliance == null)
                throw new ServerFault(ErrorCode.Alliance_UserIsNotAllianceMember, "Not in alliance");
            if (alliance.City == null)
                throw new ServerFault(ErrorCode.AllianceCity_AllianceHasNoCity, "The alliance has no city");
            return alliance;
        }

        /// <summary>
        /// The leader, or a rank whose permissions hold the city's, as the client's own check has it.
        /// </summary>
        private void RequireCityPermission(StandInAlliance alliance)
        {
            var rank = alliance.Data.MembershipData.Members.First(m => m.UserId == _user.Id).RankId;
            AlliancePermissionType allowed;
            if (rank != AllianceMemberRankId.Leader && !(alliance.Data.PermissionData.PermissionByRank.TryGetValue(rank, out allowed)
                && (allowed & AlliancePermissionType.AllianceCity) != 0))
                throw new ServerFault(ErrorCode.AllianceCity_OperationIsNotPermitted, "Operation not permitted");
        }

        private void RequireFreeCityPlace(MapPos pos)
        {
            if (pos == null || Places.LocationNotes.Any(n => pos.Equals(n.MapPos)) || AllUserNotes().Any(n => pos.Equals(n.MapPos)))
                throw new ServerFault(ErrorCode.AllianceCity_PositionIsTaken, "Position taken");
        }

        private AllianceCityLevelInfo NextLevel(StandInAlliance alliance)
        {
            var info = _data.Static.AllianceCityData.GetCityLevelInfo(alliance.City.GameData.AllianceCityData.Level + 1);
            if (info == null)
                throw new ServerFault(ErrorCode.AllianceCity_CityIsAlreadyOnMaxlevel, "City is already on max level");
            return info;
        }

        /// <summary>
        /// A new city of the static data's default name and level on the place, with its note on
        /// the map, as the client's own creation event builds it.
        /// </summary>
        private void BuildCity(StandInAlliance alliance, MapPos pos)
        {
            var statics = _data.Static.AllianceCityData;
            long id = Places.LocationNotes.Select(n => n.Id).DefaultIfEmpty().Max() + 1;
            var now = DateTime.UtcNow;
            alliance.City = new Location
            {
                Id = id,
                GameData = new LocationGameData
                {
                    Revision = 1, NormalizationTime = now, MapPos = pos, Name = statics.DefaultName, OccupantAllianceId = alliance.Id,
                    WorldData = new LocationWorldData { Units = new List<Unit>() },
                    AllianceCityData = new LocationCityData
                    {
                        AllianceId = alliance.Id, TimeCreated = now, Level = statics.DefaultCityLevel, HighestLevel = statics.DefaultCityLevel,
                        TechnologyData = new CityTechnologyData
                        {
                            Technologies = new List<AllianceCityTechnology>(), EffectiveTechnologyLevelsHistory = new List<EffectiveTechnologyLevelHistoryItem>()
                        },
                        UpgradeResources = new Dictionary<int, AllianceResources>()
                    }
                }
            };
            alliance.CityNote = new LocationNote
            {
                Id = id, Revision = 1, MapPos = pos, Name = statics.DefaultName, OccupantAllianceId = alliance.Id,
                CityInfo = new LocationNoteCityData { AllianceId = alliance.Id, TimeCreated = now, Level = statics.DefaultCityLevel }
            };
            Places.LocationNotes.Add(alliance.CityNote);
            alliance.Data.AllianceCityData.AllianceCityId = alliance.Note.AllianceCityId = id;
            alliance.Data.AllianceCityData.Resources = new AllianceResources();
        }

        /// <summary>
        /// The next level's cash is taken and the upgrade runs for its hours from now.
        /// </summary>
        private void StartUpgrade(StandInAlliance alliance)
        {
            var info = NextLevel(alliance);
            var resources = alliance.Data.AllianceCityData.Resources;
            if (alliance.Data.AllianceCityData.AllianceCityUpgrading || resources == null || resources.Cash < info.UpgradePriceCash)
                throw new ServerFault(ErrorCode.Generic_NotEnoughResources, "The city cannot be upgraded");
            resources.Cash -= info.UpgradePriceCash;
            alliance.Data.AllianceCityData.AllianceCityUpgrading = true;
            var city = alliance.City.GameData.AllianceCityData;
            city.UpgradeStartTime = DateTime.UtcNow;
            city.UpgradeFinishTime = city.UpgradeStartTime.Value.AddHours(info.UpgradeTimeHrs);
            CityChanged(alliance);
        }

        /// <summary>
        /// The upgrades whose time has come end, as the user's own constructions do before each
        /// request (GameMethods.City.cs).
        /// </summary>
        private void FinishDueUpgrades()
        {
            var now = DateTime.UtcNow;
            foreach (var alliance in _alliances.Where(a => a.City != null && a.City.GameData.AllianceCityData.UpgradeFinishTime <= now))
                FinishUpgrade(alliance);
        }

        /// <summary>
        /// The city takes its next level (the note too) and the alliance's upgrade flag goes.
        /// </summary>
        private void FinishUpgrade(StandInAlliance alliance)
        {
            var city = alliance.City.GameData.AllianceCityData;
            city.HighestLevel = Math.Max(city.HighestLevel, ++city.Level);
            city.UpgradeStartTime = city.UpgradeFinishTime = null;
            alliance.CityNote.CityInfo.Level = city.Level;
            alliance.Data.AllianceCityData.AllianceCityUpgrading = false;
            AllianceChanged(alliance);
        }

        /// <summary>
        /// The gold of the hours left at the static data's hourly rate for them (the first step of
        /// its table they reach, the last past it: the data's rates are flat, as the client's curve
        /// then is), the least price or rounded up to 5 gold, as the client rounds it.
        /// </summary>
        private double InstantPrice(double hours)
        {
            var statics = _data.Static;
            int step = Array.FindIndex(statics.InstantObjectHours, h => hours <= h);
            double price = hours * statics.InstantObjectPricePerHour[step < 0 ? statics.InstantObjectPricePerHour.Length - 1 : step];
            return price < statics.InstantObjectMinPrice ? statics.InstantObjectMinPrice : Math.Ceiling(price / 5) * 5;
        }

        private void CityChanged(StandInAlliance alliance)
        {
            alliance.CityNote.Revision = ++alliance.City.GameData.Revision;
        }

        private void AllianceChanged(StandInAlliance alliance)
        {
            CityChanged(alliance);
            alliance.Note.Revision = ++alliance.Data.Revision;
        }
    }
}
