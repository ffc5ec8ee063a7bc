/*
 * Holds a chest's position index and the trophy items of one static bonus pack. The pack is looked
 * up in the black market static data by item id and turned into trophy contexts by TrophiesHelper.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;
using Assets.Model.Base.Gameplay.Common;

namespace Assets.ViewModel.Base.Forms.AllianceMission
{
    public class AllianceMissionChestContext : SimpleContext
    {
        public readonly IntProperty Index = new IntProperty();
        public readonly Collection<TrophyItemRegularContext> Items = new Collection<TrophyItemRegularContext>();

        public void Set(UserReadContext user, int index, BlackMarketItemId? itemId, Action callback = null)
        {
            Index.Set(index);
            // With no item id, only the index is set and Items keeps its previous contents.
            if (!itemId.HasValue)
            {
                return;
            }
            // The item id's numeric value indexes the bonus pack list directly. A null entry
            // leaves Items unchanged.
            UserPrize prizes = StaticData.Current.BlackMarketData.StaticBonusPacks[(int)itemId.Value];
            if (prizes == null)
            {
                return;
            }

            Items.Set(user, TrophiesHelper.GetTrophyItemContexts(user, prizes));
        }
    }
}
