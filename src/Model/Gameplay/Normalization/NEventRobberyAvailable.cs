/*
 * When normalization reaches this event's time, it increments the user's robbery counter at that
 * time and queues the counter-changed signal.
 */
namespace Assets.Model.Gameplay.Normalization
{
    using System;

    public class NEventRobberyAvailable : NEvent
    {
        public NEventRobberyAvailable(DateTime value) :
            base(value)
        {
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            user.Units.IncRobberyCounter(Time);
            user.Units.OnRobberyCounterChanged.Enqueue();
        }
    }
}
