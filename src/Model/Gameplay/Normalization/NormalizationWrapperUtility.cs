using System;

namespace Assets.Model.Gameplay.Normalization
{
    public static class NormalizationWrapperUtility
    {
        /// <summary>
        /// An event at the given time that normalizes the user up to it, as every event does, and
        /// then runs the action with the user, the time and the event.
        /// </summary>
        public static INEvent Normalize(UserEditContext user, DateTime time, Action<UserEditContext, DateTime, INEvent> action)
        {
            return new NEventAction(time, action);
        }

        private class NEventAction : NEvent
        {
            private readonly Action<UserEditContext, DateTime, INEvent> _action;

            public NEventAction(DateTime time, Action<UserEditContext, DateTime, INEvent> action) : base(time)
            {
                _action = action;
            }

            protected override void PostProcess(UserEditContext user, DateTime fromTime)
            {
                _action(user, Time, this);
            }
        }
    }
}
