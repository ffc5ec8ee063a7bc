/*
 * Backs a popup that offers black-market items for resetting daily quests. Set takes the item id
 * from the popup state, Subscribe enables the user's black-market ItemsChanged event through the
 * Subscriber, and Refresh rebuilds Items from GetItems and flags the final entry. GetItems always
 * lists the item from the state. For VIP daily quests it also accounts for a paired VIP reset
 * item, either folding that item's count into the first entry or listing it separately.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.DailyQuests;
using Assets.ViewModel.Forms.DailyQuests;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using System.Collections.Generic;

namespace Assets.ViewModel.Base.Popups
{
    public class UnlockDailyQuestsContext : PopupContextRefreshable<UnlockDailyQuestsContext.State>
    {
        /// <summary>
        /// Copied from the state in Set; GetItems reads it on every Refresh.
        /// </summary>
        protected int _blackMarketItemId;
        public readonly Collection<ResetDailyItemContext> Items = new Collection<ResetDailyItemContext>();

        public class State
        {
            public int BlackMarketItemId;
        }

        public UnlockDailyQuestsContext()
        {
        }

        protected override void Set()
        {
            _blackMarketItemId = CurrentState.BlackMarketItemId;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Items is brought in line with the freshly built parameters, so the last-entry flags
            // below are reapplied after every rebuild.
            CollectionUtils.Set(Items, GetItems(user));

            for (int i = 0; i < Items.Count; i++)
            {
                // Only the final entry gets true: with two entries, index 0 gets false and index 1
                // gets true; a single entry is also the last.
                Items[i].SetIsLast(i == Items.Count - 1);
            }
        }

        public override void ClosePopup()
        {
            Close();
        }

        private IEnumerable<BlackMarketItemBaseContext.Parameters> GetItems(UserReadContext user)
        {
            BlackMarketItem item = StaticData.Current.BlackMarketData.GetType(_blackMarketItemId);
            List<BlackMarketItemBaseContext.Parameters> result = new List<BlackMarketItemBaseContext.Parameters>
            {
                new BlackMarketItemBaseContext.Parameters(user.BlackMarket.GetItemsCount(_blackMarketItemId))
                {
                    ItemId = _blackMarketItemId,
                    Item = StaticData.Current.BlackMarketData.GetType(_blackMarketItemId),
                    StateChangedCallback = delegate
                    {
                        AppViewModel.Popups.Close(PopupType.UnlockDailyQuestsPopup);
                    }
                }
            };

            // An item whose reset targets anything other than VIP daily quests shows just the one
            // entry.
            if (item.ResetDaily.DailyQuestKind != DailyQuestKind.Vip)
            {
                return result;
            }

            // Picks the partner: the mail-popup reset item when the shown item is the VIP reset
            // item, and the VIP reset item for any other VIP item.
            BlackMarketItemId secondItemId = _blackMarketItemId == (int)BlackMarketItemId.VipDailyQuestsReset
                ? BlackMarketItemId.UnlockMailPopupDailyQuestReset
                : BlackMarketItemId.VipDailyQuestsReset;

            BlackMarketItem secondItem = StaticData.Current.BlackMarketData.GetType((int)secondItemId);
            // A partner absent from static data leaves the single entry.
            if (secondItem == null)
            {
                return result;
            }

            int secondItemsCount = user.BlackMarket.GetItemsCount(secondItem.Id);

            // If either count is zero, the partner gets its own entry; otherwise the counts merge.
            // With 2 owned and 3 partner items the list holds one entry of 5; with 0 and 3 it
            // holds two entries, 0 and 3.
            if (result[0].Count == 0 || secondItemsCount == 0)
            {
                result.Add(new BlackMarketItemBaseContext.Parameters(secondItemsCount)
                {
                    ItemId = secondItem.Id,
                    Item = secondItem,
                    StateChangedCallback = delegate
                    {
                        AppViewModel.Popups.CloseSync(PopupType.UnlockDailyQuestsPopup);
                    }
                });
            }
            else
            {
                result[0].Count += secondItemsCount;
            }

            return result;
        }
    }
}
