/*
 * Groups VIP activator items of equal duration under one shop card and activates one of them on
 * use. AddIfTheSame adds an item's id to Items only if the item has activator data and the same
 * duration as BaseItem. UseItem then picks the first grouped id the user still owns, falling back
 * to BaseItem's id, and sends the activate command.
 */
using System;
using Assets.Model.Base.Common.Misc;
using Assets.Model.Common.Misc;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Network.GameServer;
using UnityEngine;
using Assets.Model;

namespace Assets.ViewModel.Base.Forms.BlackMarket.VIPItems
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
                return BaseItem.VipActivatorData.DurationSeconds;
            }
        }

        public override bool AddIfTheSame(UserReadContext user, BlackMarketItem item)
        {
            if (item.VipActivatorData == null)
                return false;

            // Comparing against double.Epsilon is effectively an exact match, so 3600 and 3600.5
            // seconds form separate groups.
            if (Math.Abs(item.VipActivatorData.DurationSeconds - Duration) > double.Epsilon)
                return false;

            Items.Add(item.Id);
            return true;
        }


        protected override void UseItem()
        {
            var id = BaseItem.Id;
            using (var user = AppModel.EditUserOrUseCurrent())
            {
                // Items are checked in the order they were added; if the user owns none of them,
                // the id stays BaseItem.Id.
                foreach (var item in Items)
                {
                    if (user.BlackMarket.GetItemsCount(item) > 0)
                    {
                        id = item;
                        break;
                    }
                }
                
                var cmd = new ActivateBlackMarketItemCmd(id);

                // The view is marked dirty both when the command starts and when it is cancelled
                // or fails.
                cmd.IfCancelledOrError(delegate { MarkAsDirtyIfNotResourceKit(); })
                    .IfStarting(cmd_ => MarkAsDirtyIfNotResourceKit())
                    .Execute();
                    
            }
        }
    }
}
