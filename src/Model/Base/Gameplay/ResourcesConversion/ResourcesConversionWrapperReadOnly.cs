/*
 * Gives read access to a user's conversion state, which lives in the user's game data. It reports
 * whether data exists and exposes the job list, the first job, the acceleration and the job
 * durations. Subclasses receive the game data and the resource, notification and effect wrappers
 * through the constructor. Other code enqueues ResourcesConversionJobChanged when jobs change.
 * Every member except HasData reads ResourcesConversionData without a null check, so callers must
 * check HasData first.
 */
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Static.Data;
namespace Assets.Model.Base.Gameplay.ResourcesConversion
{
    using Assets.Model.Common.Events;
    using Assets.Model.Gameplay.Misc;
    using Assets.Model.Gameplay.ResourcesConversion.Data;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Static.Data;
    using Assets.Model.Base.Gameplay.Users;
    using Assets.Model.Gameplay.Users.Data;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    public abstract class ResourcesConversionWrapperReadOnly
    {
        protected UserGameData GameData;
        protected NotificationsWrapper Notifications;
        protected ResourceWrapper Resources;
        protected EffectWrapper Effect;

        public UserEvent ResourcesConversionJobChanged = new UserEvent("ResourcesConversionJob.ResourcesConversionJobChanged");

        protected ResourcesConversionWrapperReadOnly(User user, ResourceWrapper resources, NotificationsWrapper notifications, EffectWrapper effect)
        {
            // The game data must pass UpdatableUtils.MustBeUpdatable before it is kept for later
            // reads.
            this.GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
            this.Notifications = notifications;
            this.Resources = resources;
            this.Effect = effect;
        }
        /// <summary>
        /// True only when both the data object and its job list exist; an empty list still counts.
        /// </summary>
        public bool HasData
        {
            get { return this.GameData.ResourcesConversionData != null && this.GameData.ResourcesConversionData.CurrentJobs != null; }
        }

        /// <summary>
        /// Returns the first job in list order, or null for an empty or null list.
        /// ResourcesConversionData itself must still be non-null.
        /// </summary>
        public ResourcesConversionJob CurrentJob
        {
            get { return GameData.ResourcesConversionData.CurrentJobs != null ? GameData.ResourcesConversionData.CurrentJobs.FirstOrDefault() : null; }
        }

        /// <summary>
        /// Returns the stored list itself, so adding or removing through it changes the game data
        /// directly.
        /// </summary>
        public List<ResourcesConversionJob> CurrentJobs
        {
            get { return GameData.ResourcesConversionData.CurrentJobs; }
        }

        public double CurrentAcceleration
        {
            get { return GameData.ResourcesConversionData.CurrentAcceleration; }
        }

        public TimeSpan GetJobDuration(ResourcesConversionJobType type)
        {
            return GetJobDuration(type, this.CurrentAcceleration);
        }

        /// <summary>
        /// A type with no DurationHours counts as 0 hours. The base span and the acceleration go to
        /// ConstructionData.GetConstructionTicks3, and its tick count becomes the returned span.
        /// </summary>
        public TimeSpan GetJobDuration(ResourcesConversionJobType type, double acceleration)
        {
            var hours = type.DurationHours ?? 0;
            var ratingFactor = ConstructionData.GetConstructionTicks3(TimeSpan.FromHours(hours), acceleration);
            return TimeSpan.FromTicks(ratingFactor);
        }
    }
}
