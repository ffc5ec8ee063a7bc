/*
 * Client command that buys a paid unit slot on a tower held by the user's alliance. Validate
 * checks the feature, tower, occupancy, slot and funds, and stores the slot price. PreEdit, Edit
 * and Undo all rely on that stored price, so Validate must run before them. PreEdit marks the slot
 * bought and charges the price locally, Edit adjusts the charge to the price the server returns,
 * and Undo reverses PreEdit.
 */
using System.Collections.Generic;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay.Locations;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay;

using Assets.Model.Common.Settings;
using Assets.Model.Gameplay.Locations.Towers;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
namespace Assets.Model.Base.Gameplay.Locations.Towers.Commands {
    public class BuyTowerUnitSlotCmd : UserEditCmd<BuyTowerUnitSlotCmd.BuyTowerSlotDto, BuyTowerUnitSlotCmd.BuyTowerSlotResultDto> {
        public class BuyTowerSlotDto {
            [JsonAttribute("i")]
            public long TowerId;

            [JsonAttribute("s")]
            public int SlotId;
        }

        public class BuyTowerSlotResultDto {
            [JsonAttribute("p")]
            public Resources Price;
        }

        private UserRef<Location> _location;
        private Resources _price;

        /// <summary>
        /// Reads the location only to take its id for the request. The UserRef is kept so later
        /// steps resolve the location again in whatever context they receive.
        /// </summary>
        public BuyTowerUnitSlotCmd(UserRef<Location> location, int slotId) {
            _location = location;
            using (var user = AppModel.ReadUserOrUseCurrent()) {
                var locationValue = location.Get(user);
                Init("BuyTowerUnitSlot", new BuyTowerSlotDto {
                    SlotId = slotId, TowerId = locationValue.Id
                });
            }
        }

        /// <summary>
        /// Besides checking, this sets _price from static slot data. Each failed check throws
        /// ClientLogicException, mostly with an error code.
        /// </summary>
        protected override void Validate(UserReadContext user, BuyTowerSlotDto input) {
            FeatureSettings features = AppModel.Settings.Features;
            StaticTowerData towerData = StaticData.Current.TowerData;
            List<TowerUnitSlotInfo>[] slotsByLevel = towerData.TowerUnitSlotsByLevel;

            if (!features.DefenderLimitEnabled || slotsByLevel == null)
                throw new ClientLogicException("Tower limits are not supported by application");

            Location location = _location.Get(user);
            LocationGameData locationGameData = location.GameData;

            LocationTowerData towerLocationData = locationGameData.TowerData;
            if (towerLocationData == null)
                throw new ClientLogicException("Location is not a tower");

            if (!locationGameData.OccupantAllianceId.HasValue)
                throw new ClientLogicException(ErrorCode.Location_TowerIsNotOccupied, "Tower is not occupied");

            var allianceData = user.Alliance;
            if (!allianceData.UserAllianceId.HasValue || allianceData.UserAllianceId.Value != locationGameData.OccupantAllianceId.Value)
                throw new ClientLogicException(ErrorCode.Location_TowerIsNotOccupied, "Tower is not occupied.");

            //should be after check of allianceData

            int levelId = towerLocationData.Level - 1;
            // Tower levels start at 1 while TowerUnitSlotsByLevel is indexed from 0, so level 1
            // uses index 0. Level 0, or a level past the array's length, is rejected.
            if (levelId < 0 || levelId >= slotsByLevel.Length)
                throw new ClientLogicException(ErrorCode.Location_TowerNoSlotsForCurrentTowerLevel, "No slots available for current tower level");

            TowerUnitSlotInfo slotInfo = towerData.GetUnitSlot(levelId, input.SlotId);
            // Free slots are reported as not found, so only paid slots can be bought here.
            if (slotInfo == null || slotInfo.IsPayFree())
                throw new ClientLogicException(ErrorCode.Location_TowerSlotNotFound, "Requested slot not found");

            _price = slotInfo.Price;

            // The slot must also exist in this tower's own data and must not already be bought.
            TowerUnitSlot slot = towerLocationData.GetUnitSlot(input.SlotId);
            if (slot == null)
                throw new ClientLogicException(ErrorCode.Location_TowerSlotNotFound, "Tower slot not found");

            if (slot.Bought)
                throw new ClientLogicException(ErrorCode.Location_TowerSlotIsAlreadyBought, "Slot is already bought");

            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
        }

        /// <summary>
        /// Depends on _price set by Validate. The slot lookup is not null-checked here because
        /// Validate already confirmed the slot exists.
        /// </summary>
        protected override void PreEdit(UserEditContext user, BuyTowerSlotDto input) {
            Location location = _location.Get(user);
            TowerUnitSlot slot = location.GameData.TowerData.GetUnitSlot(input.SlotId);

            slot.Bought = true;
            user.Resources.Substract(_price);
            user.Locations.LocationsChanged.Enqueue();
        }

        /// <summary>
        /// When the server price differs, the local price minus the server price is added back, so
        /// the net charge matches the server. For example, 100 charged locally and 80 returned
        /// gives back 20.
        /// </summary>
        protected override void Edit(UserEditContext user, BuyTowerSlotDto input, BuyTowerSlotResultDto output) {
            if (_price.NotEquals(output.Price)) {
                user.Resources.Add(_price.Substract(output.Price));
            }
        }

        /// <summary>
        /// Reverses PreEdit: refunds the full locally computed price, clears Bought, and enqueues
        /// LocationsChanged again.
        /// </summary>
        protected override void Undo(UserEditContext user, BuyTowerSlotDto input) {
            user.Resources.Add(_price);

            Location location = _location.Get(user);
            TowerUnitSlot slot = location.GameData.TowerData.GetUnitSlot(input.SlotId);
            slot.Bought = false;
            user.Locations.LocationsChanged.Enqueue();
            return;
        }
    }
}
