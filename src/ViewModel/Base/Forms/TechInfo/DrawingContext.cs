/*
 * View-model for one drawing part of a technology: it exposes bindable properties and handles the
 * click that leads to buying that part. Set fills the properties and caches the drawing's scene
 * object type and its per-part price. OnClick reads that cached price to show a quest message, a
 * purchase confirmation popup or a prerequisite warning. The popup calls back into BuyDrawing,
 * which either opens the missing-resources popup or runs the black-market buy command. Set must
 * run before OnClick or BuyDrawing, since both read the cached fields.
 */
namespace Assets.ViewModel.Base.Forms.TechInfo
{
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
    using Assets.Model.Base.Gameplay.Dragon;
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
    using Assets.ViewModel.Base.Common.Navigation;
    using Assets.ViewModel.Common.Navigation;
    using Assets.ViewModel.Base.Popups;
    using Assets.ViewModel.Popups;
    using System.Linq;
    using Assets.Model.Common.Misc;
using MiniBankHelper = Assets.ViewModel.Base.Common.Misc.MiniBankHelper;

    public class DrawingContext : SimpleContext
    {
        /// <summary>
        /// Together with QuestDrawingPartNumber, this marks the one drawing part that OnClick
        /// refuses to sell; clicking it shows a message instead.
        /// </summary>
        private const int QuestDrawingTechId = 1076;
        private const int QuestDrawingPartNumber = 2;

        public readonly BoolProperty IsCollected = new BoolProperty();
        public readonly IntProperty PartNumber = new IntProperty();
        public readonly IntProperty BlackCrystalsCount = new IntProperty();
        public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();
        public readonly IntProperty TechId = new IntProperty();

        private SceneObjectType _drawingsSot;
        private Resources _price;

        public DrawingContext Set(SceneObjectType type, bool isCollected, int partNumber)
        {
            // A null type, or the type already set, leaves every property unchanged. A repeat call
            // with the same type but a different collected flag or part number is therefore
            // ignored.
            if (Type.Value == type || type == null) return this;

            Type.Set(type);
            TechId.Set(type.Id);
            IsCollected.Set(isCollected);
            PartNumber.Set(partNumber);

            // The per-part price from the drawing's DrawingInfo is cached for OnClick and
            // BuyDrawing.
            _drawingsSot = StaticData.GetDrawingForTechnology(Type.Value.Id);
            _price = _drawingsSot.DrawingInfo.PricePerPart;
            // A collected part shows zero black crystals; otherwise the per-part BlackCrystals
            // amount is shown, cast to int.
            BlackCrystalsCount.Set(isCollected ? 0 : (int)_price.BlackCrystals);

            return this;
        }

        public void OnClick()
        {
            if (IsCollected.Value) return;
            if (Type.Value.Id == QuestDrawingTechId &&
                PartNumber.Value == QuestDrawingPartNumber)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-techInfo-drawings-questDrawing"), DialogResult.Ok, priority: true);

                return;
            }

            // Because of short-circuit evaluation, a price with black crystals opens the
            // confirmation without checking prerequisites. Otherwise it opens only when no
            // prerequisite technology is missing.
            if (CheckProtoCrystals() || CheckPreviousTechnologies())
            {
                // The description text depends on the price: when GoldMoney is zero or less, the
                // proto-crystal wording is used. BuyDrawing runs when the popup is confirmed.
                AppViewModel.Popups.Open(PopupType.ResourceSpecifiedPurchaseConfirmationPopup,
                    new ResourceSpecifiedPurchaseConfirmationContext.State
                    {
                        Text = Localizer.Instance.Localize(_price.GoldMoney <= 0
                            ? "popup-techInfo-buyDrawingForProtoCrystalsDescription"
                            : "popup-techInfo-buyDrawingDescription"),
                        Resources = _price, 
                        OnClick = BuyDrawing,
                    });
            }
            else
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-techInfo-drawing-needPrevTechnologies"), DialogResult.Ok, priority: true);
            }
        }

        private bool CheckProtoCrystals()
        {
            return _price.BlackCrystals > 0;
        }

        private bool CheckPreviousTechnologies()
        {
            bool previousTechnologiesResearched;

            using (var ctx = AppModel.ReadUserOrUseCurrent())
            {
                // The user's own technology object is preferred; if there is none, the buying
                // object for the type supplies the requirement list.
                SceneObject technology = ctx.Technologies[Type.Value.Id] ?? ctx.Buying.GetBuyingObject(Type.Value);
                var missingObjects = technology.Buyable.MissingObjects;

                // True when there is no missing list, or when no missing entry is a scene object
                // whose type is a technology. For example, a list missing only resources still
                // counts as researched.
                previousTechnologiesResearched =
                    missingObjects == null ||
                    !missingObjects.Any(o =>
                        o.RequiredType == RequiredType.SceneObject &&
                        StaticData.GetObjectType(o.TypeId).IsTechnology);
            }

            return previousTechnologiesResearched;
        }

        protected void BuyDrawing()
        {
            // Checked again because this runs later, as the popup callback.
            if (IsCollected.Value) return;

            // When resources are short, the missing-resources popup replaces the confirmation
            // popup and nothing is bought.
            if (MiniBankHelper.TryOpenMissingResourcesPopup(_price,
                mode: MissingResourcesMode.VariaResourcesInfo))
            {
                AppViewModel.Popups.Close(PopupType.ResourceSpecifiedPurchaseConfirmationPopup);

                return;
            }

            // The command receives the part number minus one, so part 2 is sent as 1.
            new BuyBlackMarketOfferCmd(_drawingsSot.Id, PartNumber.Value - 1).Execute();
        }
    }
}
