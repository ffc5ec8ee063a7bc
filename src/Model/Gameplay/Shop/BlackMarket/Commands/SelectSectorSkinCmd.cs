/*
 * Sets the sector's current skin to one the user has bought, or to -1 to show no skin. PreEdit
 * saves the previous current skin id before changing it, and Undo restores that id. Both steps do
 * nothing when the user has no SkinData.
 */
using System.Linq;
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Errors;
using Assets.Model.Gameplay.Static;
using Assets.Model.Network.GameServer;

namespace Assets.Model.Gameplay.Shop.BlackMarket.Commands
{
    public class SelectSectorSkinCmd : UserEditCmd<int, Void>
    {
        /// <summary>
        /// Holds the previous CurrentSkinTypeId saved by PreEdit, which Undo writes back.
        /// </summary>
        private int _sectorSkinType;

        public SelectSectorSkinCmd(int skinTypeId)
        {
            EventCategory = EventCategory.Shop;
            Init("SelectCitySkin", skinTypeId);
        }

        protected override void Validate(UserReadContext user, int skinTypeId)
        {
            // -1 stands for no skin and skips every check.
            if (skinTypeId == -1) return;

            var skinType = StaticData.Current.SectorSkinTypes.SingleOrDefault(st => st.Id == skinTypeId);
            if (skinType == null)
                throw new ClientLogicException(ErrorCode.CitySkin_AlreadyPurchased, "Скин сектора не найден.");
            
            // Buying a skin is what creates SkinData, so a null SkinData means the user has bought
            // nothing yet.
            if (user.Sector.SkinData== null || !user.Sector.SkinData.PurchasedSkinTypeIds.Contains(skinTypeId))
                throw new ClientLogicException(ErrorCode.CitySkin_AlreadyPurchased, "Ты не купил этот скин.");
        }

        protected override void PreEdit(UserEditContext user, int skinTypeId)
        {
            // Can only be reached with a negative id when nothing was bought. In that case there
            // is no skin to clear and no event is queued.
            if (user.Sector.SkinData == null) return;
            _sectorSkinType = user.Sector.SkinData.CurrentSkinTypeId;
            // Any negative id is stored as -1. For example, -5 becomes -1.
            user.Sector.SkinData.CurrentSkinTypeId = skinTypeId < 0 ? -1 : skinTypeId;
            user.Sector.OnSkinChanged.Enqueue();
        }

        protected override void Undo(UserEditContext user, int input)
        {
            if (user.Sector.SkinData == null) return;
            user.Sector.SkinData.CurrentSkinTypeId = _sectorSkinType;
            user.Sector.OnSkinChanged.Enqueue();
        }
    }
}
