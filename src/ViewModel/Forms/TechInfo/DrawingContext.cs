/*
 * Backs one drawing part slot in the technology info form and handles its purchase. Set binds the
 * technology type and caches the matching drawing object and its per-part price, which OnClick and
 * BuyDrawing both read, so Set must run before either. OnClick ignores collected parts and then
 * opens either a purchase confirmation whose callback is BuyDrawing, or a message box when
 * prerequisite technologies are missing.
 */
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;

namespace Assets.ViewModel.Forms.TechInfo
{
    public class DrawingContext : SimpleContext
    {
        private SceneObjectType _drawingsSot;
        private Resources _price;

        public readonly BoolProperty IsCollected = new BoolProperty();
        public readonly IntProperty PartNumber = new IntProperty();
        public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();

        public DrawingContext()
        {
        }

        /// <summary>
        /// A null type or the same type leaves Type unchanged, but the drawing and price are looked
        /// up again from Type either way.
        /// </summary>
        public DrawingContext Set(SceneObjectType type)
        {
            if (Type.Value != type && type != null)
                Type.Set(type);

            _drawingsSot = StaticData.GetDrawingForTechnology(Type.Value.Id);
            _price = _drawingsSot.DrawingInfo.PricePerPart;
            return this;
        }

        public void OnClick()
        {
            if (IsCollected)
                return;

            //Show a "quest drawing popup" instead of the normal one.
            if (Type.Value.Id == 1076 && PartNumber == 2)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-techInfo-drawings-questDrawing"), DialogResult.Ok, true, null, null);
                return;
            }
            // Purchase is offered when the part price includes black crystals, or when none of the
            // technology's missing requirements are scene objects that are technologies.
            if (CheckProtoCrystals() || CheckPreviousTechnologies())
            {
                // An active wizard popup is closed synchronously before the confirmation opens.
                if (AppViewModel.MainScene.Context.Wizard.HasAnActiveWizard)
                {
                    AppViewModel.Popups.CloseSync(PopupType.WizardPopup);
                }

                // The description key depends on whether the price includes gold.
                AppViewModel.Popups.Open(PopupType.ResourceSpecifiedPurchaseConfirmationPopup, new ResourceSpecifiedPurchaseConfirmationContext.State
                {
                    Text = Localizer.Instance.Localize(_price.GoldMoney > 0 ? "popup-techInfo-buyDrawingDescription" : "popup-techInfo-buyDrawingForProtoCrystalsDescription"),
                    Resources = _price,
                    OnClick = BuyDrawing
                });
            }
            else
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-techInfo-drawing-needPrevTechnologies"), DialogResult.Ok, true, null, null);
            }
        }

        private bool CheckProtoCrystals()
        {
            return _price.BlackCrystals > 0;
        }

        private bool CheckPreviousTechnologies()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var sceneObject = user.Technologies[Type.Value.Id];
                var missingObjects = sceneObject.Buyable.MissingObjects;
                // A null MissingObjects list counts as having no missing prerequisites.
                return missingObjects == null || !missingObjects.Where(o => o.RequiredType == RequiredType.SceneObject && StaticData.GetObjectType(o.TypeId).IsTechnology).Any();
            }
        }

        protected void BuyDrawing()
        {
            // The collected check is repeated because this runs later, as the popup's callback.
            if (IsCollected)
                return;

            // When MiniBankHelper.CheckAndOpen returns false the confirmation popup is closed and
            // nothing is bought.
            if (!MiniBankHelper.CheckAndOpen(_price))
            {
                AppViewModel.Popups.Close(PopupType.ResourceSpecifiedPurchaseConfirmationPopup);
                return;
            }

            // The offer index is PartNumber minus one, so part 2 is sent as 1.
            var cmd = new BuyBlackMarketOfferCmd(_drawingsSot.Id, PartNumber - 1);
            cmd.Execute();
        }
    }
}
