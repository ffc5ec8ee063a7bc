/*
 * Feeds the sector's clickable building overlays: it exposes troop, bunker, defence, loss and
 * research figures as bindable properties and turns clicks into form openings. Subscribe registers
 * the unit, troop, technology and building events that mark the context for update, and Refresh
 * recomputes every property from the read user context. The click handlers that target one
 * building resolve it through GetSceneObject, which takes the first matching building of a fixed
 * type id from the sector.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Forms.CommandCenter;
using Assets.ViewModel.Base.Forms.ScientificCenter;
using Assets.ViewModel.Forms.ScientificCenter;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector
{
    public class SectorClickersContext : RefreshableContext
    {
        public readonly StringProperty BunkerValue = new StringProperty();
        public readonly StringProperty GatesValue = new StringProperty();
        public readonly StringProperty CommandCenterValue = new StringProperty();
        public readonly StringProperty HospitalValue = new StringProperty();
        public readonly BoolProperty HospitalIndicator = new BoolProperty();
        public readonly BoolProperty ResearchClickerVisible = new BoolProperty();
        public readonly BoolProperty HospitalClickerVisibility = new BoolProperty();

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Units.OnUnitAdded);
            Subscriber.Enable(user.Units.OnUnitRemoved);
            Subscriber.Enable(user.Units.OnUnitStateChanged);
            Subscriber.Enable(user.Troops.OnLossesChanged);
            Subscriber.Enable(user.Technologies.OnChanged);
            // Level is tested first, so GetLevelInfo is never reached for a level-zero building;
            // only buildings whose level info carries DefenceBonusPoints pass the lambda.
            Subscriber.Enable(user.Sector.OnBuildingsAdded, so => so.Level > 0 && so.Type.BuildingInfo.GetLevelInfo(so.Level).DefenceBonusPoints != null);
            Subscriber.Enable(user.Sector.OnBuildingsRemoved, so => so.Level > 0 && so.Type.BuildingInfo.GetLevelInfo(so.Level).DefenceBonusPoints != null);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Sums allied troops present in the sector with the capacity of the user's own troops;
            // for example 12 allied troops plus a capacity of 30 shows 42.
            this.CommandCenterValue.Set(user.Units.GetAllyTroopsInSectorAmount() + user.Troops.Get().Capacity());

            this.BunkerValue.Set(user.Units.GetTroopsInBunkerAmount());

            this.GatesValue.Set(user.Sector.GetSectorDefence());

            var losses = user.Troops.GetTotalTroopsLossesCount();

            // Zero losses set the value to null instead of 0, so the property is empty rather than
            // holding a zero count.
            if (losses > 0)
                this.HospitalValue.Set(losses);
            else
                this.HospitalValue.Set(null);

            // FreeLosses may be null: the indicator follows its presence alone, while the clicker
            // also needs at least one entry, and the && keeps Count from being read on null.
            var hasFreeLosses = user.Troops.FreeLosses != null;
            this.HospitalIndicator.Set(hasFreeLosses);
            this.HospitalClickerVisibility.Set(hasFreeLosses && user.Troops.FreeLosses.Count > 0);

            // The research clicker shows only while nothing is being researched and some
            // technology is still left.
            this.ResearchClickerVisible.Set(!user.Technologies.CheckTechnologyInProgress() && !user.Technologies.AllTechnologiesResearched);
        }

        public void OnBunkerClick()
        {
            AppViewModel.Forms.OpenBuilding(this.GetSceneObject(150));
        }

        public void OnGatesClick()
        {
            AppViewModel.Forms.OpenBuilding(this.GetSceneObject(202));
        }

        public void OnCommandCenterClick()
        {
            AppViewModel.Forms.Open(FormType.CommandCenterForm, new CommandCenterContext.State
                {
                    TabToOpen = CommandCenterContext.Tab.TroopsInSector
                });
        }

        public void OnHospitalClick()
        {
            AppViewModel.Forms.Open(FormType.HospitalForm);
        }

        public void OnResearchCenterClick()
        {
            AppViewModel.Forms.Open(FormType.ScientificCenter, new ScientificCenterContext.State
                {
                    TabToOpen = ScientificCenterContext.Tab.TechTree
                });
        }

        public void OnEmbassyClick()
        {
            AppViewModel.Forms.OpenBuilding(this.GetSceneObject(101));
        }

        /// <summary>
        /// Builds a user reference to the first building with the given type id, and First throws
        /// if the sector holds none. The reference is filled while the read context is open, and
        /// that context is disposed before the caller opens the form.
        /// </summary>
        private UserRef<SceneObject> GetSceneObject(int typeId)
        {
            var soRef = new UserRef<SceneObject>();

            using (var user = AppModel.ReadUser())
                soRef.Set(user, user.Sector.GetBuildings(typeId, 1).First());

            return soRef;
        }
    }
}
