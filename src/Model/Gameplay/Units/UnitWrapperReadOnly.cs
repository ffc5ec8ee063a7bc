/*
 * Answers read-only questions about the units in the user's world data: it filters them by owner,
 * target, state and troops order, sums troop counts, works out travel speeds and times, and checks
 * daily resource and army-size limits. The constructor keeps the user's data blocks and a
 * UserWrapper, whose Raid, Alliance, Skills, Vip, Technologies, Troops and Experience parts feed
 * the time, limit and attack checks. Most queries compare a unit's owner and target with
 * AppModel.UserId, so results are from that user's point of view. Travel time goes from a public
 * GetTimeSpan overload to GetSpeed, then to one core method that applies every cap in a fixed
 * order. The queries here do not raise the public events.
 */
using MapPos = Assets.Model.Base.Gameplay.Map.MapPos;
namespace Assets.Model.Gameplay.Units
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Assets.Model.Gameplay.Alliances.Data;
    using Assets.Model.Gameplay.Common;
    using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Model.Gameplay.Locations;
    using Assets.Model.Gameplay.Locations.Notes;
    using Assets.Model.Gameplay.Map;
    using Assets.Model.Gameplay.Misc;
    using Assets.Model.Gameplay.Normalization;
    using Assets.Model.Gameplay.Raids.Data;
    using Assets.Model.Gameplay.Static;
    using Assets.Model.Gameplay.Static.Data;
    using Assets.Model.Gameplay.Users;
    using Assets.Model.Gameplay.Users.Data;
    using Assets.Model.Gameplay.Users.Notes;
    using Assets.ViewModel.Controls.MainScene.Map;
    using TroopsOrderId = Assets.Model.Gameplay.Troops.TroopsOrderId;

    public abstract class UnitWrapperReadOnly
    {
        /// <summary>
        /// A raid location above the highest won raid level but at or below this level gets the
        /// fixed FastRaidLocationTime, whatever the distance.
        /// </summary>
        private const int FastRaidLocationMaxLevel = 5;
        protected static readonly Assets.Dependencies.Logging.ILog Log = Assets.Model.Common.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly TimeSpan FastRaidLocationTime = TimeSpan.FromSeconds(10d);

        protected readonly UserWorldData WorldData;
        protected readonly KnownUsersData KnownUsersData;
        protected readonly UserAccount AccountData;
        protected readonly UserCommonData CommonData;
        protected readonly ConstructionData ConstructionData;

        protected readonly UserWrapper User;

        /// <summary>
        /// Each data block passes through MustBeUpdatable before it is stored; the wrapper supplies
        /// raid, alliance, skill, VIP, technology and troop data for the time and limit
        /// calculations.
        /// </summary>
        protected UnitWrapperReadOnly(User user, UserWrapper userWrapper)
        {
            this.WorldData = user.GameData.WorldData.MustBeUpdatable();
            this.KnownUsersData = user.GameData.KnownUsersData.MustBeUpdatable();
            this.AccountData = user.GameData.Account.MustBeUpdatable();
            this.CommonData = user.GameData.CommonData.MustBeUpdatable();
            this.ConstructionData = user.GameData.ConstructionData.MustBeUpdatable();

            this.User = userWrapper;
        }

        public Assets.Model.Common.Events.UserEvent OnMapPosChanged = new Assets.Model.Common.Events.UserEvent("Units.OnMapPosChanged");
        public Assets.Model.Common.Events.UserEvent<Unit> OnUnitAdded = new Assets.Model.Common.Events.UserEvent<Unit>("Units.OnUnitAdded");
        public Assets.Model.Common.Events.UserEvent<Unit> OnUnitRemoved = new Assets.Model.Common.Events.UserEvent<Unit>("Units.OnUnitRemoved");
        public Assets.Model.Common.Events.UserEvent<Unit> OnUnitStateChanged = new Assets.Model.Common.Events.UserEvent<Unit>("Units.OnUnitStateChanged");
        public Assets.Model.Common.Events.UserEvent OnRobberyCounterChanged = new Assets.Model.Common.Events.UserEvent("Units.OnRobberyCounterChanged");

        /// <summary>
        /// AsReadOnly wraps the list, so callers cannot add or remove units through it.
        /// </summary>
        public IEnumerable<Unit> Get()
        {
            return this.WorldData.Units.AsReadOnly();
        }

        public int RobberyCounter
        {
            get { return this.WorldData.RobberyCounter; }
        }

        public System.DateTime LastDateVipRobCounterAdded
        {
            get { return this.WorldData.LastDateVipRobCounterAdded; }
        }
        public int CaravanQuantity
        {
            get { return this.ConstructionData.CaravanQuantity; }
        }
        public double CaravanCapacity
        {
            get { return this.ConstructionData.CaravanCapacity; }
        }
        public double CaravanSpeed
        {
            get { return this.ConstructionData.CaravanSpeed; }
        }
        public System.DateTime? NextAvailableRobberyDate
        {
            get { return this.WorldData.NextAvailableRobberyDate; }
        }

        /// <summary>
        /// Matches units of any owner that hold the target with an occupation order; List.Find
        /// returns null when none matches.
        /// </summary>
        public Unit FindOccupantUnit(long targetId)
        {
            return this.WorldData.Units.Find(unit => unit.TargetUserId == targetId && unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Occupation && unit.StateInTargetSector != null);
        }

        /// <summary>
        /// The current user's own troops sent to their own sector with the bunker order and now
        /// sitting there.
        /// </summary>
        public Unit FindInBunkerUnit()
        {
            return this.WorldData.Units.Find(unit => unit.StateInTargetSector != null
                                                     && unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Bunker && unit.OwnerUserId == AppModel.UserId
                                                     && unit.TargetUserId == AppModel.UserId && unit.TargetTypeId == MapObjectTypeId.UserOrLocation);
        }

        /// <summary>
        /// Matches any payload type and returns the first hit, or null.
        /// </summary>
        public Unit FindInSectorUnit(long ownerUserId, long targetUserId)
        {
            return this.WorldData.Units.FirstOrDefault(unit => unit.StateInTargetSector != null && unit.OwnerUserId == ownerUserId && unit.TargetUserId == targetUserId);
        }

        /// <summary>
        /// All of the current user's units currently sitting in some target sector, whatever their
        /// order or payload.
        /// </summary>
        public List<Unit> FindInSectorUnits()
        {
            var units = new List<Unit>();
            foreach (Unit unit in this.WorldData.Units)
            {
                if (unit.OwnerUserId == AppModel.UserId && unit.StateInTargetSector != null)
                {
                    units.Add(unit);
                }
            }

            return units;
        }

        public Dictionary<long, Unit> FindInLocationUnits()
        {
            var units = new Dictionary<long, Unit>();
            foreach (Unit unit in this.WorldData.Units)
            {
                if (unit.TargetIsLocation && unit.OwnerUserId == AppModel.UserId && unit.StateInTargetSector != null)
                {
                    // The key is the negated target id, so a target id of -42 gives key 42; a
                    // later unit for the same target overwrites an earlier one.
                    units[-unit.TargetUserId] = unit;
                }
            }

            return units;
        }

        /// <summary>
        /// Uses Math.Abs rather than negation on the target id; two occupying units on one location
        /// add that id twice, unlike the dictionary below.
        /// </summary>
        public List<long> FindOccupatedLocationIds()
        {
            var ids = new List<long>();
            foreach (Unit unit in this.WorldData.Units)
            {
                if (unit.OwnerUserId == AppModel.UserId && unit.StateInTargetSector != null && unit.TroopsPayload.Order == TroopsOrderId.Occupation && unit.TargetIsLocation)
                {
                    ids.Add(Math.Abs(unit.TargetUserId));
                }
            }

            return ids;
        }

        /// <summary>
        /// The same selection as FindOccupatedLocationIds, but keyed by location id, so each
        /// location keeps only its last matching unit.
        /// </summary>
        public Dictionary<long, Unit> FindInOccupatedLocationUnits()
        {
            var units = new Dictionary<long, Unit>();
            foreach (Unit unit in this.WorldData.Units)
            {
                if (unit.OwnerUserId == AppModel.UserId && unit.StateInTargetSector != null && unit.TroopsPayload.Order == TroopsOrderId.Occupation && unit.TargetIsLocation)
                {
                    units[Math.Abs(unit.TargetUserId)] = unit;
                }
            }

            return units;
        }

        public Unit GetUnit(long id)
        {
            return this.WorldData.Units.FirstOrDefault(u => u.UnitId == id);
        }

        /// <summary>
        /// Each flag argument removes a category whose bit is missing, and the Any and All defaults
        /// keep everything. Example with (Troops, InThisSector, Ally): another user's reinforcement
        /// sitting in this sector passes the direction checks, because it is neither moving forward
        /// nor back. If the user is not among its supporters, it also passes the InOtherSector,
        /// ThisUser and Enemy checks, so it is kept. A caravan is dropped at once because the
        /// Trading bit is missing.
        /// </summary>
        public List<Unit> GetUnits(UnitFilterTypeId unitType = UnitFilterTypeId.Any, UnitFilterStateId unitState = UnitFilterStateId.Any, UnitFilterOwnerId unitOwner = UnitFilterOwnerId.Any, TroopsOrderId troopsOrder = TroopsOrderId.All)
        {
            var resultUnits = new List<Unit>();
            foreach (Unit unit in this.WorldData.Units)
            {
                // Other users' intelligence units are always hidden, whatever filters are passed.
                if (unit.OwnerUserId != AppModel.UserId && unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Intelligence)
                {
                    continue;
                }

                if ((unitType & UnitFilterTypeId.Trading) != UnitFilterTypeId.Trading && unit.TradingPayload != null)
                {
                    continue;
                }

                if ((unitType & UnitFilterTypeId.Troops) != UnitFilterTypeId.Troops && unit.TroopsPayload != null)
                {
                    continue;
                }

                // Without Incoming, this drops the user's own units heading home and other users'
                // non-bunker troops moving toward the user.
                if ((unitState & UnitFilterStateId.Incoming) != UnitFilterStateId.Incoming)
                {
                    if (unit.OwnerUserId == AppModel.UserId && (unit.StateMovingBack != null || unit.StatePendingDepartureBack != null))
                    {
                        continue;
                    }

                    if (unit.TargetUserId == AppModel.UserId && unit.StateMovingForward != null && unit.TroopsPayload != null && unit.TroopsPayload.Order != TroopsOrderId.Bunker)
                    {
                        continue;
                    }
                }

                // A unit pending arrival goes through these outgoing checks even when Outgoing is
                // requested.
                if ((unitState & UnitFilterStateId.Outgoing) != UnitFilterStateId.Outgoing || unit.StatePendingArrival != null)
                {
                    if (unit.OwnerUserId == AppModel.UserId && unit.StateMovingForward != null)
                    {
                        continue;
                    }

                    if (unit.TargetUserId == AppModel.UserId && unit.StateMovingBack != null && unit.TroopsPayload != null && unit.TroopsPayload.Order != TroopsOrderId.Bunker)
                    {
                        continue;
                    }

                    // Troops the user takes part in as a supporter count as outgoing, so they are
                    // dropped here.
                    if (unit.TroopsPayload != null && unit.TroopsPayload.IsSupportedBy(AppModel.UserId))
                    {
                        continue;
                    }
                }

                // Only troops are dropped; caravans sitting in the user's sector stay even without
                // InThisSector.
                if ((unitState & UnitFilterStateId.InThisSector) != UnitFilterStateId.InThisSector && unit.TargetUserId == AppModel.UserId && unit.StateInTargetSector != null)
                {
                    if (unit.TroopsPayload != null)
                    {
                        continue;
                    }
                }

                if ((unitState & UnitFilterStateId.InOtherSector) != UnitFilterStateId.InOtherSector && unit.TargetUserId != AppModel.UserId && unit.StateInTargetSector != null)
                {
                    continue;
                }

                if ((unitOwner & UnitFilterOwnerId.ThisUser) != UnitFilterOwnerId.ThisUser && unit.OwnerUserId == AppModel.UserId)
                {
                    continue;
                }

                // Without Ally, this drops other users' caravans and their reinforcements that the
                // user does not support.
                if ((unitOwner & UnitFilterOwnerId.Ally) != UnitFilterOwnerId.Ally && unit.OwnerUserId != AppModel.UserId)
                {
                    if (unit.TradingPayload != null || (unit.TroopsPayload != null && !unit.TroopsPayload.IsSupportedBy(AppModel.UserId) && unit.TroopsPayload.Order == TroopsOrderId.Reinforcement))
                    {
                        continue;
                    }
                }

                // Without Enemy, this drops other users' non-reinforcement troops that the user
                // does not support.
                if ((unitOwner & UnitFilterOwnerId.Enemy) != UnitFilterOwnerId.Enemy && unit.OwnerUserId != AppModel.UserId)
                {
                    if (unit.TroopsPayload != null && !unit.TroopsPayload.IsSupportedBy(AppModel.UserId) && unit.TroopsPayload.Order != TroopsOrderId.Reinforcement)
                    {
                        continue;
                    }
                }

                // The order filter only applies to troop units; caravans pass it.
                if (unit.TroopsPayload != null && troopsOrder != unit.TroopsPayload.Order && troopsOrder != TroopsOrderId.All)
                {
                    continue;
                }

                resultUnits.Add(unit);
            }

            return resultUnits;
        }

        /// <summary>
        /// The user's own units add all their troops; another user's unit adds only the contingent
        /// the user supports in it; caravans add nothing.
        /// </summary>
        public Troops.Troops UnitsToTroops(UserReadContext cx, List<Unit> units)
        {
            var troops = new Troops.Troops();
            foreach (Unit unit in units)
            {
                if (unit.TroopsPayload != null)
                {
                    if (unit.OwnerUserId == AppModel.UserId)
                    {
                        troops.AddTroops(unit.TroopsPayload.Troops);
                    }
                    else
                    {
                        var supportTroops = unit.TroopsPayload.GetSupportTroops(AppModel.UserId);
                        if (supportTroops != null)
                        {
                            troops.AddTroops(supportTroops.Troops);
                        }
                    }
                }
            }

            return troops;
        }

        /// <summary>
        /// Chooses fastMoving before delegating. For a raid location, it returns the fixed 10
        /// seconds for new low levels, and is otherwise fast. A negative target id is always fast.
        /// For a user target, only a null payload, reinforcement or return can be fast: either the
        /// target is in the friend list, or the current user and the target both hold alliance
        /// ranks numerically below Officer. Attacks on users are never fast.
        /// </summary>
        public TimeSpan GetTimeSpan(Payloads.TroopsPayload payload, long targetId, MapObjectTypeId targetTypeId, MapPos from, MapPos to, bool includingBunkerTroops = false, bool isDynamicMine = false)
        {
            bool fastMoving = false;
            if (targetTypeId == MapObjectTypeId.RaidLocation)
            {
                // The indexer result is checked for null, so an unknown raid location falls
                // through to fast moving.
                RaidLocation raidLocation = this.User.Raid[targetId];
                int maxWonLevel = this.User.Raid.MaxWonLevel;
                if (raidLocation != null && raidLocation.Level > maxWonLevel && raidLocation.Level <= FastRaidLocationMaxLevel)
                {
                    // Returned before the core calculation, so neither the 24-hour cap nor the
                    // 1-minute floor applies.
                    return FastRaidLocationTime;
                }

                fastMoving = true;
            }
            else if (targetId < 0)
            {
                fastMoving = true;
            }
            else if (targetTypeId == MapObjectTypeId.UserOrLocation)
            {
                if (payload == null || payload.Order == TroopsOrderId.Reinforcement || payload.Order == TroopsOrderId.Return)
                {
                    if (this.KnownUsersData.FriendUserIds != null)
                    {
                        fastMoving = this.KnownUsersData.FriendUserIds.Contains(targetId);
                    }

                    if (!fastMoving && this.User.Alliance.UserInAlliance)
                    {
                        if (this.User.Alliance.UserRankId != null && (int)this.User.Alliance.UserRankId < (int)AllianceMemberRankId.Officer)
                        {
                            // Only members whose rank id is below Officer are candidates, so a
                            // target at Officer rank or above is never fast.
                            fastMoving = this.User.Alliance.Membership.Members.Where(m => (int)m.RankId < (int)AllianceMemberRankId.Officer).Select(m => m.UserId).Contains(targetId);
                        }
                    }
                }
            }

            return this.GetTimeSpan(payload, from, to, fastMoving, includingBunkerTroops, isDynamicMine);
        }

        /// <summary>
        /// A caravan's speed comes from its own payload, and the caller chooses fastMoving.
        /// </summary>
        public TimeSpan GetTimeSpan(Payloads.TradingPayload payload, MapPos from, MapPos to, bool fastMoving = false, bool includingBunkerTroops = false)
        {
            return this.GetTimeSpan(from, to, payload.CaravanSpeed, fastMoving, includingBunkerTroops);
        }

        private TimeSpan GetTimeSpan(Payloads.TroopsPayload payload, MapPos from, MapPos to, bool fastMoving, bool includingBunkerTroops, bool isDynamicMine)
        {
            double speed = this.GetSpeed(payload, isDynamicMine);
            return this.GetTimeSpan(from, to, speed, fastMoving, includingBunkerTroops);
        }

        /// <summary>
        /// Steps run in order: distance over speed gives minutes, bunker time is added, the total
        /// is capped at 24 hours, fast moving divides by 24, and the result is raised to at least 1
        /// minute. Example: distance 300 at speed 2 gives 150 minutes, or 6.25 minutes when fast.
        /// Distance 6000 gives 50 hours, capped to 24, then 1 hour when fast, so a fast trip never
        /// exceeds an hour.
        /// </summary>
        private TimeSpan GetTimeSpan(MapPos from, MapPos to, double speed, bool fastMoving, bool includingBunkerTroops)
        {
            double distance = GetDistance(from, to);

            TimeSpan time = TimeSpan.FromMinutes(distance / speed);
            if (includingBunkerTroops)
            {
                time = time.Add(StaticData.Current.BunkerUnitTime);
            }

            // Move limit max to 1 day
            if (time.TotalHours > 24)
            {
                time = TimeSpan.FromHours(24);
            }

            if (fastMoving)
            {
                // Dividing ticks keeps sub-second precision that a TimeSpan.FromHours round trip
                // could lose.
                time = new TimeSpan(time.Ticks / 24);
            }

            if (time.TotalMinutes < 1)
            {
                time = TimeSpan.FromMinutes(1);
            }

            return time;
        }

        /// <summary>
        /// Converts to MapPosStruct so both overloads share one formula.
        /// </summary>
        public static double GetDistance(MapPos pos1, MapPos pos2)
        {
            return GetDistance(new MapPosStruct(pos1), new MapPosStruct(pos2));
        }

        /// <summary>
        /// Straight-line Euclidean distance, for example (0,0) to (3,4) gives 5.
        /// </summary>
        public static double GetDistance(MapPosStruct pos1, MapPosStruct pos2)
        {
            double a = pos2.X - pos1.X;
            double b = pos2.Y - pos1.Y;
            return Math.Sqrt(a * a + b * b);
        }

        /// <summary>
        /// A payload moves at its slowest contingent: the main troops and each support group are
        /// measured separately, and the minimum is taken.
        /// </summary>
        public double GetSpeed(Payloads.TroopsPayload payload, bool isDynamicMine = false)
        {
            double speed = this.GetSpeed(payload.Troops, isDynamicMine);
            if (payload.SupportTroops != null)
            {
                foreach (Payloads.SupportTroops supportTroops in payload.SupportTroops)
                {
                    speed = Math.Min(speed, this.GetSpeed(supportTroops.Troops, isDynamicMine));
                }
            }

            return speed;
        }

        /// <summary>
        /// The slowest member's speed. On the way to a dynamic mine each type moves at its speed
        /// with the mine bonuses (TroopsWrapperReadOnly.GetSpeed).
        /// </summary>
        public double GetSpeed(Troops.Troops troops, bool isDynamicMine)
        {
            if (!isDynamicMine)
            {
                return this.GetSpeed(troops);
            }

            // Starts at Double.MaxValue, so troops with no types return MaxValue, and the core
            // time formula then yields the 1-minute floor.
            double speed = Double.MaxValue;
            foreach (int troopsTypeId in troops.CountByType.Keys)
            {
                speed = Math.Min(speed, this.User.Troops.GetSpeed(StaticData.GetObjectType(troopsTypeId), true));
            }

            return speed;
        }

        /// <summary>
        /// The speed argument acts as an upper bound, and the result is the minimum of it and each
        /// type's boosted speed. Base speed is the type's level-1 speed, and the skill and VIP
        /// percentages add together. Example: base 10, skill 20 and VIP 10 give 10 * 1.3 = 13.
        /// </summary>
        public double GetSpeed(Troops.Troops troops, double speed = Double.MaxValue)
        {
            Dictionary<int, double> troopsSpeedBonuses = this.User.Skills.GetTroopsMovementSpeedBonus(troops.CountByType.Keys);
            double vipBonus = this.User.Vip.GetSpeedBonus();

            foreach (KeyValuePair<int, long> troopsTypeIdAndCount in troops.CountByType)
            {
                var troopsType = StaticData.GetObjectType(troopsTypeIdAndCount.Key);

                var troopsSpeed = troopsType.TroopsInfo.GetLevelInfo(1).Speed;

                double skillBonus = 0;
                if (troopsSpeedBonuses != null)
                {
                    // Indexes the bonus dictionary directly, so a non-null dictionary must hold
                    // every type id in CountByType, or a KeyNotFoundException is thrown.
                    skillBonus += troopsSpeedBonuses[troopsTypeIdAndCount.Key];
                }

                troopsSpeed = troopsSpeed * (1 + (skillBonus / 100) + (vipBonus / 100));

                if (troopsSpeed < speed)
                {
                    speed = troopsSpeed;
                }
            }

            return speed;
        }

        /// <summary>
        /// Adds each count after casting it from long to int, so the sum is in int range.
        /// </summary>
        public int GetTroopsAmount(Dictionary<int, long> troopsDictionary)
        {
            int sum = 0;
            foreach (KeyValuePair<int, long> troopType in troopsDictionary)
            {
                sum += (int)troopType.Value;
            }

            return sum;
        }

        /// <summary>
        /// Goes through GetUnits with only the Ally owner bit, so the user's own units, enemies'
        /// troops and troops the user supports are excluded; what remains is other users'
        /// reinforcement troops sitting in this user's sector.
        /// </summary>
        public int GetAllyTroopsInSectorAmount()
        {
            int sum = 0;
            List<Unit> allyUnits = this.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.InThisSector, UnitFilterOwnerId.Ally);
            if (allyUnits.Count == 0)
            {
                return sum;
            }

            foreach (Unit unit in allyUnits)
            {
                foreach (KeyValuePair<int, long> troopsTypeIdAndCount in unit.TroopsPayload.Troops.CountByType)
                {
                    sum += (int)troopsTypeIdAndCount.Value;
                }
            }

            return sum;
        }

        /// <summary>
        /// Reads the units list of the given location, not of this user; with onlyThisUser false,
        /// every unit sitting there counts. Each selected unit's TroopsPayload is dereferenced, so
        /// all of them must carry troops.
        /// </summary>
        public int GetAllyTroopsInEmitterAmount(Location location, bool onlyThisUser)
        {
            int sum = 0;
            var allCurrentUserInTargetLocation = new List<Unit>(location.GameData.WorldData.Units.Where(unit => unit.StateInTargetSector != null && (!onlyThisUser || unit.OwnerUserId == AppModel.UserId)));

            if (allCurrentUserInTargetLocation.Count == 0)
            {
                return sum;
            }

            foreach (Unit unit in allCurrentUserInTargetLocation)
            {
                foreach (KeyValuePair<int, long> troopsTypeIdAndCount in unit.TroopsPayload.Troops.CountByType)
                {
                    sum += (int)troopsTypeIdAndCount.Value;
                }
            }

            return sum;
        }

        /// <summary>
        /// Sums the user's own bunker-order troops in the user's sector, with each unit counted
        /// through GetTroopsAmount.
        /// </summary>
        public int GetTroopsInBunkerAmount()
        {
            List<Unit> units = this.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.InThisSector, UnitFilterOwnerId.ThisUser, TroopsOrderId.Bunker);
            int sum = 0;
            for (int i = 0; i < units.Count; i++)
            {
                sum += this.GetTroopsAmount(units[i].TroopsPayload.Troops.CountByType);
            }

            return sum;
        }

        public int GetMovingCaravansCount()
        {
            return this.GetMovingCaravans().Count();
        }

        /// <summary>
        /// The user's caravans moving out, coming back or being canceled; caravans sitting at a
        /// target are left out.
        /// </summary>
        public IEnumerable<Unit> GetMovingCaravans()
        {
            return this.WorldData.Units.Where(u => u.OwnerUserId == AppModel.UserId && u.TradingPayload != null && (u.StateMovingBack != null || u.StateMovingForward != null || u.StateCanceling != null));
        }

        public int GetMovingAttacksCount()
        {
            return this.GetMovingAttacks().Count();
        }

        /// <summary>
        /// The user's own troop movements toward another target, excluding bunker and intelligence
        /// orders and target id 0; units returning home are not counted.
        /// </summary>
        public IEnumerable<Unit> GetMovingAttacks()
        {
            return this.WorldData.Units.Where(u => u.OwnerUserId == AppModel.UserId && u.TroopsPayload != null &&
                                                   u.TroopsPayload.Order != TroopsOrderId.Bunker && u.TroopsPayload.Order != TroopsOrderId.Intelligence &&
                                                   u.OwnerUserId != u.TargetUserId && u.TargetUserId != 0 &&
                                                   (u.StateMovingForward != null || u.StateCanceling != null));
        }

        /// <summary>
        /// Other players' reinforcements on their way to this user (the incoming ally troops).
        /// </summary>
        public int GetMovingReinforcementCount()
        {
            return GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Incoming, UnitFilterOwnerId.Ally, TroopsOrderId.Reinforcement).Count;
        }

        /// <summary>
        /// Other players' caravans on their way to this user.
        /// </summary>
        public int GetForeignCaravansCount()
        {
            return GetUnits(UnitFilterTypeId.Trading, UnitFilterStateId.Incoming, UnitFilterOwnerId.Ally).Count;
        }

        /// <summary>
        /// How many mines this user's occupation troops hold or are heading to; with
        /// exceptLocation the given mine is not counted.
        /// </summary>
        public int GetOccupationMineTargetsCount(long locationId, bool exceptLocation)
        {
            // Distinct counts each mine once even when several units target it; TargetLocationId
            // must have a value for every location-targeting unit selected.
            return this.WorldData.Units
                .Where(u => u.OwnerUserId == AppModel.UserId && u.TargetIsLocation && u.TroopsPayload != null
                            && u.TroopsPayload.Order == TroopsOrderId.Occupation
                            && (u.StateInTargetSector != null || u.StateMovingForward != null))
                .Select(u => u.TargetLocationId.Value)
                .Where(id => !exceptLocation || id != locationId)
                .Distinct()
                .Count();
        }

        /// <summary>
        /// An unknown unit id gives false rather than an exception.
        /// </summary>
        public bool IsCancelable(long unitId)
        {
            var unit = GetUnit(unitId);
            return unit != null && unit.IsCancelable;
        }

        public int GetMovingReconCount()
        {
            return this.GetMovingRecon().Count();
        }

        /// <summary>
        /// The user's intelligence units going out or being canceled; returning recon is not
        /// counted.
        /// </summary>
        public IEnumerable<Unit> GetMovingRecon()
        {
            return this.WorldData.Units.Where(
                u => u.OwnerUserId == AppModel.UserId &&
                     u.TroopsPayload != null &&
                     u.TroopsPayload.Order == TroopsOrderId.Intelligence &&
                     (u.StateMovingForward != null ||
                      u.StateCanceling != null));
        }

        public bool ReachedTotalDailyResourceCaravansLimit()
        {
            StaticKnownUsersData knownUsersData = StaticData.Current.KnownUsersData;
            // Uses >=, so the limit is reached once the count sent today equals the static daily
            // limit.
            return this.WorldData.ResourceCaravansSentToday >= knownUsersData.ResourceCaravansTotalDailyLimit;
        }

        /// <summary>
        /// Returns how far each of money, uranium and titanite would go past its daily incoming
        /// limit, counting what has already arrived today. ThresholdMin against Resources.Zero
        /// keeps amounts under the limit from turning negative, and all other slots are zero.
        /// Example: with a money limit of 1000, 800 received and 300 sent, the money result is 100.
        /// Input whose Capacity is zero or less is returned as given.
        /// </summary>
        public Resources GetResoucesAmountToReturn(Resources resources)
        {
            if (resources.Capacity() <= 0)
            {
                return resources;
            }

            var money = resources.Money + WorldData.IncomingResourcesToday.Money - AppModel.Settings.Features.Unit.DailyIncomingMoneyLimit;
            var uranium = resources.Uranium + WorldData.IncomingResourcesToday.Uranium - AppModel.Settings.Features.Unit.DailyIncomingUraniumLimit;
            var titanite = resources.Titanite + WorldData.IncomingResourcesToday.Titanite - AppModel.Settings.Features.Unit.DailyIncomingTitaniteLimit;
            var overlimit = new Resources(0, money, uranium, titanite, 0, 0);
            overlimit.ThresholdMin(Resources.Zero);

            return overlimit;
        }

        public bool IsDailyLimitExceeded(Resources resources)
        {
            // Strict comparisons: landing exactly on a limit, such as 800 received plus 200 sent
            // against 1000, is not exceeded.
            return resources.Money + WorldData.IncomingResourcesToday.Money > AppModel.Settings.Features.Unit.DailyIncomingMoneyLimit
                   || resources.Uranium + WorldData.IncomingResourcesToday.Uranium > AppModel.Settings.Features.Unit.DailyIncomingUraniumLimit
                   || resources.Titanite + WorldData.IncomingResourcesToday.Titanite > AppModel.Settings.Features.Unit.DailyIncomingTitaniteLimit;
        }

        public bool TroopsLimitIsReached(UserReadContext user, int target, Payloads.TroopsPayload payload, Troops.Troops bunkerTroops = null)
        {
            return TroopsLimitIsReached(target, payload, bunkerTroops);
        }

        /// <summary>
        /// Returns false when the money upkeep of the combined troops exceeds the applicable limit,
        /// and true otherwise. Upkeep money is negative, so it is compared with the negated limit:
        /// with a limit of 500, upkeep -620 gives false and -400 gives true. A limit of 0 skips its
        /// check. A target below zero is looked up as a location note under the negated id.
        /// </summary>
        public bool TroopsLimitIsReached(int target, Payloads.TroopsPayload payload, Troops.Troops bunkerTroops = null)
        {
            LocationNote location = null;
            if (target < 0)
            {
                location = AppModel.LocationNotes[-target];
            }

            var armySizeLimit = this.User.Technologies.GetArmySizeLimit();

            if (location != null && location.TowerInfo != null)
            {
                // Emitter limits are indexed by tower level minus one, so a level 1 tower uses
                // entry 0.
                int armySizeTower = armySizeLimit.EmitterLimits[location.TowerInfo.Level - 1];

                if (armySizeTower != 0)
                {
                    // The total starts from a Troops built from the payload troops, or an empty
                    // one when they are null, then each support group's troops are added.
                    var troopsWithSupport = payload.SupportTroops != null ? payload.SupportTroops.Aggregate(new Troops.Troops(payload.Troops ?? new Troops.Troops()), (t, s) =>
                        {
                            t.AddTroops(s.Troops);
                            return t;
                        }) : new Troops.Troops(payload.Troops);

                    if (bunkerTroops != null)
                    {
                        troopsWithSupport.AddTroops(bunkerTroops);
                    }

                    var troopsUpkeep = NEventBase.CalculatePureTroopsConsumption(troopsWithSupport);
                    var moneyUpkeep = Math.Round(troopsUpkeep.Money);

                    // The Epsilon test excludes zero upkeep, so empty troops never fail the check.
                    if (moneyUpkeep < -armySizeTower && Math.Abs(moneyUpkeep) > double.Epsilon)
                    {
                        return false;
                    }
                }
            }
            else
            {
                int limitMoneyUpkeepSingle = armySizeLimit.SingleLimit;
                int limitMoneyUpkeepCoopereativeMine = armySizeLimit.CooperativeMineLimit;

                // The single limit applies only to payloads without support troops, and the
                // cooperative limit below only to payloads with them; exactly one of the two can
                // apply.
                if (limitMoneyUpkeepSingle != 0 && payload.SupportTroops == null)
                {
                    var unitsUpkeep = new Resources();

                    if (payload.Troops != null)
                    {
                        unitsUpkeep.Add(NEventBase.CalculatePureTroopsConsumption(payload.Troops));
                    }

                    if (bunkerTroops != null)
                    {
                        unitsUpkeep.Add(NEventBase.CalculatePureTroopsConsumption(bunkerTroops));
                    }

                    var moneyUpkeep = Math.Round(unitsUpkeep.Money);

                    if (moneyUpkeep < -limitMoneyUpkeepSingle && Math.Abs(moneyUpkeep) > double.Epsilon)
                    {
                        return false;
                    }
                }

                if (limitMoneyUpkeepCoopereativeMine != 0 && payload.SupportTroops != null)
                {
                    var troopsWithSupport = payload.SupportTroops.Aggregate(new Troops.Troops(payload.Troops), (t, s) =>
                    {
                        t.AddTroops(s.Troops);
                        return t;
                    });

                    if (bunkerTroops != null)
                    {
                        troopsWithSupport.AddTroops(bunkerTroops);
                    }

                    var troopsUpkeep = NEventBase.CalculatePureTroopsConsumption(troopsWithSupport);
                    var moneyUpkeep = Math.Round(troopsUpkeep.Money);

                    if (moneyUpkeep < -limitMoneyUpkeepCoopereativeMine && Math.Abs(moneyUpkeep) > double.Epsilon)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the limit value that TroopsLimitIsReached would check for the same target: the
        /// tower's emitter limit for a location with a tower, otherwise the cooperative or single
        /// limit.
        /// </summary>
        public int GetTroopsLimitConsumption(int target, bool isCooperativeAttack = false)
        {
            LocationNote location = null;
            if (target < 0)
            {
                location = AppModel.LocationNotes[-target];
            }

            var armySizeLimit = this.User.Technologies.GetArmySizeLimit();

            if (location != null && location.TowerInfo != null)
            {
                return armySizeLimit.EmitterLimits[location.TowerInfo.Level - 1];
            }

            return isCooperativeAttack ? armySizeLimit.CooperativeMineLimit : armySizeLimit.SingleLimit;
        }

        public bool CanAttack(UserNote note)
        {
            // Attacking is refused only when all three hold: the target is not in the enemy list
            // with an EditTime set, the target is under novice protection, and the current user is
            // not. So a protected user can still attack another protected user, and a listed enemy
            // can always be attacked.
            if ((this.KnownUsersData.EnemyUserData.Any(x => x.UserId == note.Id && x.EditTime != null) == false) && 
                AppModel.UserNotes.IsUserUnderNoviceProtection(note) && 
                !this.User.Experience.IsUserUnderNoviceProtection())
            {
                return false;
            }

            return true;
        }
    }
}
