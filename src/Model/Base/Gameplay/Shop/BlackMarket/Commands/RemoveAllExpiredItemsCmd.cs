/*
 * Removes expired black-market items locally, then reconciles the result with the server's list of
 * removed items. PreEdit keeps the locally removed items in _removeItems. Edit crosses off each
 * item the server also removed and removes server-listed items the client had not removed. It then
 * puts back any item that only the client removed. Undo re-adds whatever remains in _removeItems.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Network.GameServer;
using Assets.Serialization;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    public class RemoveAllExpiredItemsCmd : UserEditCmd<RemoveAllExpiredItemsCmd.Output>
    {
        private List<UserBmiData> _removeItems;

        public RemoveAllExpiredItemsCmd()
        {
            Init("BlackMarket.RemoveAllExpiredItems");
        }

        protected override void PreEdit(UserEditContext user)
        {
            _removeItems = user.BlackMarket.RemoveAllExpiredItems();
        }

        protected override void Edit(UserEditContext user, Output output)
        {
            if (output.RemovedItems != null && output.RemovedItems.Count > 0)
            {
                for (int i = 0; i < output.RemovedItems.Count; i++)
                {
                    var item = output.RemovedItems[i];

                    // Matching uses Equals on UserBmiData, and RemoveAll drops every match from
                    // _removeItems. A count of zero means the client had not removed that item
                    // itself.
                    var numRemoved = _removeItems.RemoveAll(it => it.Equals(item));
                    if (numRemoved == 0)
                        user.BlackMarket.RemoveItem(item);
                }
            }

            // Say the client removed A and B but the server reports only A. B is still in
            // _removeItems here, so it is added back.
            foreach (var item in _removeItems)
                user.BlackMarket.AddItem(item);
        }

        protected override void Undo(UserEditContext user)
        {
            foreach (var item in _removeItems)
                user.BlackMarket.AddItem(item);

            return;
        }

        public class Output
        {
            [JsonAttribute("z")]
            public List<UserBmiData> RemovedItems;
        }
    }
}
