/*
 * Buys a sector skin and checks the purchase against static data and the user's state before
 * anything changes. Validate rejects unknown, already owned, inactive or expired skins, skins
 * above the user's level, and purchases the user cannot pay for. PreEdit records the skin as
 * purchased, takes its price and queues the skin-changed event. Undo reverses each of those steps.
 * Edit and the full-refresh path only send the activation notification.
 */
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class BuySectorSkinCmd : UserEditCmd<int, Void>
    {
        /// <summary>
        /// Kept for its price, which PreEdit takes and Undo refunds, and for the notification; the
        /// id sent as the command input comes from this same object.
        /// </summary>
        private readonly SectorSkinType _type;

        public BuySectorSkinCmd(SectorSkinType type)
        {
            _type = type;
            EventCategory = EventCategory.Shop;
            // The command input is type.Id, so Validate, PreEdit and Undo all receive this skin's
            // id as their int argument.
            Init("BuyCitySkin", type.Id);
        }

        protected override void Validate(UserReadContext user, int input)
        {
            // SingleOrDefault throws if static data holds two skin types with the same id, rather
            // than returning null.
            var skinType = StaticData.Current.SectorSkinTypes.SingleOrDefault(st => st.Id == input);
            if (skinType == null)
                throw new ClientLogicException(ErrorCode.CitySkin_NotFound, "Скин сектора не найден.");
            
            // Each part is null-checked because a user who has never bought a skin has no SkinData
            // and possibly no purchase list yet.
            if (user.Sector.SkinData != null && user.Sector.SkinData.PurchasedSkinTypeIds != null 
                && user.Sector.SkinData.PurchasedSkinTypeIds.Count(skinTypeId => skinTypeId == input) != 0)
                throw new ClientLogicException(ErrorCode.CitySkin_AlreadyPurchased, "Ты уже купил этот скин.");

            // Only statuses other than Disabled and Regular can be bought, and only while
            // DateExpires is later than the server's current UTC time.
            if (skinType.Status == SectorSkinTypeStatus.Disabled
                || skinType.Status == SectorSkinTypeStatus.Regular || skinType.DateExpires < AppModel.ServerTime.UtcNow)
                throw new ClientLogicException(ErrorCode.CitySkin_Expired, "Акция закончилась и этот скин больше не продается.");

            if (skinType.RequiredLevel > user.Experience.Level)
                throw new ClientLogicException(ErrorCode.CitySkin_AlreadyPurchased,
                    string.Format("Для покупки этого скина необходимо достигнуть {0} уровня.", skinType.RequiredLevel));

            if (!user.Resources.IsEnough(skinType.Price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to buy skin");
        }

        protected override void PreEdit(UserEditContext user, int typeId)
        {
            // Created lazily on the first purchase, so the list exists before the Add below.
            if (user.Sector.SkinData == null)
                user.Sector.SkinData = new UserCitySkinData
                {
                    PurchasedSkinTypeIds = new System.Collections.Generic.List<int>()
                };
                
            // One id is added per purchase; Undo removes one occurrence of it again.
            user.Sector.SkinData.PurchasedSkinTypeIds.Add(typeId);
            user.Resources.Substract(_type.Price);
            user.Sector.OnSkinChanged.Enqueue();
        }

        /// <summary>
        /// The output is Void, so there is nothing from the server to apply; every state change was
        /// already made in PreEdit.
        /// </summary>
        protected override void Edit(UserEditContext user, int input, Void output)
        {
            Notify(user);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, int input, Void output)
        {
            Notify(user);
        }

        protected override void Undo(UserEditContext user, int typeId)
        {
            // Remove drops one occurrence of the id; SkinData itself stays in place even if
            // PreEdit created it.
            user.Sector.SkinData.PurchasedSkinTypeIds.Remove(typeId);
            user.Resources.Add(_type.Price);
            user.Sector.OnSkinChanged.Enqueue();
        }

        private void Notify(UserEditContext user)
        {
            user.Notifications.BlackMarketSkinActivated(_type, true);
        }
    }
}
