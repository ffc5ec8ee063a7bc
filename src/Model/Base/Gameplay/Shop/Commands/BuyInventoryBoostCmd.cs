/*
 * Speeds up an inventory item's upgrade or destruction, paid with resources or with a black market
 * item. The constructor rejects objects that are not inventory items. FillInput picks the Powder
 * or Upgrade boost type from the item's destruction flag. PreEdit saves the construction times and
 * either finishes the item now or moves both times back by the market item's seconds. It keeps the
 * notification for that kind of work in step, sets InstantFinish, and then lets the base class
 * take payment. Undo restores the times and rebuilds the notification.
 */
using System;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay;

using Assets.Model.Gameplay.Static;
namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public class BuyInventoryBoostCmd : BuyBoostCmd
    {
        private DateTime _prevFinishTime;
        private DateTime _prevStartTime;

        private readonly UserRef<SceneObject> _inventoryItem;

        public BuyInventoryBoostCmd(UserRef<SceneObject> inventoryItem, int? blackMarketItemId = null)
            : base(blackMarketItemId)
        {
            _inventoryItem = inventoryItem;

            // A read context is opened only for this check, and the using block disposes of it.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var item = _inventoryItem.Get(user);
                if (!item.IsInventoryItem)
                {
                    throw new ArgumentException("inventoryItem");
                }
            }
        }

        protected override void FillInput(UserReadContext user, Input input)
        {
            var item = _inventoryItem.Get(user);
            // Destruction work maps to the Powder boost and all other work to Upgrade; the item Id
            // is the boosted object.
            input.TypeId = item.ConstructionInfo.IsDestruction ? Assets.Model.Gameplay.Common.BoostTypeId.Powder : Assets.Model.Gameplay.Common.BoostTypeId.Upgrade;
            input.ObjectId = item.Id;
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            base.Validate(user, input);
            var item = _inventoryItem.Get(user);
            // Both times must exist because PreEdit reads them with .Value.
            if (!item.ConstructionInfo.ConstructionStartTime.HasValue || !item.ConstructionInfo.ConstructionFinishTime.HasValue)
            {
                throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsInProgress, "Item instant is not in progress");
            }
            if (input.BlackMarketItemId != null)
            {
                // Unlike the resource path, the market path checks that the user holds an item
                // with this id.
                if (!user.BlackMarket.HasItems(input.BlackMarketItemId.Value))
                {
                    throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem, "There is no item with such id");
                }
            }
            else if (!user.Resources.IsEnough(input.Price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            var item = _inventoryItem.Get(user);
            _prevStartTime = item.ConstructionInfo.ConstructionStartTime.Value;
            _prevFinishTime = item.ConstructionInfo.ConstructionFinishTime.Value;
   
            if (input.BlackMarketItemId == null)
            {
                item.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                CancelLocalNotification(item);
            }
            else {


                // The item type is read again from static data by id to get its boost seconds.
                var blackMarketType = StaticData.Current.BlackMarketData.GetType(input.BlackMarketItemId.Value);

                DateTime oldTime = _prevFinishTime;
            
                var newTime = oldTime.AddSeconds(-blackMarketType.BoostData.TimeSeconds);
                // Example: finish 20:00, boost 3600 s and now 19:30 give 19:00, which is not after
                // now, so the item finishes now. With now at 18:00, the finish moves to 19:00, the
                // start also moves back an hour, and a notification is set.
                if (newTime <= user.Normalization.Time)
                {
                    item.ConstructionInfo.ConstructionFinishTime = user.Normalization.Time;
                    CancelLocalNotification(item);
                }
                else
                {
                    item.ConstructionInfo.ConstructionFinishTime = newTime;
                    item.ConstructionInfo.ConstructionStartTime = item.ConstructionInfo.ConstructionStartTime.Value.AddSeconds(-blackMarketType.BoostData.TimeSeconds); ;
                    ScheduleLocalNotification(item);
                }
            }
            // Set to true on every path, whether the item finished now or only moved earlier.
            item.ConstructionInfo.InstantFinish = true;

            base.PreEdit(user, input);
        }

        protected override void Undo(UserEditContext user, Input input)
        {
            var item = _inventoryItem.Get(user);
            item.ConstructionInfo.ConstructionStartTime = _prevStartTime;
            item.ConstructionInfo.ConstructionFinishTime = _prevFinishTime;
            // Cancelling first leaves only the notification for the restored finish time.
            CancelLocalNotification(item);
            ScheduleLocalNotification(item);
            item.ConstructionInfo.InstantFinish = false;

            base.Undo(user, input);
        }

        private void ScheduleLocalNotification(SceneObject sceneObject)
        {
            // Nothing is scheduled when there is no construction info or no finish time.
            if (sceneObject.ConstructionInfo == null ||
                !sceneObject.ConstructionInfo.ConstructionFinishTime.HasValue)
            {
                return;
            }

            // Id is narrowed to int, the key used both here and in CancelInventory.
            var sceneObjectId = (int)sceneObject.Id;
            var finishTime = sceneObject.ConstructionInfo.ConstructionFinishTime.Value;
            var isDestruction = sceneObject.ConstructionInfo.IsDestruction;

            // Destruction work gets the powdered notice, and any other work gets the upgraded
            // notice.
            if (isDestruction)
            {
                AppModel.LocalNotifications.ScheduleInventoryItemPowdered(sceneObjectId, finishTime);
            }
            else
            {
                AppModel.LocalNotifications.ScheduleInventoryItemUpgraded(sceneObjectId, finishTime);
            }
        }

        private void CancelLocalNotification(SceneObject sceneObject)
        {
            AppModel.LocalNotifications.CancelInventory((int) sceneObject.Id);
        }

    }
}
