/*
 * Shows the next purchasable part of a technology's drawing. Set takes a technology id, looks up
 * the static drawing type and object type for it, reads the price per part and the total part
 * count, then scans the user's drawing for the first missing part to get a 1-based part number.
 * OnBuy checks the price, finds a required object of the technology that is itself a technology,
 * and asks for confirmation when that parent still has missing objects or is at construction level
 * 0. BuyDrawing sends the offer with a zero-based part index and marks the item dirty when the
 * command starts, is cancelled or fails.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Forms.TechInfo;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket.BlackCrystals
{
    public class BlackMarketDrawingContext : RefreshableContext, ISettableContext2<int>
    {
        public readonly IntProperty TechId = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty AdditionalDesctiption = new StringProperty();
        public readonly BoolProperty IsEnabled = new BoolProperty();
        public readonly BlackMarketItemPriceContext ItemPrice = new BlackMarketItemPriceContext();
        /// <summary>
        /// 1-based number of the next part to buy; BuyDrawing decrements it to a zero-based index.
        /// </summary>
        int _partNumber;
        int _drawingTypeId;

        public void Set(UserReadContext user, int value)
        {
            TechId.Set(value);
            _partNumber = 1;
            var partsCollected = 0;
            var partsCount = 0;
            SceneObjectType objectInfo = StaticData.GetDrawingForTechnology(TechId.Read());
            SceneObjectType caravanInfo = StaticData.GetObjectType(TechId.Read());
            // The name comes from the object type of the technology id, or is empty when static
            // data has none.
            Name.Set(caravanInfo != null ? caravanInfo.Name : string.Empty);
            if (objectInfo != null)
            {
                _drawingTypeId = objectInfo.Id;
                // A drawing type without DrawingInfo leaves partsCount at 0.
                partsCount = objectInfo.DrawingInfo != null ? objectInfo.DrawingInfo.PartsCount : 0;
                if (objectInfo.DrawingInfo != null)
                    ItemPrice.Set(objectInfo.DrawingInfo.PricePerPart, false);
            }

            Assets.Model.Gameplay.Common.SceneObjects.SceneObject drawing = user.Drawings.GetDrawingForTechnology(TechId.Read());

            if (drawing != null && drawing.DrawingInfo != null && drawing.DrawingInfo.DrawingParts != null)
            {
                // The first zero entry marks the first missing part: parts [1,1,0,0] stop at i =
                // 2, giving part 3. With no zero the number stays 1.
                for (var i = 0; i < drawing.DrawingInfo.DrawingParts.Length; i++)
                {
                    if (drawing.DrawingInfo.DrawingParts[i] == 0)
                    {
                        _partNumber += i;
                        break;
                    }
                }

                partsCollected = drawing.DrawingInfo.PartsCollected;
            }

            // Disabled once collected equals the total; with no drawing info and no user drawing
            // both are 0, so the item is also disabled.
            IsEnabled.Set(partsCollected != partsCount);
            Description.SetLocalizedValue("forms-blackMarket-protoCrystals-part", _partNumber);
            // The collected-of-total text is left empty when the part count is 0.
            AdditionalDesctiption.Set(partsCount != 0 ? Localizer.Instance.Localize("forms-blackMarket-protoCrystals-partsCollected", partsCollected, partsCount) : string.Empty);
        }

        protected void BuyDrawing()
        {
            // Prefix decrement sends the zero-based index, so part 3 goes out as 2; the field
            // keeps the decremented value until Set runs again.
            new BuyBlackMarketOfferCmd(_drawingTypeId, --_partNumber)
                .IfCancelledOrError(cmd => MarkAsDirty())
                .IfStarting(cmd => MarkAsDirty())
                .Execute();
        }

        public void OnBuy()
        {
            // CheckPrice returning false stops the purchase before any lookup or dialog.
            if(!BlackMarketItemHelper.CheckPrice(ResourceTypeId.BlackCrystals, ItemPrice.Price))
                return;

            // Starts as an empty object, so the checks below still run when no required object is
            // a technology.
            var parentCaravan = new SceneObject();
            using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
            {
                SceneObject technology = user.Technologies[TechId.Read()];
                RequiredObject[] requiredObjects = technology.RequiredObjects;
                // If several required objects are technologies, the last one in the array becomes
                // the parent.
                foreach (RequiredObject requiredObject in requiredObjects)
                {                    
                    if(user.Technologies[requiredObject.TypeId] != null && user.Technologies[requiredObject.TypeId].IsTechnology)
                    {
                        parentCaravan = user.Technologies[requiredObject.TypeId];
                    }
                }
            }

            // The user is asked to confirm when the parent still has missing objects or has not
            // been built (level 0); otherwise the drawing is bought directly.
            if ((parentCaravan.Buyable != null && parentCaravan.Buyable.MissingObjects != null)
                || (parentCaravan.ConstructionInfo != null && parentCaravan.ConstructionInfo.Level == 0))
            {
                // Yes/No box with a red button; only Yes proceeds to BuyDrawing.
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-blackMarket-drawings-areYouSure"), DialogResult.Yes | DialogResult.No, false
                    , result =>
                    {
                        if (result == DialogResult.Yes)
                        {
                            BuyDrawing();
                        }

                    }, null, null, false, ButtonColor.Red);
            }
            else
            {
                BuyDrawing();
            }
        }

        public void OnClick()
        {
            // Opens the technology info form for this item's technology id.
            AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(TechId.Read()));
        }
    }
}
