/*
 * Backs the repair and improve buttons of a defence building. Set keeps a reference to the object
 * and sets the broken flag and the improve button's visibility. OnRepair runs the repair command
 * on the object. OnImprove opens the building shop for the object's slot, with this object passed
 * as the current robot.
 */
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.BuildingShop;

namespace Assets.ViewModel.Forms.BuildingInfo
{
    public class DefenceBuildingControlsContext : SimpleContext
    {
        #region Properties
        public readonly BoolProperty IsBroken = new BoolProperty();
        public readonly BoolProperty ImproveButtonVisibility = new BoolProperty();
        #endregion

        private UserRef<SceneObject> _soRef;

        public void Set(UserReadContext user, SceneObject so)
        {
            _soRef = new UserRef<SceneObject>(user, so);
            IsBroken.Set(so.BuildingInfo.Broken);
            // Improve is hidden for broken buildings and for type id 510.
            ImproveButtonVisibility.Set(so.TypeId != 510 && !so.BuildingInfo.Broken);
        }

        public void OnRepair()
        {
            new RepairBuildingCmd(_soRef).Execute();
        }

        public void OnImprove()
        {
            using (UserReadContext user = AppModel.ReadUser())
            {
                var so = _soRef.Get(user);
                var slotId = so.GraphicsInfo.SlotId;
                AppViewModel.Forms.Open(FormType.BuildingShopForm, new BuildingShopContext.State() { SlotId = slotId, CurrentRobotRef = _soRef });
            }
        }
    }
}
