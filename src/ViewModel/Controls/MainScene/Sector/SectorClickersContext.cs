/*
 * Feeds the sector's bunker, gates, command center and hospital counters. Unit and troop events,
 * along with adds and removals of buildings that carry defence bonus points, make Refresh
 * recompute every counter at once. The click handlers either open a fixed form or look up the
 * first building of a given type id and open it, in the command center case on its
 * troops-in-sector tab.
 */
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.CommandCenter;

namespace Assets.ViewModel.Controls.MainScene.Sector
{
    public class SectorClickersContext : RefreshableContext
    {
        public readonly StringProperty BunkerValue = new StringProperty();
        public readonly StringProperty GatesValue = new StringProperty();
        public readonly StringProperty CommandCenterValue = new StringProperty();
        public readonly StringProperty HospitalValue = new StringProperty();
        public readonly BoolProperty HospitalIndicator = new BoolProperty();

        protected override void Subscribe(UserReadContext user)
        {
            this.Subscriber.Enable<Unit>(user.Units.OnUnitAdded);
            this.Subscriber.Enable<Unit>(user.Units.OnUnitRemoved);
            this.Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
            this.Subscriber.Enable(user.Troops.OnLossesChanged);
            this.Subscriber.Enable(user.Troops.OnLossesChanged);
            // Only buildings above level zero whose current level info has defence bonus points
            // trigger a refresh on add or removal. Other building changes are ignored here.
            this.Subscriber.Enable<SceneObject>(user.Sector.OnBuildingsAdded, so => so.Level > 0 && so.Type.BuildingInfo.GetLevelInfo(so.Level).DefenceBonusPoints != null);
            this.Subscriber.Enable<SceneObject>(user.Sector.OnBuildingsRemoved, so => so.Level > 0 && so.Type.BuildingInfo.GetLevelInfo(so.Level).DefenceBonusPoints != null);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Allied troops stationed in the sector plus the capacity of the player's own troops.
            this.CommandCenterValue.Set(user.Units.GetAllyTroopsInSectorAmount() + user.Troops.Get().Capacity());
            this.BunkerValue.Set(user.Units.GetTroopsInBunkerAmount());
            this.GatesValue.Set(user.Sector.GetSectorDefence());

            long troopLossesAmount = user.Troops.GetTotalTroopsLossesCount();
            // With no losses, the text is set to null so no number shows. For example, 0 losses
            // gives null and 12 gives "12".
            if (troopLossesAmount > 0)
            {
                this.HospitalValue.Set(troopLossesAmount);
            }
            else
            {
                this.HospitalValue.Set((string)null);
            }
            // The indicator is lit whenever any free losses data exists, regardless of the count.
            this.HospitalIndicator.Set(user.Troops.FreeLosses != null);
        }

        public void OnBunkerClick()
        {
            AppViewModel.Forms.OpenBuilding(GetSceneObject(150));
        }

        public void OnGatesClick()
        {
            AppViewModel.Forms.OpenBuilding(GetSceneObject(202));

        }

        public void OnCommandCenterClick()
        {
            AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State(GetSceneObject(110)) { TabToOpen = CommandCenterContext.Tab.TroopsInSector });
        }

        public void OnHospitalClick()
        {
            AppViewModel.Forms.Open(FormType.HospitalForm);
        }

        /// <summary>
        /// Reads the first building of the given type in a short-lived user context and returns a
        /// reference to it. First() throws if the sector has no building of that type.
        /// </summary>
        private UserRef<SceneObject> GetSceneObject(int typeId)
        {
            var result = new UserRef<SceneObject>();
            using (var context = AppModel.ReadUser())
            {
                result.Set(context, context.Sector.GetBuildings(typeId).First());
            }
            return result;

        }
    }
}
