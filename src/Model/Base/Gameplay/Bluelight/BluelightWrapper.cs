using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Bluelight.Data;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Bluelight
{
    /// <summary>
    /// The user's points events: each state collects points from purchases toward its steps.
    /// </summary>
    public abstract class BluelightWrapperReadOnly
    {
        public readonly UserEvent<BluelightState> OnChanged = new UserEvent<BluelightState>("BluelightWrapper.OnChanged");
        public readonly UserEvent<BluelightState> OnOpened = new UserEvent<BluelightState>("BluelightWrapper.OnOpened");

        protected readonly UserGameData GameData;

        protected BluelightWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        public IEnumerable<BluelightState> States
        {
            get
            {
                var data = GameData.BluelightData;
                return data == null || data.BluelightByEventIds == null
                    ? Enumerable.Empty<BluelightState>()
                    : data.BluelightByEventIds.Values;
            }
        }

        public BluelightState GetState(long eventId)
        {
            return States.FirstOrDefault(s => s.EventId == eventId);
        }

        /// <summary>
        /// The state whose time is running now and that is not closed, or null.
        /// </summary>
        public BluelightState GetActive()
        {
            var now = AppModel.ServerTime.UtcNow;
            return States.FirstOrDefault(s => s.StateId != BluelightStateId.Closed && s.BeginTime <= now && now < s.EndTime);
        }

        /// <summary>
        /// Points a purchase of the given price brings while an event runs: one a unit of price.
        /// </summary>
        public double GetPointByPrice(double price)
        {
            return GetActive() != null ? price : 0;
        }

        public int GetPointsToNextStep(BluelightState state)
        {
            return (int)Math.Ceiling(Math.Max(0, state.PointsRequired - state.Points));
        }
    }

    public class BluelightWrapper : BluelightWrapperReadOnly
    {
        public BluelightWrapper(User user) : base(user)
        {
        }
    }
}
