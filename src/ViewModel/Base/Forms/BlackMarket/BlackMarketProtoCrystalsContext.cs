/*
 * Builds the two proto-crystal shop lists: boosts the user does not yet own, and technology
 * drawings the user has not finished. Refresh rebuilds Items from the fixed caravan-capacity and
 * extra-favourite boost tiers in static data, dropping any tier whose id the user already holds.
 * It rebuilds Drawings from the configured technology ids, or empties it when none are configured.
 * The drawing subscription filters to completed drawings, the same test GetDrawings uses to drop
 * them. ShowHelp is forced off when the context is enabled and flipped by OnShowHelp.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using System;
using Assets.ViewModel.Forms.BlackMarket;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    public class BlackMarketProtoCrystalsContext : RefreshableContext
    {
        #region Связанные данные
        public readonly ContextList<BlackMarketProtoCrystalsItemContext> Items = new ContextList<BlackMarketProtoCrystalsItemContext>();
        public readonly ContextList<BlackMarketProtoCrystalsItemContext> Drawings = new ContextList<BlackMarketProtoCrystalsItemContext>();
        public readonly BoolProperty ShowHelp = new BoolProperty();
        #endregion

        public BlackMarketProtoCrystalsContext()
        {            
        }

        protected override void OnEnabled()
        {
            // The help panel starts hidden each time the context is enabled, whatever state it was
            // left in.
            ShowHelp.Set(false);
        }

        protected override void Subscribe(UserReadContext user)
        {
            // The filter passes only an added drawing whose collected parts equal its type's total
            // part count, which is the same completion test GetDrawings uses to exclude a drawing.
            Subscriber.Enable(user.Drawings.OnAdded, o => o.DrawingInfo.PartsCollected == o.Type.DrawingInfo.PartsCount);
        }

        protected override void Refresh(UserReadContext user)
        {
            Items.Set(GetItems(user));
            // GetDrawings iterates this list directly, so a null list would throw once Drawings
            // enumerates it; clearing keeps stale drawing offers from staying visible.
            if (StaticData.Current.ProtoCrystalsTechnologiesIds != null)
            {
                Drawings.Set(GetDrawings(user));
            }
            else
            {
                Drawings.Clear();
            }
        }

        /// <summary>
        /// Each offer fills only the fields that match its Type: caravan offers set CaravanBoost,
        /// favourite offers set FavoriteUsersBoost, and drawing offers set TechId. Nothing in this
        /// class sets CmdOkCallback.
        /// </summary>
        public class ProtoCrystallsParameters
        {
            public BlackMarketProtoCrystalsItemContext.ItemType Type;
            public CaravansCapacityBoostType CaravanBoost;
            public ExtraFavoriteUsersBoostType FavoriteUsersBoost;
            public int Count;
            public int Price;
            public int TechId;
            public Action CmdOkCallback;
        }

        private IEnumerable<ProtoCrystallsParameters> GetItems(UserReadContext user)
        {
            // There are three caravan tiers, checked in order. A tier is offered only when none of
            // the user's boosts has its id, so buying a tier removes it on the next refresh. Count
            // turns the coefficient into a percentage and truncates it: a coefficient of 0.25
            // gives 25.
            foreach (var caravanBoost in new List<CaravansCapacityBoostType> 
                { StaticData.Current.CaravanBoost1, StaticData.Current.CaravanBoost2, StaticData.Current.CaravanBoost3 })
            {
                if (user.CaravansCapacityBoosts.All(o => o.Id != caravanBoost.Id))
                {
                    yield return new ProtoCrystallsParameters
                    {
                        Type = BlackMarketProtoCrystalsItemContext.ItemType.Caravan,
                        CaravanBoost = caravanBoost,
                        Count = (int)(caravanBoost.Coefficient * 100),
                        Price = caravanBoost.ProtoCrystalsPrice
                    };
                }
            }

            // There are two favourite-user tiers, filtered by owned id in the same way. Unlike
            // caravans, Count is the boost's Amount taken as is.
            foreach (var favoriteUserBoost in new List<ExtraFavoriteUsersBoostType>
                { StaticData.Current.ExtraFavoriteUsers1, StaticData.Current.ExtraFavoriteUsers2 })
            {
                if (user.ExtraFavoritePlayersBoosts.All(o => o.Id != favoriteUserBoost.Id))
                {
                    yield return new ProtoCrystallsParameters
                    {
                        Type = BlackMarketProtoCrystalsItemContext.ItemType.FavoriteUsers,
                        FavoriteUsersBoost = favoriteUserBoost,
                        Count = favoriteUserBoost.Amount,
                        Price = favoriteUserBoost.ProtoCrystalsPrice
                    };
                }
            }
        }

        /// <summary>
        /// Each technology id is resolved to its scene object type. The user's drawing is then
        /// looked up by that type's id, not by the static id. The drawing is offered when the user
        /// has none or has fewer parts than the type needs. Every drawing costs the same single
        /// static price and has a count of 1.
        /// </summary>
        private IEnumerable<ProtoCrystallsParameters> GetDrawings(UserReadContext user)
        {
            foreach (var techId in StaticData.Current.ProtoCrystalsTechnologiesIds)
            {
                var type = SceneObjectType.GetByStaticId(techId);
                var sceneObject = user.Drawings.Get(type.Id);
                if (sceneObject == null
                    || sceneObject.DrawingInfo.PartsCollected != type.DrawingInfo.PartsCount)
                {
                    yield return new ProtoCrystallsParameters
                    {
                        Type = BlackMarketProtoCrystalsItemContext.ItemType.Drawing,
                        TechId = techId,
                        Count = 1,
                        Price = StaticData.Current.TechnologiesProtoCrystalsPrice
                    };
                }
            }
        }

        protected void OnShowHelp()
        {
            // Flips the current value, so repeated calls alternate between shown and hidden.
            ShowHelp.Set(!ShowHelp);
        }
    }
}
