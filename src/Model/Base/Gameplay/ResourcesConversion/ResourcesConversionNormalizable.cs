/*
 * Lets time normalization find a finished conversion job. GetNextEvent scans the user's jobs for
 * ones whose finish time is at or before a given time and wraps the earliest in a finished event.
 * A single shared instance is created lazily under a lock with a double null check.
 */
namespace Assets.Model.Base.Gameplay.ResourcesConversion
{
    using Assets.Model.Gameplay.Normalization;
    using Assets.Model.Gameplay.ResourcesConversion.Data;

    using System;

    public class ResourcesConversionNormalizable : INormalizable
    {
        private static ResourcesConversionNormalizable _instance;
        private static readonly object SyncObj = new object();

        public static ResourcesConversionNormalizable Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new ResourcesConversionNormalizable();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns null when the user has no conversion data or no job qualifies.
        /// </summary>
        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            if (!user.ResourcesConversion.HasData)
            {
                return null;
            }

            ResourcesConversionJob minJob = null;
            foreach (ResourcesConversionJob job in user.ResourcesConversion.CurrentJobs)
            {
                // Skips jobs with no finish time. Each match lowers time to that job's finish
                // time, so the scan ends on the earliest one. Example: with time 10:00 and jobs
                // finishing at 9:00, 8:00 and 9:30, it picks 9:00, then 8:00, then skips 9:30, so
                // the result is the 8:00 job. Among equal finish times, the later one in the list
                // wins.
                if (!job.ConversionFinishTime.HasValue || job.ConversionFinishTime.Value > time)
                {
                    continue;
                }

                minJob = job;
                time = job.ConversionFinishTime.Value;
            }

            // At this point time equals the chosen job's finish time, so the event carries that
            // time.
            return minJob != null && !(minJob.ConversionFinishTime.HasValue && minJob.ConversionFinishTime.Value > time)
                       ? new NEventResourcesConversionFinished(minJob, time)
                       : null;
        }
    }
}
