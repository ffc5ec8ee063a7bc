/*
 * Defines the "Teleport" user edit command, which moves the user either toward a known target
 * user's position or to a random one and uses up a matching black-market teleportation item.
 * Validate rejects the request unless all of these hold: the map state is Active, the user holds
 * at least one item of the right kind, and the cooldown for that kind of teleport has passed.
 * PreEdit puts the map into ActiveMoving and records the known target as the pending position.
 * Edit removes the item named in Output and replaces the pending position with NewMapPos. Undo
 * resets the two fields PreEdit sets.
 */
using System;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay;

using Assets.Model.Gameplay.Shop.BlackMarket.Data;
namespace Assets.Model.Base.Gameplay.Map.Commands
{
    public class TeleportCmd : UserEditCmd<TeleportCmd.Input, TeleportCmd.Output>
    {
        /// <summary>
        /// Direct teleport: IsRandom is forced to false, so Validate checks the regular item and
        /// the LastTeleportationTime cooldown.
        /// </summary>
        public TeleportCmd(long targetUserId, MapPos knownTargetMapPos)
        {
            string cmdName = "Teleport";
            var inputData = new Input { TargetUserId = targetUserId, KnownTargetMapPos = knownTargetMapPos, IsRandom = false };

            Init(cmdName, inputData);
        }

        /// <summary>
        /// Only IsRandom is set, so TargetUserId stays 0 and KnownTargetMapPos stays null, and
        /// PreEdit stores a null pending position.
        /// </summary>
        public TeleportCmd(bool isRandom)
        {
            string cmdName = "Teleport";
            var inputData = new Input { IsRandom = isRandom };

            Init(cmdName, inputData);
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            if (user.Map.StateId != MapStateId.Active)
            {
                throw new ClientLogicException(ErrorCode.SectorTeleportation_UserIsAlreadyMovingOrInactive, "User is already moving or inactive");
            }

            // The item kind follows the teleport kind, so a random teleport is checked against the
            // random item and a direct one against the regular item.
            var itemId = input.IsRandom ? BlackMarketItemId.TeleportationItemKmRandom : BlackMarketItemId.TeleportationItemKm;

            int itemsCount = user.BlackMarket.GetItemsCount((int)itemId);

            if (itemsCount <= 0)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Teleport item was not found");
            }

            // Cooldowns are measured against the user's normalized time, not the ServerTime that
            // MapWrapper's remaining-time properties use.
            var utcNow = user.Normalization.Time;

            if (!input.IsRandom)
            {
                if (user.Map.LastTeleportationTime.HasValue)
                {
                    var regularTeleportationDelayTimeSpan = TimeSpan.FromDays(AppModel.Settings.Features.SectorTeleportation.RegularTeleportationDelayDays);

                    // The comparison is inclusive: with a 3-day setting and the last teleport
                    // exactly 3 days ago, the request is still rejected. A user with no stored
                    // time skips the check entirely.
                    if (utcNow - user.Map.LastTeleportationTime.Value <= regularTeleportationDelayTimeSpan)
                    {
                        throw new ClientLogicException(ErrorCode.SectorTeleportation_TeleportationDelayInProgress, "Teleportation delay period is not over");
                    }
                }
            }

            if (input.IsRandom)
            {
                if (user.Map.LastRandomTeleportationTime.HasValue)
                {
                    var regularTeleportationDelayTimeSpan = TimeSpan.FromDays(AppModel.Settings.Features.SectorTeleportation.RandomTeleportationDelayDays);

                    if (utcNow - user.Map.LastRandomTeleportationTime.Value <= regularTeleportationDelayTimeSpan)
                    {
                        throw new ClientLogicException(ErrorCode.SectorTeleportation_TeleportationDelayInProgress, "Teleportation delay period is not over");
                    }
                }
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            user.Map.StateId = MapStateId.ActiveMoving;
            user.Map.ChangingToMapPos = input.KnownTargetMapPos;
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // The item removed is the one carried in Output, not one looked up from Input.
            user.BlackMarket.RemoveActiveItem(output.Item);
            user.Map.ChangingToMapPos = output.NewMapPos;
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            user.Map.StateId = MapStateId.Active;
            user.Map.ChangingToMapPos = null;
            return;
        }

        public class Input
        {
            [JsonAttribute("t")]
            public long TargetUserId;

            [JsonAttribute("p")]
            public MapPos KnownTargetMapPos;

            [JsonAttribute("r")]
            public bool IsRandom;
        }

        public class Output
        {
            [JsonAttribute("ub")]
            public UserBmiData Item;

            [JsonAttribute("n")]
            public MapPos NewMapPos;
        }
    }
}
