using System;
using System.Linq;
using System.Reflection;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units.Payloads;
using Assets.Model.Gameplay.Users;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Units
{
    public class UnitSendCmd : UserEditCmd<UnitSendCmd.Input, Unit>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public class Input
        {
            [Json("o")]
            public long OwnerUserId;

            [Json("t")]
            public long TargetUserId;

            [Json("u")]
            public MapObjectTypeId TargetTypeId;

            [Json("di")]
            public TradingPayload TradingPayload;

            [Json("ti")]
            public TroopsPayload TroopsPayload;

            [Json("bt")]
            public Troops.Troops BunkerTroops;

            [JsonSkip] 
            public bool TargetIsLocation
            {
                get
                {
                    // A negative target id with the UserOrLocation type marks a map location
                    // rather than a user.
                    return TargetTypeId == MapObjectTypeId.UserOrLocation && TargetUserId < 0;
                }
            }
        }

        private Unit _unit;

        public UnitSendCmd(long ownerUserId, long targetUserId, TradingPayload tradingPayload, TroopsPayload troopsPayload = null, MapObjectTypeId targetTypeId = MapObjectTypeId.UserOrLocation, Troops.Troops bunkerTroops = null)
        {
            EventCategory = EventCategory.Units;
            // Ids of zero only log an error here. The command is still built.
            if (ownerUserId == 0 || targetUserId == 0)
            {
                Log.Error("UnitSendCmd: owner or target is demo user");
            }
            Init("SendUnit", new Input
                {
                    OwnerUserId = ownerUserId,
                    TargetUserId = targetUserId,
                    TargetTypeId = targetTypeId,
                    TradingPayload = tradingPayload,
                    TroopsPayload = troopsPayload,
                    BunkerTroops = bunkerTroops,
                });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // Exactly one payload kind is allowed: both set or both null fails, so a unit carries
            // either troops or a trading payload, never both.
            if ((input.TroopsPayload != null) == (input.TradingPayload != null))
            {
                throw new ClientLogicException("Only troops or trading payloads should be set");
            }
            if (input.TroopsPayload != null)
            {
                // A troops unit may go out with an empty field force as long as it takes bunker
                // troops, and the reverse; it needs at least one non-empty set.
                if ((input.TroopsPayload.Troops == null || input.TroopsPayload.Troops.IsEmpty) && (input.BunkerTroops == null || input.BunkerTroops.IsEmpty))
                {
                    throw new ClientLogicException("Troops should be set");
                }
            }

            if (input.OwnerUserId != user.Id && input.TargetUserId != user.Id)
            {
                throw new ClientLogicException("The user is not owner and not target user of the unit.");
            }

            if (input.TradingPayload != null)
            {
                if (input.TradingPayload.Resources != null && InvalidResources(input.TradingPayload.Resources))
                {
                    throw new ClientLogicException("Invalid trading unit send requested.");
                }

                // Trading units may go only to users, never to a plain location, meaning a
                // UserOrLocation target with a negative id, or to a raid location.
                if (input.TargetIsLocation || input.TargetTypeId == MapObjectTypeId.RaidLocation)
                {
                    throw new ClientLogicException("Could not send trading unit to location or raid location");
                }

                if (input.TradingPayload.DrawingPart != null && !IsDrawingsPayloadValid(input.TradingPayload))
                {
                    throw new ClientLogicException("Drawing is blocked for trading");
                }
            }
            else if (input.TroopsPayload != null)
            {
                if (input.TroopsPayload.Troops != null && input.TroopsPayload.Troops.CountByType.Any(t => t.Value <= 0) ||
                    input.BunkerTroops != null && input.BunkerTroops.CountByType.Any(t => t.Value <= 0))
                {
                    throw new ClientLogicException("Invalid troops payload.");
                }
                // Rejects order values that are outside the TroopsOrderId enum, for example a
                // number cast to the enum.
                if (!Enum.IsDefined(typeof(TroopsOrderId), input.TroopsPayload.Order))
                {
                    throw new ClientLogicException("Invalid troops order");
                }
                if (input.BunkerTroops != null)
                {
                    // Bunker troops cannot go out with a Bunker or Return order.
                    if (input.TroopsPayload.Order == TroopsOrderId.Bunker || input.TroopsPayload.Order == TroopsOrderId.Return)
                    {
                        throw new ClientLogicException("Can not send unit with order Bunker to bunker");
                    }
                }
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // Sending to oneself, or as owner, creates a new local unit before the server answers.
            // Undo relies on this same test to reverse it.
            if (input.OwnerUserId == input.TargetUserId || input.OwnerUserId == user.Id)
            {
                _unit = user.Units.CreateUnit(input.OwnerUserId, input.TargetUserId, input.TargetTypeId);
                _unit.TroopsPayload = input.TroopsPayload;
                _unit.TradingPayload = input.TradingPayload;
                
                user.Units.Add(_unit);
            }
            else if (input.TargetUserId == user.Id && input.TargetTypeId == MapObjectTypeId.UserOrLocation)
            {
                _unit = user.Units.FindInSectorUnit(input.OwnerUserId, input.TargetUserId);
            }

            // The unit is marked as waiting and queued so listeners see the change before the
            // server confirms.
            if (_unit != null)
            {
                _unit.WaitArrival();
                user.Units.OnUnitStateChanged.Enqueue(_unit);
            }
        }

        protected override void Edit(UserEditContext user, Input input, Unit unit)
        {
            // A null server result means the send failed. The optimistic change is rolled back
            // only when PreEdit actually tracked a unit.
            if (unit == null)
            {
                if (_unit != null)
                {
                    Undo(user, input);
                }
                return;
            }

            // The server's unit is copied into the locally tracked instance, so references taken
            // in PreEdit stay valid.
            if (_unit != null)
            {
                _unit.Update(user, unit);
            }

            if (user.Id == unit.OwnerUserId)
            {
                if (unit.StateMovingForward != null)
                {
                    // Only units that are actually moving forward are loaded with the bunker
                    // troops.
                    user.Units.Load(unit, input.BunkerTroops);

                    if (unit.TroopsPayload != null && unit.TroopsPayload.HasSupport)
                    {
                        // A support unit in the sector that sent exactly these troops is removed
                        // whole. Otherwise only the sent troops are taken from it. Entries with no
                        // matching unit or troops are skipped.
                        foreach (var supportTroops in unit.TroopsPayload.SupportTroops)
                        {
                            var u = user.Units.FindInSectorUnit(supportTroops.OwnerUserId, user.Id);
                            if (u == null || u.TroopsPayload == null)
                            {
                                continue;
                            }
                            if (u.TroopsPayload.Troops.Equals(supportTroops.Troops))
                            {
                                user.Units.Remove(u);
                            }
                            else
                            {
                                u.TroopsPayload.Troops.RemoveTroops(supportTroops.Troops);
                            }
                        }
                    }
                }

                // The robbery counter is decremented only for a robbery that is moving forward,
                // not aimed at a raid location, and whose target has no occupant unit.
                if (unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Robbery
                    && unit.StateMovingForward != null && unit.TargetTypeId != MapObjectTypeId.RaidLocation &&
                    user.Units.FindOccupantUnit(unit.TargetUserId) ==  null)
                {
                    user.Units.DecRobberyCounter(unit.StateMovingForward.DepartureTime);
                }

                if (unit.StateMovingForward != null && unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Reinforcement && unit.TargetTypeId == MapObjectTypeId.UserOrLocation && !unit.TargetIsLocation)
                {
                    user.Stats.ReinforcementSent(unit.TroopsPayload.Troops);
                }

                if (unit.TradingPayload != null)
                {
                    user.Stats.CaravanSended();
                }

                // A bunker-order unit already moving back takes its troops out of the bunker unit.
                // An emptied bunker unit is removed so no empty bunker is left.
                if (unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Bunker && unit.StateMovingBack != null)
                {
                    var bunkerUnit = user.Units.FindInBunkerUnit();
                    if (bunkerUnit != null)
                    {
                        bunkerUnit.TroopsPayload.Troops.RemoveTroops(unit.TroopsPayload.Troops);
                        if (bunkerUnit.TroopsPayload.Troops.IsEmpty)
                        {
                            user.Units.Remove(bunkerUnit);
                        }
                    }
                }

                // Bunker troops sent along with the unit are taken out of the bunker the same way.
                // An emptied bunker unit is dropped here as well.
                if (input.BunkerTroops != null)
                {
                    var bunkerUnit = user.Units.FindInBunkerUnit();
                    if (bunkerUnit != null)
                    {
                        bunkerUnit.TroopsPayload.Troops.RemoveTroops(input.BunkerTroops);
                        if (bunkerUnit.TroopsPayload.Troops.IsEmpty)
                        {
                            user.Units.Remove(bunkerUnit);
                        }
                    }
                }
            }
            else
            {
                // For the non-owner, the server's unit replaces any sector unit from the same
                // owner and target. It is re-added only if troops remain.
                var u = user.Units.FindInSectorUnit(unit.OwnerUserId, unit.TargetUserId);
                if (u != null)
                {
                    user.Units.Remove(u);
                }

                if (!unit.TroopsPayload.Troops.IsEmpty)
                {
                    user.Units.Add(unit);
                }
            }

            user.KnownUsers.UpdateOnUnitSent(user, unit);

            user.Units.Sent(unit);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            if (input.OwnerUserId == input.TargetUserId || input.OwnerUserId == user.Id)
            {
                // Also rolls back the unit id used by CreateUnit in PreEdit, so the next created
                // unit gets the same id again.
                user.Units.DecrementLastUnitId();

                user.Units.Remove(_unit);
            }
            else if (input.TargetUserId == user.Id && input.TargetTypeId == MapObjectTypeId.UserOrLocation)
            {
                // The target-side unit taken over in PreEdit returns to its in-sector state and is
                // queued again so listeners see the rollback.
                if (_unit != null)
                {
                    _unit.StayInSector();
                    user.Units.OnUnitStateChanged.Enqueue(_unit);
                }
            }
        }

        public bool InvalidResources(Resources res)
        {
            double doubleCaravanCapacity = res.Capacity();
            // Rejects negative amounts, a capacity that differs from GetAny() by more than
            // Double.Epsilon, a capacity above MaxCaravanCapacity, or negative money.
            return res.IsNegative() || Math.Abs(doubleCaravanCapacity - res.GetAny()) > Double.Epsilon ||
                   doubleCaravanCapacity > StaticData.Current.MaxCaravanCapacity || res.Money < 0;
        }

        public bool IsDrawingsPayloadValid(TradingPayload payload)
        {
            var objectType = StaticData.GetObjectType(payload.DrawingPart.TypeId);
            if (objectType == null || objectType.DrawingInfo == null)
            {
                return false;
            }
            // A drawing with no IsBlockedForTrade value counts as tradable. An unknown type, or a
            // type without DrawingInfo, does not.
            return !objectType.DrawingInfo.IsBlockedForTrade.HasValue || !objectType.DrawingInfo.IsBlockedForTrade.Value;
        }
    }
}
