/*
 * Builds the black-crystal tab of the black market: on each refresh it rebuilds seven item lists
 * from the user's read context, each filled from a virtual Get method that yields state objects or
 * ids, which the list setters turn into child item contexts. Subscribe registers the user's
 * drawing-added event and black-market item changes with the subscriber. Caravan and
 * favourite-user boost items carry a callback that marks this tab dirty after a successful
 * purchase, so the lists are rebuilt with fresh offers. Data reports ProtoCrystals whatever
 * category was set, and ShowHelp is cleared on enable and toggled from the view.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common;
using Assets.Model.Common;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BlackMarket.ForArmy;
using Assets.ViewModel.Base.Forms.BlackMarket.MiscItems;

namespace Assets.ViewModel.Base.Forms.BlackMarket.BlackCrystals
{
    public partial class BlackCrystalsContext : ConstantTabContext<Categories>, BlackMarketBaseContext.IBMTabContext
    {
        /// <summary>
        /// One entry per caravan capacity boost type from the user's black-market shop data.
        /// </summary>
        public readonly ContextList<BlackMarketCaravansBoostContext> CaravansBoosts = new ContextList<BlackMarketCaravansBoostContext>();
        public readonly ContextList<ExtraFavouriteUsersItemContext> ExtraFavouriteUsers = new ContextList<ExtraFavouriteUsersItemContext>();
        public readonly ContextList<BlackMarketSkillPointsContext> SkillPoints = new ContextList<BlackMarketSkillPointsContext>();
        public readonly ContextList<BlackMarketResetDailyItemContext> ResetDaily = new ContextList<BlackMarketResetDailyItemContext>();
        public readonly ContextList<BlackMarketAutoHideItemContext> AutoHideItems = new ContextList<BlackMarketAutoHideItemContext>();
        public readonly ContextList<BlackMarketIncreasePowerItemContext> IncreasePowerItems = new ContextList<BlackMarketIncreasePowerItemContext>();
        public readonly ContextList<BlackMarketDrawingContext> Drawings = new ContextList<BlackMarketDrawingContext>();
        /// <summary>
        /// Cleared in OnEnabled, so the help panel starts hidden each time the tab is enabled.
        /// </summary>
        public readonly BoolProperty ShowHelp = new BoolProperty();
        
        /// <summary>
        /// Receives the localization key of the help text for the selected category.
        /// </summary>
        public event Action<string> OnCategoryChange;

        public override Categories Data
        {
            // Fixed value: the tab reports ProtoCrystals whatever argument TrySetData accepted.
            get { return Categories.ProtoCrystals; }
        }

        public override bool TrySetData(Categories cat)
        {
            // The help key is raised only when the base accepts the category, and only if someone
            // subscribed.
            bool result = base.TrySetData(cat);
            if (result && OnCategoryChange != null)
            {
                OnCategoryChange("forms-blackMarket-protoCrystals-help");
            }

            return result;
        }

        protected override void OnEnabled()
        {
            ShowHelp.Set(false);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable<SceneObject>(user.Drawings.OnAdded);
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }
        
        protected override void Refresh(UserReadContext user)
        {
            // GetSkillPoints yields the single value 1, so the list holds one skill-point item
            // whose count is 1.
            SkillPoints.GetSetter(GetSkillPoints()).Set<BlackMarketSkillPointsContext>();
            ResetDaily.GetSetter(GetResetDailyItems(user)).Set<BlackMarketResetDailyItemContext>();
            AutoHideItems.GetSetter(GetAutoHideItems(user)).Set<BlackMarketAutoHideItemContext>();
            CaravansBoosts.GetSetter(GetCaravansBoosts(user)).Set<BlackMarketCaravansBoostContext>();
            IncreasePowerItems.GetSetter(GetIncreasePowerItems(user)).Set<BlackMarketIncreasePowerItemContext>();
            ExtraFavouriteUsers.GetSetter(GetExtraFavouriteUserItems(user)).Set<ExtraFavouriteUsersItemContext>();
            // Only this setter passes the user, because BlackMarketDrawingContext.Set reads the
            // user's collected drawing parts.
            Drawings.GetSetter(GetDrawings(user)).Set<BlackMarketDrawingContext>(user);
        }

        /// <summary>
        /// Each boost state gets OnAddCaravansResetBoost as its callback, which the item runs after
        /// its buy command succeeds.
        /// </summary>
        protected virtual IEnumerable<BlackMarketCaravansBoostContext.State> GetCaravansBoosts(UserReadContext user)
        {
            foreach (CaravansCapacityBoostType type in user.Shops.BlackMarketData.Caravans.Types)
            {
                yield return new BlackMarketCaravansBoostContext.State { Type = type, Callback = OnAddCaravansResetBoost };
            }
        }

        /// <summary>
        /// Each favourite-user boost state gets OnAddExtraFavoriteUsers, so a successful purchase
        /// marks this tab dirty.
        /// </summary>
        protected virtual IEnumerable<ExtraFavouriteUsersItemContext.State> GetExtraFavouriteUserItems(UserReadContext user)
        {
            foreach (var boostType in user.KnownUsers.BlackMarketData.ExtraFavoriteUsers.Types)
            {
                yield return new ExtraFavouriteUsersItemContext.State { BoostType = boostType, Callback = OnAddExtraFavoriteUsers };
            }
        }

        protected virtual IEnumerable<Int32> GetSkillPoints()
        {
            yield return 1;
        }

        protected virtual IEnumerable<BlackMarketItemBaseContext.Parameters> GetResetDailyItems(UserReadContext user)
        {
            // Only buyable items priced in black crystals are listed; the increase-power list
            // below uses the same filters, limited to the increase-power ids.
            return BlackMarketItemsProvider.GetResetDailyItems(user, BlackMarketItemsProvider.State.BuyableItems, ResourceTypeId.BlackCrystals);
        }

        protected virtual IEnumerable<BlackMarketItemBaseContext.Parameters> GetAutoHideItems(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetAutoHideItems(user, BlackMarketItemsProvider.State.BuyableItems, ResourceTypeId.BlackCrystals);
        }

        protected virtual IEnumerable<BlackMarketItemBaseContext.Parameters> GetIncreasePowerItems(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetEffectItems(user, BlackMarketItemsProvider.State.BuyableItems, ResourceTypeId.BlackCrystals, BlackMarketItemsProvider.GetIncreasePowerIds());
        }

        protected virtual IEnumerable<Int32> GetDrawings(UserReadContext user)
        {
            // Each TypeId is passed to BlackMarketDrawingContext.Set, which treats it as the
            // technology id.
            foreach(var d in user.CreateDrawings.Infos)
            {
                yield return d.TypeId;
            }
        }

        /// <summary>
        /// A bought caravan or favourite-users boost changes the offers, so the lists are rebuilt.
        /// </summary>
        private void OnAddCaravansResetBoost()
        {
            MarkAsDirty();
        }

        private void OnAddExtraFavoriteUsers()
        {
            MarkAsDirty();
        }

        public void OnShowHelp()
        {
            // Flips the current value, so repeated calls alternate between shown and hidden.
            ShowHelp.Set(!ShowHelp.Read());
        }
    }
}
