/*
 * Adds level text and an upgrade-available flag to the base slot context. It also subscribes to
 * the workers, the buyable status, the level and the start and finish of construction, so changes
 * to any of them trigger a refresh. The level is folded into change detection, so a level change
 * rebuilds Building. UpdateDetails works out UpgradeAvailable, and ResetDetails clears both values
 * for an empty slot.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Common.Contextes.Core;


namespace Assets.ViewModel.Controls.MainScene.Sector.Buildings
{
    public class SectorBuildingLeveledContext : SectorBuildingInfoContext
    {
        public readonly StringProperty Level = new StringProperty();
        public readonly BoolProperty UpgradeAvailable = new BoolProperty();

        public SectorBuildingLeveledContext()
        {
           
        }

        protected override void SubscribeBuilding(UserReadContext user, SceneObject so)
        {
            base.SubscribeBuilding(user, so);

            Subscriber.Enable(user.Workers.OnChanged);
            Subscriber.Enable(so.Buyable.OnChanged);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnLevelChanged);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnConstructionStarted);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnConstructionFinished);
        }

        protected override void UpdateDetails(UserReadContext user, SceneObject so)
        {
            // True only when every worker is available. An upgrade is allowed when the status is
            // Permitted. It is also allowed when the status is ObjectsOfSameGroupInProgress and
            // not every worker is available. It is never allowed while the object itself is in
            // progress.
            var hasFreeWorkers = user.Workers.AvailableCount == user.Workers.MaxCount;
            var upgradeAvailable = (so.Buyable.Status == Model.Gameplay.Users.BuyableStatus.Permitted
                || (!hasFreeWorkers && so.Buyable.Status == Model.Gameplay.Users.BuyableStatus.ObjectsOfSameGroupInProgress));

            UpgradeAvailable.Set(upgradeAvailable && !so.InProgress);
        }

        protected override void ResetDetails()
        {
            Level.Set((string)null);
            UpgradeAvailable.Set(false);
        }

        protected override bool GetBuildingChaged(SceneObject so)
        {
            var changed = base.GetBuildingChaged(so);
            // Both checks run before they are combined, so Level is updated even when the base
            // already reports a change.
            var levelChanged = TryChangeLevel(so);
            return changed || levelChanged;
        }

        private bool TryChangeLevel(SceneObject so)
        {
            // Types with a single level show no level text, except type ids 101, 152 and 144,
            // which show it. Types with more than one level always show it. The returned flag is
            // whatever Set reports, so it marks whether the text changed.
            bool result = (so.Type.SaleableInfo.LevelsCount == 1
                           && so.TypeId != 101 && so.TypeId != 152 && so.TypeId != 144)
                ? Level.Set((string)null)
                : Level.Set(so.Level);
            return result;
        }
    }
}
