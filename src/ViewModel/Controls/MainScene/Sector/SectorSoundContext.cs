/*
 * Keeps two sound flags for the sector view. Town sound stays at its initial true, while farm
 * sound is recomputed on refresh and is on only when the user has a building matching a fixed type
 * and second argument; the context subscribes to the sector's building-finished event.
 */
using System.Linq;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Controls.MainScene.Sector
{
    public class SectorSoundContext : RefreshableContext
    {
        public readonly BoolProperty FarmSoundEnabled = new BoolProperty(true);
        public readonly BoolProperty TownSoundEnabled = new BoolProperty(true);

        protected override void Subscribe(Model.Gameplay.UserReadContext user)
        {
            Subscriber.Enable(user.Sector.OnBuildingFinished);
        }

        protected override void Refresh(Model.Gameplay.UserReadContext user)
        {
            FarmSoundEnabled.Set(user.Sector.GetBuildings(106, 2).FirstOrDefault() != null);
        }
    }
}
