/*
 * Exposes a user's map fields from the game data. MapWrapperReadOnly reads the map state, the
 * pending target position, the last direct and random teleport times, and the time left on each
 * cooldown. MapWrapper adds setters for the state and the pending position; setting the position
 * also enqueues OnChangingToMapPos, which the state setter does not. The setters hide the base
 * properties with new, so code holding a MapWrapperReadOnly reference sees only the getters.
 */
using System;
using Assets.Model.Common.Events;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Users;

using Assets.Model.Gameplay;
namespace Assets.Model.Base.Gameplay.Map
{
    public abstract class MapWrapperReadOnly
    {
        public UserEvent OnChangingToMapPos = new UserEvent("MapWrapper.OnChangingToMapPos");

        protected UserGameData GameData;

        protected MapWrapperReadOnly(User user)
        {
            GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
        }

        public MapPos ChangingToMapPos
        {
            get
            {
                return GameData.ChangingToMapPos;
            }
        }

        public MapStateId StateId
        {
            get
            {
                return GameData.MapStateId;
            }
        }

        public DateTime? LastTeleportationTime
        {
            get
            {
                // Missing MapData reads as no stored time, which the TimeTo properties turn into
                // null and TeleportCmd.Validate treats as no cooldown.
                return GameData.MapData == null ? null : GameData.MapData.LastTeleportationTime;
            }
        }

        public DateTime? LastRandomTeleportationTime
        {
            get
            {
                return GameData.MapData == null ? null : GameData.MapData.LastRandomTeleportationTime;
            }
        }

        public TimeSpan? TimeToNextDirectTeleportation
        {
            get
            {
                if (LastTeleportationTime == null)
                {
                    return null;
                }

                var regularTeleportationDelayTimeSpan = TimeSpan.FromDays(AppModel.Settings.Features.SectorTeleportation.RegularTeleportationDelayDays);

                // This goes negative once the cooldown has passed: a last teleport on day 0, a
                // 3-day delay and now on day 4 give minus one day. TeleportCmd rejects while this
                // value would be zero or more, but it measures with the user's normalized time.
                return (LastTeleportationTime.Value + regularTeleportationDelayTimeSpan) - AppModel.ServerTime.UtcNow;
            }
        }

        public TimeSpan? TimeToNextRandomleportation
        {
            get
            {
                if (LastRandomTeleportationTime == null)
                {
                    return null;
                }

                var regularTeleportationDelayTimeSpan = TimeSpan.FromDays(AppModel.Settings.Features.SectorTeleportation.RandomTeleportationDelayDays);

                return (LastRandomTeleportationTime.Value + regularTeleportationDelayTimeSpan) - AppModel.ServerTime.UtcNow;
            }
        }
    }

    public class MapWrapper : MapWrapperReadOnly
    {
        public MapWrapper(User user) : base(user)
        {
        }

        public new MapPos ChangingToMapPos
        {
            get { return base.ChangingToMapPos; }
            set
            {
                GameData.ChangingToMapPos = value;
                // The event is enqueued on every set, even when the value does not change.
                OnChangingToMapPos.Enqueue();
            }
        }

        public new MapStateId StateId
        {
            get { return GameData.MapStateId; }
            set { GameData.MapStateId = value; }
        }
    }
}
