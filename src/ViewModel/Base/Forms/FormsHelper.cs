/*
 * Static checks run before certain forms are opened. Each returns true when the caller may go on.
 * Otherwise it opens a replacement form, alert or message and returns false, so a false result
 * needs no further handling by the caller.
 */
using System.Linq;

using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Common;
using Assets.Model.Common.Debugging;

using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms
{
    public static class FormsHelper
    {
        /// <summary>
        /// Building type id used both to find the building and to find its target slot for the
        /// shop.
        /// </summary>
        private const int RadarTypeId = 138;

        public static bool RadarValidateOpend(UserReadContext user)
        {
            // Returns true as soon as the sector has a building of this type, built or not.
            var radar = user.Sector.GetBuildingByType(RadarTypeId);
            if(radar == null)
            {
                AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContext.State
                    {
                        Message = Localizer.Instance.Localize("forms-radar-openRadarMissingError"),
                        IsCancellable = true,
                        Buttons = DialogResult.Ok,
                        FirstButtonText = Localizer.Instance.Localize("forms-radar-radarMissingGoToBuildingShop"),
                        OnDialogResult = result =>
                        {
                            // Only the OK result leads to the shop; cancelling the alert just
                            // closes it.
                            if(result != DialogResult.Ok) return;
                            int? slotId;
                            // The callback runs later, when the alert is answered, so it reads the
                            // user through its own context instead of the method parameter.
                            using (var userRead = AppModel.ReadUser())
                            {
                                slotId = userRead.Sector.GetTargetSlot(RadarTypeId);
                            }
                            AppViewModel.Forms.Open(FormType.BuildingShopForm, new ViewModel.Forms.BuildingShop.BuildingShopContext.State()
                            {
                                SlotId = slotId
                            });
                        }
                    });
                return false;
            }
            return true;
        }

        public static bool IsBankCanBeShown(UserReadContext user)
        {
            var openedForm = AppViewModel.Forms.CurrentForm;
            // An already open bank form means no second one is opened.
            if(openedForm != null && openedForm.Type == FormType.BankForm)
                return false;
            // A Treasure event without a GiftDiscount sends the player to the treasure box form
            // instead of the bank, and the result is false either way.
            bool treasureEvent = user.GlobalEvents.Treasure != null
                                 && user.GlobalEvents.GiftDiscount == null;
            if(treasureEvent)
            {
                if(openedForm != null && openedForm.Type == FormType.TreasureBoxForm)
                    return false;
                AppViewModel.Forms.Open(FormType.TreasureBoxForm);
                return false;
            }
     
            var goods = AppModel.Payments.GetVisibleProducts(user);
            // The bank opens only if at least one visible product exists; otherwise a red message
            // box explains why.
            if(goods != null && goods.Any())
                return true;

            AppViewModel.Dialogs.OpenMessageBox(Localizer.SafeLocalize("forms-bank-notAvailable"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
            return false;
        }

        /// <summary>
        /// Returns true only for a built building of this type. A missing one opens the info form
        /// for its type and target slot. An unbuilt one opens the info form for that building
        /// instance.
        /// </summary>
        public static bool ValidateBuildingExistance(int buildingTypeId)
        {
            SceneObject building;
            int? targetSlot;
            using (var user = AppModel.ReadUser())
            {
                building = user.Sector.GetBuildingByType(buildingTypeId);
                targetSlot = user.Sector.GetTargetSlot(buildingTypeId);
            }
            if(building == null)
            {
                AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(StaticData.GetObjectType(buildingTypeId), targetSlot));
                return false;
            }
            if(building.IsBuilt)
                return true;
            UserRef<SceneObject> buildingRef;
            // A second read context is opened to wrap the found building in a UserRef for the info
            // form.
            using (var user = AppModel.ReadUser())
            {
                buildingRef = new UserRef<SceneObject>(user, building);
            }
            AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(buildingRef));
            return false;
        }
    }
}
