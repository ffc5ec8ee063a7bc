/*
 * Keeps the current user's units (troop and trading movements) in world data and applies their
 * effects on the user's troops, resources and drawing parts. CreateUnit allocates an id, Load
 * deducts what a unit carries, and Add stores the unit and queues an added event. Arrive later
 * picks a handler by payload, direction and the user's role, and those handlers Unload (credit
 * back) and Remove, turn the unit around or park it. Sent and the flow helpers track a signed,
 * capped resource balance per other user in WorldData.ResourcesFlow, plus daily caravan counters.
 * The robbery counter methods share RobberyCounter and NextAvailableRobberyDate, which they clamp
 * against a limit.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Shop.BlackMarket;
using Assets.Model.Gameplay.Static.Data;

namespace Assets.Model.Gameplay.Units
{
    public class UnitWrapper : UnitWrapperReadOnly
    {
        public UnitWrapper(User user, UserWrapper wrapper) : base(user, wrapper)
        {
        }

        /// <summary>
        /// Reads and writes WorldData directly, with none of the clamping or date handling done by
        /// the IncRobberyCounter and DecRobberyCounter methods; UndoIncRobberyCounterByVip relies
        /// on this to restore saved values.
        /// </summary>
        public int RobberyCounter
        {
            get { return WorldData.RobberyCounter; }
            set { WorldData.RobberyCounter = value; }
        }

        public DateTime LastDateVipRobCounterAdded
        {
            get { return WorldData.LastDateVipRobCounterAdded; }
            set { WorldData.LastDateVipRobCounterAdded = value; }
        }

        /// <summary>
        /// The bunker unit is owned by and targets the current user, so CreateUnit gives it a
        /// negative id. It starts with an empty Bunker troops payload and is put in the in-sector
        /// state before Add, so OnUnitAdded fires only for a newly created bunker.
        /// </summary>
        public Unit FindOrCreateInBunkerUnit()
        {
            var unit = FindInBunkerUnit();
            if (unit == null)
            {
                unit = CreateUnit(AppModel.UserId, AppModel.UserId, MapObjectTypeId.UserOrLocation);
                unit.SetPayload(new TroopsPayload
                                    {
                                        Order = TroopsOrderId.Bunker,
                                        Troops = new Troops.Troops(),
                                    });
                unit.StayInSector();
                Add(unit);
            }
            return unit;
        }

        /// <summary>
        /// Ids come from WorldData.LastUnitId and are negated when the current user is the target.
        /// For example, LastUnitId 7 becomes 8, and the id is -8 if the current user is the target.
        /// The unit is not stored; callers must Add it.
        /// </summary>
        public Unit CreateUnit(
            long ownerUserId,
            long targetUserId,
            MapObjectTypeId targetTypeId = MapObjectTypeId.UserOrLocation)
        {
            // The current user must be the owner or the target, or the call throws before the id
            // counter is touched.
            if (AppModel.UserId != ownerUserId && AppModel.UserId != targetUserId)
            {
                throw new ArgumentException("userId");
            }
            // The counter is consumed even if the unit is never added; DecrementLastUnitId rolls
            // it back.
            long id = ++WorldData.LastUnitId;
            if (AppModel.UserId == targetUserId)
                id = -id;

            var unit = new Unit
                           {
                               UnitId = id,
                               OwnerUserId = ownerUserId,
                               TargetUserId = targetUserId,
                               TargetTypeId = targetTypeId
                           };
            return unit;
        }

        /// <summary>
        /// Undoes the increment from CreateUnit; it only restores the right value if no other unit
        /// was created in between.
        /// </summary>
        public void DecrementLastUnitId()
        {
            WorldData.LastUnitId--;
        }

        /// <summary>
        /// Add and Remove both change WorldData.Units and queue the matching event, so listeners
        /// see every change made through them.
        /// </summary>
        public void Add(Unit unit)
        {
            WorldData.Units.Add(unit);
            OnUnitAdded.Enqueue(unit);
        }

        public void Remove(Unit unit)
        {
            WorldData.Units.Remove(unit);
            OnUnitRemoved.Enqueue(unit);
        }

        /// <summary>
        /// Replaces both payloads on the unit before loading; passing null clears that payload, and
        /// the other overload then skips it.
        /// </summary>
        public void Load(Unit unit, TroopsPayload troopsPayload, TradingPayload tradingPayload,
            Troops.Troops bunkerTroops = null)
        {
            if (AppModel.UserId != unit.OwnerUserId && AppModel.UserId != unit.TargetUserId)
            {
                throw new InvalidOperationException("Unable to load unit");
            }
            unit.TroopsPayload = troopsPayload;
            unit.TradingPayload = tradingPayload;

            Load(unit, bunkerTroops);
        }

        /// <summary>
        /// Deducts what the unit carries from the user: troops minus any bunkerTroops share, then
        /// trading resources and drawing part. Each payload that is null is skipped.
        /// </summary>
        public void Load(Unit unit, Troops.Troops bunkerTroops = null)
        {
            if (AppModel.UserId != unit.OwnerUserId && AppModel.UserId != unit.TargetUserId)
                throw new InvalidOperationException("Unable to load unit");

            if (unit.TroopsPayload != null)
                LoadInfo(unit.TroopsPayload, bunkerTroops);
            if (unit.TradingPayload != null)
                LoadInfo(unit.TradingPayload);
        }

        /// <summary>
        /// Credits the user back with the troops, any resources carried with the troops, and the
        /// trading payload. This is the reverse of Load.
        /// </summary>
        public void Unload(Unit unit)
        {
            if (AppModel.UserId != unit.OwnerUserId && AppModel.UserId != unit.TargetUserId)
            {
                throw new InvalidOperationException("Unable to unload unit");
            }
            if (unit.TroopsPayload != null)
            {
                UnloadInfo(unit.TroopsPayload);
                // Troop-carried resources go through UnloadResources, which throws on negative
                // values after the troops have already been credited.
                if (unit.TroopsPayload.Resources != null)
                    UnloadResources(unit.TroopsPayload.Resources);
            }
            if (unit.TradingPayload != null)
            {
                UnloadInfo(unit.TradingPayload);
            }
        }

        /// <summary>
        /// Rejects null input, input with any negative value, or negative money, before adding to
        /// the user's resources.
        /// </summary>
        public void UnloadResources(Resources resources)
        {
            if (resources == null || resources.IsNegative() || resources.Money < 0)
            {
                throw new ArgumentException("resources");
            }
            User.Resources.Add(resources);
        }

        public void LoadInfo(TradingPayload payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException("payload");
            }

            if (payload.Resources != null)
            {
                User.Resources.Substract(payload.Resources);
            }

            if (payload.DrawingPart != null)
            {
                User.Drawings.RemoveDrawingPart(payload.DrawingPart);
            }

            // Zero means the caravan count has not been computed yet, so a count set earlier is
            // kept. A drawing part gives 1; resources give the rounded-up share of caravan
            // capacity.
            if (payload.NumberOfCaravans == 0)
            {
                payload.NumberOfCaravans = GetCaravanUsage(payload);
                payload.CaravanSpeed = ConstructionData.CaravanSpeed;
            }
        }

        public void LoadInfo(TroopsPayload payload, Troops.Troops bunkerTroops = null)
        {

            // A Return order is rejected with the same exception as a null payload or null troops.
            if (payload == null || payload.Troops == null || payload.Order == TroopsOrderId.Return)
            {
                throw new ArgumentNullException("payload");
            }
            // Works on a copy so the payload's own troops are not reduced. For example, payload 10
            // and bunkerTroops 4 take 6 from the user.
            var troops = new Troops.Troops(payload.Troops);
            if (bunkerTroops != null)
                troops.RemoveTroops(bunkerTroops);

            User.Troops.RemoveTroops(troops);
        }

        public void UnloadInfo(TroopsPayload payload)
        {
            if (payload == null || payload.Troops == null)
            {
                throw new ArgumentNullException("payload");
            }

            User.Troops.AddTroops(payload.Troops);
        }

        public void UnloadInfo(TradingPayload payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException("payload");
            }

            // Resources are only credited when none of them are negative; the drawing part is
            // returned either way.
            if (payload.Resources != null && !payload.Resources.IsNegative())
            {
                User.Resources.Add(payload.Resources);
            }
            if (payload.DrawingPart != null)
            {
                User.Drawings.AddDrawingPart(payload.DrawingPart);
            }
        }

        /// <summary>
        /// In-sector troops are only reduced for the owner's own unit that carries a Return troop
        /// order and is pending departure back.
        /// </summary>
        public void Sent(Unit unit)
        {
            // Only the owner, with a unit pending departure back and carrying a Return order,
            // looks for the in-sector unit whose troops it takes.
            bool returningTroops = unit.OwnerUserId == AppModel.UserId && unit.StatePendingDepartureBack != null &&
                unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Return;
            List<Unit> inSectorUnits = returningTroops ? FindInSectorUnits() : new List<Unit>();

            // Only the first in-sector unit with the same owner and target is used; the break runs
            // whether or not it had troops.
            foreach (Unit inSectorUnit in inSectorUnits)
            {
                if (inSectorUnit.TargetUserId != unit.TargetUserId ||
                    inSectorUnit.OwnerUserId != unit.OwnerUserId)
                    continue;

                if (!inSectorUnit.TroopsPayload.Troops.IsEmpty)
                {

                    inSectorUnit.TroopsPayload.Troops.RemoveTroops(unit.TroopsPayload.Troops);

                    // An in-sector unit that is left empty is dropped directly from
                    // WorldData.Units, with the same removed event that Remove raises.
                    if (inSectorUnit.TroopsPayload.Troops.IsEmpty)
                    {
                        WorldData.Units.Remove(inSectorUnit);
                        OnUnitRemoved.Enqueue(inSectorUnit);
                    }
                }

                break;
            }

            // Units aimed at a location take no part in per-user resource flow or caravan limits.
            if (unit.TargetIsLocation)
            {
                return;
            }

            bool currentUserIsOwner = AppModel.UserId == unit.OwnerUserId;
            bool currentUserIsNotOwner = !currentUserIsOwner;
            // The flow is kept per other party: the target for the owner, the owner for the
            // receiver.
            long exchangeTargetUserId = currentUserIsOwner ? unit.TargetUserId : unit.OwnerUserId;

            // Only trading units that are moving forward and have no trading offer payload count
            // against the flow.
            if (unit.TradingPayload != null && unit.TradingOfferPayload == null && unit.StateMovingForward != null)
            {
                UserResourceFlow flow = GetOrAddResourcesFlow(exchangeTargetUserId);

                if (currentUserIsOwner && unit.TradingPayload.DrawingPart != null)
                {
                    UpdateCaravansCounter(flow, unit.TradingPayload);
                }

                if (unit.TradingPayload.Resources != null)
                {
                    // The sender records a negative amount and the receiver a positive one, summed
                    // over money, uranium and titanite.
                    Resources resourcesOrFlow = Resources.Scale(unit.TradingPayload.Resources,
                        currentUserIsOwner ? -1 : 1);
                    // The receiver passes safe=true, so an overshoot is clamped instead of thrown.
                    // The sender gets an exception when the limit would be passed.
                    double truncatedResources = ChangeResourcesFlow(flow, resourcesOrFlow.Money + resourcesOrFlow.Uranium + resourcesOrFlow.Titanite,
                                        currentUserIsNotOwner);
                    // A negative result is the overshoot. The receiver's cargo is scaled down by
                    // it, so it gets only what fits under the limit.
                    if (truncatedResources < 0 && currentUserIsNotOwner)
                    {
                        TruncateResources(unit.TradingPayload.Resources, truncatedResources);
                    }

                    // Resource caravans are counted after the flow change, so a limit exception
                    // from ChangeResourcesFlow leaves the caravan counters untouched.
                    if (currentUserIsOwner && unit.TradingPayload.Resources != null)
                        UpdateCaravansCounter(flow, unit.TradingPayload);
                }
            }
        }

        /// <summary>
        /// Sending is allowed while the balance with that user is above -limit, and robbing while
        /// it is below +limit. Both calls create a flow entry if none exists, which can evict
        /// another entry.
        /// </summary>
        public bool CanSendResources(long userId)
        {
            StaticKnownUsersData knownUsersDataRules = StaticData.Current.KnownUsersData;
            UserResourceFlow flow = GetOrAddResourcesFlow(userId);
            double resourcesFlowLimit = knownUsersDataRules.UserResourcesFlowLimit;
            return flow.GetResources(User.Normalization.Time) > -resourcesFlowLimit;
        }

        public bool CanRobResources(long userId)
        {
            StaticKnownUsersData knownUsersDataRules = StaticData.Current.KnownUsersData;
            UserResourceFlow flow = GetOrAddResourcesFlow(userId);
            double resourcesFlowLimit = knownUsersDataRules.UserResourcesFlowLimit;
            return flow.GetResources(User.Normalization.Time) < resourcesFlowLimit;
        }

        protected UserResourceFlow GetOrAddResourcesFlow(long userId)
        {
            UserResourceFlow flow = GetResourcesFlow(userId);
            if (flow == null)
            {
                flow = new UserResourceFlow
                           {
                               UserId = userId
                           };
                // New entries go to the front and GetResourcesFlow does not reorder, so the
                // entries trimmed from the end are the earliest created.
                WorldData.ResourcesFlow.Insert(0, flow);
                ShrinkResourcesFlowIfNeeded();
            }
            return flow;
        }

        private UserResourceFlow GetResourcesFlow(long userId)
        {
            foreach (UserResourceFlow resourceFlow in WorldData.ResourcesFlow)
            {
                if (resourceFlow.UserId == userId)
                {
                    return resourceFlow;
                }
            }
            return null;
        }

        private void ShrinkResourcesFlowIfNeeded()
        {
            StaticKnownUsersData knownUsersDataRules = StaticData.Current.KnownUsersData;
            int resourcesFlowItemsLimit = knownUsersDataRules.ResourcesFlowItemsLimit;

            while (WorldData.ResourcesFlow.Count > resourcesFlowItemsLimit)
            {
                // Removing at index limit repeatedly drops every entry past the cap. For example,
                // with a limit of 50 and 52 entries, indexes 50 and 51 go.
                WorldData.ResourcesFlow.RemoveAt(resourcesFlowItemsLimit);
            }
        }

        /// <summary>
        /// Drawing caravans are checked against a total daily limit; resource caravans against both
        /// the total and the per-user daily limit. All checks run before any increment, so a throw
        /// leaves the counters unchanged.
        /// </summary>
        public void UpdateCaravansCounter(UserResourceFlow flow, TradingPayload tradingPayload)
        {
            StaticKnownUsersData data = StaticData.Current.KnownUsersData;

            bool isResourceWithdrawal = tradingPayload.Resources != null;
            if (!isResourceWithdrawal)
            {
                if (WorldData.DrawingCaravansSentToday >= data.DrawingCaravansTotalDailyLimit)
                {
                    throw new ClientLogicException(ErrorCode.UserResourceFlow_DrawingCaravansTotalDailyLimitReached,
                                                   "Drawing caravans total daily limit reached");
                }
                WorldData.DrawingCaravansSentToday++;
            }
            else
            {
                if (WorldData.ResourceCaravansSentToday >= data.ResourceCaravansTotalDailyLimit)
                {
                    throw new ClientLogicException(ErrorCode.UserResourceFlow_ResourceCaravansTotalDailyLimitReached,
                                                   "Resource caravans total daily limit reached");
                }

                if (flow.ResourceCaravansSentToday >= data.ResourceCaravansUserDailyLimit)
                {
                    throw new ClientLogicException(ErrorCode.UserResourceFlow_ResourceCaravansUserDailyLimitReached,
                                                   "Resource caravans user daily limit reached");
                }

                WorldData.ResourceCaravansSentToday++;
                flow.ResourceCaravansSentToday++;
            }
        }

        public double ChangeResourcesFlow(UserResourceFlow flow, double resources, bool safe)
        {
            DateTime now = User.Normalization.Time;
            double resourcesFlowLimit = StaticData.Current.KnownUsersData.UserResourcesFlowLimit;
            double prevResources = flow.GetResources(now);
            // limitLeft is how far the new balance stays inside ±limit; negative means overshoot.
            // For example, limit 1000, previous 900 and change 300 give 1000 - 1200 = -200.
            double limitLeft = (resourcesFlowLimit - Math.Abs(prevResources + resources));
            if (!safe && limitLeft < 0)
            {
                throw new ClientLogicException(ErrorCode.UserResourceFlow_LimitReached,
                                               "User resource flow limit reached");
            }
            // The full change is recorded first, then the overshoot is taken back toward zero. In
            // the example, +300 then -200 leaves the balance at the limit. For a total of -1200
            // the correction is +200.
            flow.AddResources(now, resources);
            if (limitLeft < 0)
            {
                flow.AddResources(now, (prevResources + resources < 0) ? -limitLeft : limitLeft);
            }
            return limitLeft;
        }

        /// <summary>
        /// The scale is (capacity + limitLeft) / capacity. For example, capacity 300 and limitLeft
        /// -200 give 1/3. The resources are scaled in place, clamped at 0, and the unclamped scale
        /// is returned.
        /// </summary>
        public static double TruncateResources(Resources res, double limitLeft)
        {
            double tradingPayloadLostResources = res.Capacity();
            double scale = (tradingPayloadLostResources + limitLeft) / tradingPayloadLostResources;

            res.Scale(scale < 0 ? 0 : scale);
            return scale;
        }

        public void IncIncomingResourcesCounter(Resources resources)
        {
            WorldData.IncomingResourcesToday.Add(resources);
        }

        public void DecIncomingResourcesCounter(Resources resources)
        {
            WorldData.IncomingResourcesToday.Substract(resources);
        }

        /// <summary>
        /// The branches are tried in order, so a unit with both payloads takes a trading path when
        /// one matches. Any combination that matches none throws.
        /// </summary>
        public void Arrive(Unit unit)
        {
            bool containsTradindInfo = unit.TradingPayload != null;
            bool containsTroopsInfo = unit.TroopsPayload != null;
            bool movingForward = unit.StateMovingForward != null;
            bool movingBack = unit.StateMovingBack != null;
            bool currentUserIsOwner = AppModel.UserId == unit.OwnerUserId;
            // The current user counts as the target only for user or location targets.
            bool currentUserIsTarget = (AppModel.UserId == unit.TargetUserId &&
                                        unit.TargetTypeId == MapObjectTypeId.UserOrLocation);
            // Troop support applies when the current user is neither owner nor target but the
            // troops payload reports support by this user. Such a unit is then handled like the
            // owner's.
            bool troopsSupport = !currentUserIsOwner && !currentUserIsTarget && containsTroopsInfo && unit.TroopsPayload.IsSupportedBy(AppModel.UserId);

            if (containsTradindInfo && movingBack && currentUserIsOwner && !currentUserIsTarget)
            {
                TradingMovingBackOwner(unit);
            }
            else if (containsTradindInfo && movingForward && currentUserIsOwner && !currentUserIsTarget)
            {
                TradingMovingForwardOwner(unit);
            }
            else if (containsTradindInfo && movingForward && currentUserIsTarget)
            {
                TradingMovingForwardTarget(unit);
            }
            else if (containsTroopsInfo && movingBack && currentUserIsOwner)
            {
                TroopsMovingBackOwner(unit);
            }
            else if (containsTroopsInfo && movingForward &&
                     (currentUserIsOwner || troopsSupport) &&
                     !currentUserIsTarget)
            {
                TroopsMovingForwardOwner(unit);
            }
            else if (containsTroopsInfo && movingForward && currentUserIsTarget)
            {
                TroopsMovingForwardTarget(unit);
            }
            else
            {
                throw new ArgumentException("unit");
            }
        }

        private void TradingMovingBackOwner(Unit unit)
        {
            Unload(unit);
            Remove(unit);
        }

        /// <summary>
        /// The owner's caravan reaches its target. The payload is reported and flushed, and the
        /// unit heads back starting at its arrival time, taking as long as the outbound trip.
        /// </summary>
        private void TradingMovingForwardOwner(Unit unit)
        {
            User.Messages.TradingPayloadArrived(User.Normalization.Time, unit.OwnerUserId, unit.TargetUserId, unit.TradingPayload);
            unit.FlushTradingPayload();
            unit.MoveBack(unit.StateMovingForward.ArrivalTime,
                          unit.StateMovingForward.ArrivalTime - unit.StateMovingForward.DepartureTime,
                          false);
        }

        /// <summary>
        /// The target receives the cargo. Unload credits the current user, who here is the target.
        /// </summary>
        private void TradingMovingForwardTarget(Unit unit)
        {
            User.Messages.TradingPayloadArrived(User.Normalization.Time, unit.OwnerUserId, unit.TargetUserId, unit.TradingPayload);
            Unload(unit);
            Remove(unit);
        }

        private void TroopsMovingBackOwner(Unit unit)
        {
            Unload(unit);
            Remove(unit);
        }

        private void TroopsMovingForwardOwner(Unit unit)
        {
            unit.WaitArrival();
        }

        /// <summary>
        /// Only Bunker orders are absorbed at the target. The unit is merged into an existing
        /// bunker and removed, or it becomes the bunker by staying in the sector. Other orders
        /// wait.
        /// </summary>
        private void TroopsMovingForwardTarget(Unit unit)
        {
            var payload = unit.TroopsPayload;

            if (payload.Order != TroopsOrderId.Bunker)
            {
                unit.WaitArrival();
                return;
            }

            var bunker = FindInBunkerUnit();
            if (bunker == null)
            {
                unit.StayInSector();
            }
            else
            {
                bunker.MergeTroopsPayload(unit.TroopsPayload);
                Remove(unit);
            }
        }

        /// <summary>
        /// A drawing part always takes exactly one caravan, whatever resources are also attached.
        /// </summary>
        public int GetCaravanUsage(TradingPayload tradingUnitInfo)
        {
            if (tradingUnitInfo.DrawingPart != null)
            {
                return 1;
            }
            if (tradingUnitInfo.Resources != null)
            {
                return GetCaravanUsage(tradingUnitInfo.Resources);
            }
            return 0;
        }

        public int GetCaravanUsage(Resources res)
        {
            double total = res.GetAny();
            // Rounds up. For example, a total of 2500 with capacity 1000 needs 3 caravans. A total
            // within Double.Epsilon of zero needs none.
            return Math.Abs(total) < Double.Epsilon ? 0 : (int)Math.Ceiling(total / ConstructionData.CaravanCapacity);
        }

        /// <summary>
        /// Saves the counter and date into state so UndoIncRobberyCounterByVip can restore them.
        /// The VIP bonus is added at most once per UTC calendar day. On the same day the zero
        /// increment only re-clamps against the current limit.
        /// </summary>
        public void IncRobberyCounterByVip(ItemActivationState state)
        {
            state.PrevRobberyCount = User.Units.RobberyCounter;
            state.PrevLastDateVipRobCounterAdded = User.Units.LastDateVipRobCounterAdded;

            if (AppModel.Settings.Features.IsCheatGrabFixed &&
                StaticData.Current.VipData.GetVipLevelInfo(User.Vip.VipLevel).RobberyCountBonus != 0)
            {
                if (User.Units.LastDateVipRobCounterAdded.Date != DateTime.UtcNow.Date)
                {
                    User.Units.IncRobberyCounter(User.Vip.GetRobberyCounterBonus(), true);
                    User.Units.LastDateVipRobCounterAdded = DateTime.UtcNow;
                }
                else
                {
                    User.Units.IncRobberyCounter(0, true);
                }
            }
        }

        public void UndoIncRobberyCounterByVip(ItemActivationState state)
        {
            User.Units.RobberyCounter = state.PrevRobberyCount;
            User.Units.LastDateVipRobCounterAdded = state.PrevLastDateVipRobCounterAdded;
        }

        /// <summary>
        /// Below the limit, each call that is not a cancellation pushes the next recovery time
        /// later by RobberyCountUpdateHours, from the existing time or now. At or above the limit,
        /// the counter is capped and the time cleared. The VIP path passes cancelingUnit=true and
        /// leaves the time unchanged.
        /// </summary>
        private void IncRobberyCounter(int count, bool cancelingUnit = false)
        {
            StaticKnownUsersData knownUsersDataRules = StaticData.Current.KnownUsersData;
            int robberyCounterLimitLimit = GetCurrentUserRobberyLimit();
            WorldData.RobberyCounter += count;
            if (WorldData.RobberyCounter < robberyCounterLimitLimit)
            {
                if (!cancelingUnit)
                {
                    WorldData.NextAvailableRobberyDate = (WorldData.NextAvailableRobberyDate ?? User.Normalization.Time)
                        .AddHours(knownUsersDataRules.RobberyCountUpdateHours);
                }
            }
            else
            {
                WorldData.NextAvailableRobberyDate = null;
                WorldData.RobberyCounter = robberyCounterLimitLimit;
            }
        }

        /// <summary>
        /// Unlike the private overload, this one caps against the base UserRobberyLimit and
        /// schedules a local notification whenever a recovery time is set.
        /// </summary>
        public void IncRobberyCounter(DateTime time)
        {
            StaticKnownUsersData knownUsersDataRules = StaticData.Current.KnownUsersData;

            WorldData.RobberyCounter++;
            if (WorldData.RobberyCounter < knownUsersDataRules.UserRobberyLimit)
            {
                WorldData.NextAvailableRobberyDate = time.AddHours(knownUsersDataRules.RobberyCountUpdateHours);
            }
            else
            {
                WorldData.NextAvailableRobberyDate = null;
                WorldData.RobberyCounter = knownUsersDataRules.UserRobberyLimit;
            }
            if (WorldData.NextAvailableRobberyDate != null)
            {
                AppModel.LocalNotifications.ScheduleRobberyAvailable(WorldData.NextAvailableRobberyDate.Value);
            }
        }

        public bool DecRobberyCounter(DateTime time, int count)
        {
            StaticKnownUsersData knownUsersDataRules = StaticData.Current.KnownUsersData;

            int robberyCounterLimitLimit = GetCurrentUserRobberyLimit();
            // A non-positive counter with a recovery time pending means none are available.
            // Without a pending time, the counter is treated as fully recovered and refilled to
            // the limit.
            if (WorldData.RobberyCounter <= 0)
            {
                if (WorldData.NextAvailableRobberyDate != null)
                {
                    return false;
                }
                WorldData.RobberyCounter = robberyCounterLimitLimit;
            }
            // Spending more than one is only allowed from a full counter; otherwise nothing is
            // spent. For example, with a limit of 5, counter 5 and count 3 leave 2, while counter
            // 4 and count 3 leave 4.
            if (count > 1 && WorldData.RobberyCounter < robberyCounterLimitLimit)
            {
                count = 0;
            }
            WorldData.RobberyCounter -= count;
            if (WorldData.RobberyCounter < 0)
            {
                WorldData.RobberyCounter = 0;
            }
            // A recovery timer starts only if none is running and the counter is below the limit;
            // a full counter clears it.
            if (WorldData.NextAvailableRobberyDate == null && WorldData.RobberyCounter != robberyCounterLimitLimit)
            {
                WorldData.NextAvailableRobberyDate = time.AddHours(knownUsersDataRules.RobberyCountUpdateHours);
            }

            if (WorldData.RobberyCounter == robberyCounterLimitLimit)
            {
                WorldData.NextAvailableRobberyDate = null;
            }
            return true;
        }

        /// <summary>
        /// Spends one against the base limit and raises OnRobberyCounterChanged. A running recovery
        /// timer is kept, not restarted, and the notification is scheduled for it.
        /// </summary>
        public bool DecRobberyCounter(DateTime time)
        {
            if (WorldData.RobberyCounter <= 0)
            {
                if (WorldData.NextAvailableRobberyDate != null)
                {
                    return false;
                }
                WorldData.RobberyCounter = StaticData.Current.KnownUsersData.UserRobberyLimit;
            }
            WorldData.RobberyCounter--;

            OnRobberyCounterChanged.Enqueue();

            if (WorldData.NextAvailableRobberyDate == null)
            {
                WorldData.NextAvailableRobberyDate = time.AddHours(StaticData.Current.KnownUsersData.RobberyCountUpdateHours);
            }

            if (WorldData.NextAvailableRobberyDate != null)
            {
                AppModel.LocalNotifications.ScheduleRobberyAvailable(WorldData.NextAvailableRobberyDate.Value);
            }

            return true;
        }

        /// <summary>
        /// With the feature flag off, this is the base limit only. Otherwise VIP and experience
        /// bonuses are added, for example base 5 + VIP 2 + experience 1 = 8. The experience bonus
        /// is gated on Skills.HasSkillData.
        /// </summary>
        public int GetCurrentUserRobberyLimit()
        {
            if (!AppModel.Settings.Features.IsCheatGrabFixed) return StaticData.Current.KnownUsersData.UserRobberyLimit;

            StaticKnownUsersData knownUsersDataRules = StaticData.Current.KnownUsersData;

            var result = knownUsersDataRules.UserRobberyLimit;

            if (User.Vip.HasData) result += User.Vip.GetRobberyCounterBonus();
            if (User.Skills.HasSkillData) result += User.Experience.GetAdditionalRobberyCountBonus();

            return result;
        }
    }
}
