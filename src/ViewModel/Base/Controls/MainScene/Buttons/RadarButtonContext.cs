/*
 * Shows the radar button only when the sector returns a radar building for the lookup with 0. Its
 * badge counts raid locations that LocationsHelper.IsAvailable accepts, and is 0 when the location
 * list is null. A click opens the radar form on the raid locations tab.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.ViewModel.Forms.Radar;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay.Common.SceneObjectTypes;

namespace Assets.ViewModel.Base.Controls.MainScene.Buttons
{
    public class RadarButtonContext : MainUiButtonContext
    {
        public RadarButtonContext()
        {
        }

        public override void Set(UserReadContext user)
        {
            base.Set(user);

            if (!IsVisible.ReadValue())
                return;

            Amount.Set(user.Raids.Locations == null ? 0 : user.Raids.Locations.Where(LocationsHelper.IsAvailable).Count());
        }

        protected override bool GetVisibility(UserReadContext user)
        {
            return user.Sector.GetBuildingByType(BuildingTypeId.SpecialObject_00Radar, 0) != null;
        }

        public override void OnClick()
        {
            AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.RaidLocations));
        }
    }
}
