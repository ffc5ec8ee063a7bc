/*
 * Shows a black-market VIP activator in the shop form and treats several item ids with the same
 * duration as one entry. AddIfTheSame gathers matching ids into Items. UseItem activates one owned
 * id from that group. SetState sets the state and button text from the total owned count and any
 * running mining boost for Item.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Network.GameServer;
using System.Linq;

namespace Assets.ViewModel.Forms.BlackMarket 
{
    public class BlackMarketVipActivatorContext : BlackMarketMultiItemContext 
    {
        public BlackMarketVipActivatorContext()
        {
        }

        public double Duration
        {
            get
            {
                return this.Item.VipActivatorData.DurationSeconds;
            }
        }

        public override bool AddIfTheSame(UserReadContext user, BlackMarketItem item)
        {
            // Comparing against double.Epsilon makes this an exact duration match: 3600 and 3600
            // group together, but 3600 and 7200 return false and the id is not added. Items
            // without VipActivatorData are rejected.
            if (item.VipActivatorData == null || Math.Abs(item.VipActivatorData.DurationSeconds - this.Duration) > double.Epsilon)
            {
                return false;
            }
            this.Items.Add(item.Id);
            return true;
        }
        
        protected override void UseItem()
        {
            var itemId = Item.Id;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // The first id in Items that the user owns replaces Item.Id; with none owned,
                // Item.Id is used.
                foreach (var id in Items)
                {
                    if (user.BlackMarket.GetItemsCount(id) > 0)
                    {
                        itemId = id;
                        break;
                    }
                }
            }

            // Both the cancel/error path and the starting path mark the context dirty, so the view
            // is refreshed whether activation goes ahead or fails.
            new ActivateBlackMarketItemCmd(itemId)
                .IfCancelledOrError(cmd =>
                    {
                        MarkAsDirtyIfNotResourceKit();
                    })
                .IfStarting(cmd =>
                    {
                        MarkAsDirtyIfNotResourceKit();
                    })
                .Execute();           
        }

        protected override void SetState(UserReadContext user)
        {
            if (!ItemType.HasValue)
            {
                return;
            }

            // Union removes duplicates, so Item.Id is counted once even if it is also in Items.
            // For example, with Item.Id 5, Items {5, 7} and owned counts 1 and 2, the sum is 3.
            var count = new[] {Item.Id}
                .Union(Items)
                .Select(id => user.BlackMarket.GetItemsCount(id))
                .Sum();

            //boosts
            if (Item.ResourcesBoostData != null)
            {
                var effectType = user.ConstructionData.GetBoostTypeId(Item);
                Assets.Model.Gameplay.Common.ResourceMiningBoost boost = user.ConstructionData.GetMiningBoost(effectType);
                // A running boost takes priority and returns early. The button then shows the time
                // left instead of the use text, and the Bought/New check below is skipped.
                if (boost != null)
                {
                    ItemState = State.Active;
                    UseButtonText.Set(Assets.Model.Common.Misc.DateFormatHelper.GetDateTimeString(boost.LeftTime, Assets.Model.Common.Misc.DateFormatModes.Full, true, false));

                    //amount of using boosts
                    SetStokeAmountAndStorageButtonVisibility(user, Item, count);
                    SetCurrStateVisibility(ItemState);
                    return;
                                        
                }
            }

            // Bought and New use the same button text and differ only in ItemState.
            if (count > 0)
            {
                ItemState = State.Bought;
                UseButtonText.Set(Localizer.Instance.Localize("forms-blackMarket-items-buttonUse"));
            }
            else
            {
                ItemState = State.New;
                UseButtonText.Set(Localizer.Instance.Localize("forms-blackMarket-items-buttonUse"));
            }

            SetStokeAmountAndStorageButtonVisibility(user, Item, count);
            SetCurrStateVisibility(ItemState);
        }
    }
}
