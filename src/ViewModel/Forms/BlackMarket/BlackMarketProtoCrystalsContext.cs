/*
 * Builds the proto crystal offers and the list of technologies whose drawings are not finished.
 * Refresh puts a skill-point offer first, then adds caravan-capacity boosts only while the user is
 * below the capacity cap, and extra-favourite-user boosts only while below that limit. Each boost
 * context's OnChange calls MarkAsDirty on this context. Drawings holds technologies with no user
 * drawing or with an incomplete one. ShowHelp is reset on enable and toggled by OnShowHelp.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;


namespace Assets.ViewModel.Forms.BlackMarket
{
    public class BlackMarketProtoCrystalsContext : RefreshableContext
    {
        public readonly Collection<BlackMarketProtoCrystalsItemContext> Items = new Collection<BlackMarketProtoCrystalsItemContext>();
        public readonly Collection<BlackMarketProtoCrystalsItemContext> Drawings = new Collection<BlackMarketProtoCrystalsItemContext>();
        public readonly BoolProperty ShowHelp = new BoolProperty();
        public readonly BoolProperty DrawingsIsEmpty = new BoolProperty();

        protected override void OnEnabled()
        {
            ShowHelp.Set(false);
        }

        protected override void Subscribe(UserReadContext user)
        {
            // The filter passes only additions whose collected parts equal the type's part count,
            // that is, a drawing becoming complete.
            Subscriber.Enable(user.Drawings.OnAdded, o => o.DrawingInfo.PartsCollected == o.Type.DrawingInfo.PartsCount);
        }

        protected override void Refresh(UserReadContext user)
        {
            var boostData = StaticData.Current.BlackMarketData;
            var caravansCapacityBoosts = boostData.CaravansCapacityBoosts;
            var extraFavouriteUsersBoosts = boostData.ExtraFavoriteUsersBoosts;
            var items = new List<BlackMarketProtoCrystalsItemContext>();
            // The skill-point offer is added on every refresh with quantity 1, so Items always has
            // at least one entry.
            items.Add(new BlackMarketProtoCrystalsItemContext().SetSkillPoints(1, StaticData.Current.BlackMarketData.SkillPointBlackCrystalPrice));
            // A null boost counts as below the cap. In C#, comparing null with < yields false, so
            // without the null check a user with no boost would get no offers.
            if (user.ConstructionData.CaravanCapacityPercentBoost == null || user.ConstructionData.CaravanCapacityPercentBoost < StaticData.Current.KnownUsersData.MaxCaravansCapacityBoost)
            {
                foreach (var boost in caravansCapacityBoosts)
                {
                    var context = new BlackMarketProtoCrystalsItemContext().SetCaravansBoost(boost);
                    // These are fresh contexts on each refresh, so the subscription is made again
                    // every time.
                    context.OnChange.Subscribe(MarkAsDirty);
                    items.Add(context);
                }
            }
            // Example: a limit of 3 with 3 extra favourites already used adds no favourite-user
            // offers.
            if (user.KnownUsers.ExtraFavoriteUsersCount < StaticData.Current.KnownUsersData.MaxExtraFavoriteUsersLimit)
            {
                foreach (var boost in extraFavouriteUsersBoosts)
                {
                    var context = new BlackMarketProtoCrystalsItemContext().SetExtraFavouriteUsers(boost);
                    context.OnChange.Subscribe(MarkAsDirty);
                    items.Add(context);
                }
            }

           
            Items.Set(items);

            // With no technology list, Drawings and DrawingsIsEmpty keep whatever they held
            // before.
            if (StaticData.Current.ProtoCrystalsTechnologiesIds != null)
            {
                var drawings =
                    StaticData.Current.ProtoCrystalsTechnologiesIds.Where(i => {
                                                                                  var oPart = user.Drawings.GetDrawingForTechnology( i);
                                                                                  var oType = StaticData.GetDrawingForTechnology(i );
                                                                                  // A missing drawing or missing drawing info means
                                                                                  // nothing has been collected yet, so the technology
                                                                                  // is listed.
                                                                                  if (oPart == null || oPart.DrawingInfo == null)
                                                                                      return true;
                                                                                  // Example: 5 parts needed with 3 collected keeps the
                                                                                  // technology listed, and 5 collected drops it.
                                                                                  return !(oType.DrawingInfo.PartsCount == oPart.DrawingInfo.PartsCollected);
                                                                              }).Select(i => new BlackMarketProtoCrystalsItemContext().SetDrawing(i)).ToList();
                Drawings.Set(drawings);
                DrawingsIsEmpty.Set(!drawings.Any());
            }
        }

        protected void OnShowHelp()
        {
            // Negating the property uses its bool value, so each call flips the help state.
            ShowHelp.Set(!ShowHelp);
        }
    }
}
