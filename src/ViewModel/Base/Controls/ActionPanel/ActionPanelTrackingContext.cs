/*
 * Action-panel summary of moving units. The badge counts moving enemy troops, and the progress bar
 * and timer follow the moving unit with the shortest remaining time. Refresh runs on unit add,
 * remove and state changes, and recomputes both the count and that nearest unit.
 * RefreshOnNormalized reads the stored unit's progress and left time on each tick. The four
 * tracking item contexts are created with fixed states and are not updated here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;

namespace Assets.ViewModel.Base.Controls.ActionPanel
{
    public class ActionPanelTrackingContext : RefreshableContext
    {
        public readonly StringProperty TrackingBadge = new StringProperty();
        public readonly FloatProperty TrackingProgress = new FloatProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly ActionPanelTrackingItemContext FromSectorContext = new ActionPanelTrackingItemContext(ActionPanelTrackingItemContext.States.FromSector);
        public readonly ActionPanelTrackingItemContext ToSectorContext = new ActionPanelTrackingItemContext(ActionPanelTrackingItemContext.States.ToSector);
        public readonly ActionPanelTrackingItemContext EnemiesContext = new ActionPanelTrackingItemContext(ActionPanelTrackingItemContext.States.Enemies);
        public readonly ActionPanelTrackingItemContext SupportersContext = new ActionPanelTrackingItemContext(ActionPanelTrackingItemContext.States.Support);

        /// <summary>
        /// Shared between Refresh and RefreshOnNormalized. Null when no moving unit has a left
        /// time.
        /// </summary>
        private Unit _nearestUnit;

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable<Unit>(user.Units.OnUnitAdded);
            Subscriber.Enable<Unit>(user.Units.OnUnitRemoved);
            Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // Unit progress is a percentage: 30 becomes 0.3. With no unit or no progress the bar
            // shows 0.
            TrackingProgress.Set(_nearestUnit != null && _nearestUnit.Progress.HasValue
                ? _nearestUnit.Progress.Value / 100f
                : 0f);
            Time.Set(_nearestUnit != null && _nearestUnit.LeftTime.HasValue
                    ? FormatHelper.GetDateTimeString(_nearestUnit.LeftTime.Value, DateFormatModes.Short)
                    : string.Empty);
        }

        protected override void Refresh(UserReadContext user)
        {
            var enemyUnits = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.Moving, UnitFilterOwnerId.Enemy, TroopsOrderId.All);
            // With no moving enemies the badge is empty rather than "0".
            TrackingBadge.Set(enemyUnits.Count > 0 ? enemyUnits.Count.ToString(CultureInfo.InvariantCulture) : string.Empty);
            // Uses any owner and any type, so the user's own units can also become the nearest
            // unit.
            List<Unit> units = user.Units.GetUnits(UnitFilterTypeId.Any, UnitFilterStateId.Moving, UnitFilterOwnerId.Any, TroopsOrderId.All);
            // The starting zero is never compared, because the nearestUnit null check accepts the
            // first candidate.
            TimeSpan shortestTime = new TimeSpan();
            Unit nearestUnit = null;

            for (int i = 0; i < units.Count; i++)
            {
                Unit unit = units[i];
                // Units without a left time cannot be ranked and are skipped.
                if (unit == null || !unit.LeftTime.HasValue) continue;

                // Strict less-than keeps the earlier unit on ties. For left times of 5, 2 and 7
                // minutes, the 2-minute unit is kept.
                if (nearestUnit == null || unit.LeftTime.Value < shortestTime)
                {
                    shortestTime = (TimeSpan) unit.LeftTime;
                    nearestUnit = unit;
                }
            }
            
            _nearestUnit = nearestUnit;
        }
    }
}
