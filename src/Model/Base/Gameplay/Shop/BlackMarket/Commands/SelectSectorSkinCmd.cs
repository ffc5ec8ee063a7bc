/*
 * Sets or clears the skin of the user's sector. The constructor sends the requested skin id, where
 * -1 means unselect. Validate checks that any other id exists in the static data and is among the
 * user's purchased skins. PreEdit saves the previous skin in _sectorSkinType, applies the new one
 * and queues OnSkinChanged. Undo restores the saved skin and queues the event again.
 */
using System.Linq;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    public class SelectSectorSkinCmd : UserEditCmd<int, Void>
    {
        private int _sectorSkinType;

        // skinTypeId = -1 для Unselect
        public SelectSectorSkinCmd(int skinTypeId)
        {
            EventCategory = EventCategory.Shop;
            Init("SelectCitySkin", skinTypeId);
        }

        protected override void Validate(UserReadContext user, int skinTypeId)
        {
            // An id of -1 skips every check, so unselecting always passes validation.
            if (skinTypeId == -1)
                return;
            
            // SingleOrDefault gives null when no skin type has this id. Both failures below reuse
            // the same error code with different messages.
            var sectorSkinType = StaticData.Current.SectorSkinTypes.SingleOrDefault(st => st.Id == skinTypeId);
            if (sectorSkinType == null)
                throw new ClientLogicException(ErrorCode.CitySkin_AlreadyPurchased, "Скин сектора не найден.");
            
            if (user.Sector.SkinData == null || !user.Sector.SkinData.PurchasedSkinTypeIds.Contains(skinTypeId))
                throw new ClientLogicException(ErrorCode.CitySkin_AlreadyPurchased, "Ты не купил этот скин.");
        }
        
        protected override void PreEdit(UserEditContext user, int skinTypeId)
        {
            // When SkinData is null, nothing changes and _sectorSkinType stays at its default of
            // 0.
            if (user.Sector.SkinData == null) return;
            _sectorSkinType = user.Sector.SkinData.CurrentSkinTypeId;
            // Any negative id is stored as -1, so -5 becomes -1.
            user.Sector.SkinData.CurrentSkinTypeId = skinTypeId >= 0 ? skinTypeId : -1;
            user.Sector.OnSkinChanged.Enqueue();
        }
        
        protected override bool Undo(UserEditContext user, int input)
        {
            // Returns false on both paths.
            if (user.Sector.SkinData == null) return false;
            user.Sector.SkinData.CurrentSkinTypeId = _sectorSkinType;
            user.Sector.OnSkinChanged.Enqueue();
            return false;
        }
    }
}
