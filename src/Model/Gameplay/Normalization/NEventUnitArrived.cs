/*
 * Handles a unit reaching the end of its move. A notification is chosen by which movement state is
 * set, then the unit is marked as arrived and a state-changed signal is queued.
 */
namespace Assets.Model.Gameplay.Normalization
{
    using System;
    using Units;

    public class NEventUnitArrived : NEvent
    {
        private readonly Unit _unit;

        public NEventUnitArrived(Unit unit, DateTime time) :
            base(time)
        {
            _unit = unit;
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            // Both checks run before Arrive and are independent, so a unit with both states set
            // gets both notifications.
            if (_unit.StateMovingForward != null)
            {
                user.Notifications.UnitArrivedToTarget(_unit);
            }

            if (_unit.StateMovingBack != null)
            {
                user.Notifications.UnitArrivedToOwner(_unit);
            }

            user.Units.Arrive(_unit);
            user.Units.OnUnitStateChanged.Enqueue(_unit);
        }
    }
}
