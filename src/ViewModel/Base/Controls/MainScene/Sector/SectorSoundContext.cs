/*
 * Derives ambient sound flags for the sector: on each building-finished event, Refresh sets the
 * farm sound flag from whether the sector holds any building of type id 106 queried with the
 * second argument 2. The town flag is not changed here and keeps its initial true.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using System.Linq;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector
{
    public class SectorSoundContext : RefreshableContext
    {
        public readonly BoolProperty FarmSoundEnabled = new BoolProperty(true);
        public readonly BoolProperty TownSoundEnabled = new BoolProperty(true);

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Sector.OnBuildingFinished);
        }

        protected override void Refresh(UserReadContext user)
        {
            FarmSoundEnabled.Set(user.Sector.GetBuildings(106, 2).FirstOrDefault() != null);
        }
    }
}
