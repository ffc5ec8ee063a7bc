/*
 * Builds the construction summary on the action panel: a busy-to-enabled worker badge plus the
 * progress, remaining time and free-boost flag of the building due to finish soonest. Initialize
 * sizes Items to the worker count, and Subscribe turns on normalized refreshes.
 * RefreshOnNormalized then recomputes every property from the worker list, using
 * GetBuildingInProgress.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using System.Linq;

namespace Assets.ViewModel.Base.Controls.ActionPanel
{
    public class ActionPanelBuildContext : RefreshableContext
    {
        public readonly StringProperty BuildBadge = new StringProperty();
        public readonly FloatProperty BuildProgress = new FloatProperty();
        public readonly BoolProperty InProgress = new BoolProperty();
        public readonly BoolProperty HasFreeBoost = new BoolProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly Collection<ActionPanelBuildItemContext> Items = new Collection<ActionPanelBuildItemContext>();

        protected override void Initialize(UserReadContext user)
        {
            Items.SetByIndex(user.Workers.Workers.Length);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized();
        }

        /// <summary>
        /// Keeps only workers whose building is in progress with both progress and remaining time
        /// known, and returns the one with the shortest remaining time, or null. progressValue gets
        /// that building's raw progress, or 0 when no building qualifies.
        /// </summary>
        private SceneObject GetBuildingInProgress(UserReadContext user, out float progressValue)
        {
            progressValue = 0;
            var inProgressBuilding = user.Workers.Workers
                .Where(w => w.BuildingObject != null && w.BuildingObject.ConstructionInfo.IsInProgress 
                         && w.BuildingObject.ConstructionInfo.Progress != null  && w.BuildingObject.ConstructionInfo.LeftTime != null)
                .OrderBy(w => w.BuildingObject.ConstructionInfo.LeftTime.Value).Select(w => w.BuildingObject).FirstOrDefault();
            if (inProgressBuilding != null)
            {
                if(inProgressBuilding.ConstructionInfo.Progress != null)
                    progressValue = inProgressBuilding.ConstructionInfo.Progress.Value;
            }

            return inProgressBuilding;
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // Disabled workers are left out of the total, so 2 busy, 1 idle and 1 disabled shows
            // "2/3".
            var activeWorkersCount = user.Workers.Workers.Count(info => info.State == WorkerState.Busy);
            var allWorkersCount = user.Workers.Workers.Count(info => info.State != WorkerState.Disabled);
            BuildBadge.Set(string.Format("{0}/{1}", activeWorkersCount, allWorkersCount));
            if (activeWorkersCount > 0)
            {
                float progress;
                var inProgressBuilding = GetBuildingInProgress(user, out progress);
                // Progress is a percentage scaled to 0..1, so 30 becomes 0.3; with no qualifying
                // building it stays 0.
                BuildProgress.Set(progress/100f);
                InProgress.Set(true);

                // Busy workers without a qualifying building end with InProgress false, replacing
                // the true set above.
                if (inProgressBuilding != null)
                {
                    var leftTime = inProgressBuilding.ConstructionInfo.LeftTime;
                    Time.Set((leftTime != null && leftTime.Value.TotalSeconds > 1) 
                        ? FormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.ThreeValues)
                        : string.Empty);

                    // A null price or a zero gold price counts as a free boost.
                    var instantCost = user.Shop.GetInstantObjectBoostPrice(inProgressBuilding);

                    HasFreeBoost.Set(instantCost == null || instantCost.GoldMoney == 0);
                }
                else
                {
                    Time.Set(string.Empty);
                    HasFreeBoost.Set(false);
                    InProgress.Set(false);
                }
            }
            else
            {
                Time.Set(string.Empty);
                BuildProgress.Set(0);
                HasFreeBoost.Set(false);
                InProgress.Set(false);
            }
        }
    }
}
