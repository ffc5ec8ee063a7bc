using System;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay.Users;
using Assets.Serialization;
using Constructable = Assets.Model.Base.Gameplay.Users.Constructable;

using Assets.Model.Base.Gameplay.Users;
namespace Assets.Model.Gameplay.Common.SceneObjects.Info
{
    /// <summary>
    /// Level plus the start and finish times of the current upgrade or destruction.
    /// </summary>
    public class ConstructionObjInfo : IUpdatable<ConstructionObjInfo>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Constructable _constructable;

        [Json("l")]
        public int Level;

        [Json("s")]
        public DateTime? ConstructionStartTime;

        [Json("f")]
        public DateTime? ConstructionFinishTime;

        /// <summary>
        /// Set while the construction is a destruction (an inventory item being powdered) rather
        /// than an upgrade.
        /// </summary>
        [Json("d")]
        public bool IsDestruction;

        /// <summary>
        /// Not serialized and not copied by Update, yet part of CalcHash. SceneObject.Update clears
        /// it after a level change.
        /// </summary>
        [JsonSkip]
        public bool InstantFinish;

        public Constructable Constructable
        {
            // Resolved on first use and cached for the life of this object.
            get { return _constructable ?? (_constructable = ConstructionWrapperReadOnly.GetConstructable(this)); }
        }

        /// <summary>
        /// Events are queued by comparing current values with the incoming ones, so this must run
        /// before the fields are overwritten. A null other changes nothing.
        /// </summary>
        public void Update(UserEditContext user, ConstructionObjInfo other)
        {
            if (other == null)
            {
                return;
            }

            if (Level != other.Level)
            {
                Constructable.OnLevelChanged.Enqueue();
            }

            // A change in either time counts. An incoming start time means started, its absence
            // means finished.
            if (ConstructionStartTime != other.ConstructionStartTime || ConstructionFinishTime != other.ConstructionFinishTime)
            {
                if (other.ConstructionStartTime.HasValue)
                {
                    Constructable.OnConstructionStarted.Enqueue();
                }
                else
                {
                    Constructable.OnConstructionFinished.Enqueue();
                }
            }

            Level = other.Level;
            ConstructionStartTime = other.ConstructionStartTime;
            ConstructionFinishTime = other.ConstructionFinishTime;
            IsDestruction = other.IsDestruction;
        }

        public int CalcHash()
        {
            var hash = Level;

            hash = (hash*397) ^ ConstructionStartTime.GetHashCode();
            hash = (hash*397) ^ ConstructionFinishTime.GetHashCode();
            hash = (hash*397) ^ InstantFinish.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Start time is known but the finish time is not yet set.
        /// </summary>
        public bool IsStartingProgress
        {
            get { return ConstructionStartTime != null && ConstructionFinishTime == null; }
        }

        public bool IsInProgress
        {
            get { return ConstructionFinishTime != null && ConstructionStartTime != null; }
        }

        public int? Progress
        {
            get
            {
                if (ConstructionFinishTime == null || ConstructionStartTime == null)
                {
                    return null;
                }

                // Uses the normalization time, while LeftTime uses server time.
                var time = UserReadContext.Current.Normalization.Time;
                
                // Past the finish time this reports 100, logging an error in Normal mode. With
                // InstantFinish the formula below runs anyway and can go above 100.
                if (!InstantFinish && time > ConstructionFinishTime.Value)
                {
                    if (Normalizer.Mode == NormalizationMode.Normal)
                    {
                        Log.Error("Construction finish time < NormalizationTime");
                    }                    

                    return 100;
                }
                else
                {
                    var leftTime = (ConstructionFinishTime.Value - time).TotalSeconds;
                    var totalTime = (ConstructionFinishTime.Value - ConstructionStartTime.Value).TotalSeconds; 

                    // Example: start 10:00, finish 11:00, time 10:15 gives left 2700 s, total 3600
                    // s, so 100 * (1 - 0.75) = 25.
                    return (int) (100*(1 - leftTime/totalTime));
                }
            }
        }

        public TimeSpan? LeftTime
        {
            get
            {
                if (!ConstructionFinishTime.HasValue)
                {
                    return null;
                }

                // Clamped so a passed finish time gives zero, never a negative span.
                var left = ConstructionFinishTime.Value - AppModel.ServerTime.UtcNow;

                return left.TotalSeconds <= 0 ? default(TimeSpan) : left;
            }
        }
    }
}
