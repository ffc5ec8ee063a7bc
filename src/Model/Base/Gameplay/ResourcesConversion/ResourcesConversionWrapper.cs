/*
 * Changes the shared resource-conversion state in GameData. It hands out job ids, creates the job
 * list when it is missing, and adds or subtracts a job's output resources. It also rescales the
 * finish times of pending jobs when the conversion-speed effect changes, and stores the applied
 * acceleration so later calls rescale only by the change.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay.ResourcesConversion.Data;
using Assets.Model.Base.Gameplay.Users;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Base.Gameplay.ResourcesConversion {
    public class ResourcesConversionWrapper : ResourcesConversionWrapperReadOnly {
        public ResourcesConversionWrapper(User user, ResourceWrapper resources, NotificationsWrapper notifications, EffectWrapper effects)
            : base(user, resources, notifications, effects) { }

        /// <summary>
        /// Returns the stored id and then advances the counter.
        /// </summary>
        public long IncrementJobId() {
            return GameData.ResourcesConversionData.NextJobId++;
        }

        /// <summary>
        /// Returns true only when the list was null and has just been created.
        /// </summary>
        public bool InitIfNeeded() {
            if (GameData.ResourcesConversionData.CurrentJobs != null)
                return false;
            GameData.ResourcesConversionData.CurrentJobs = new List<ResourcesConversionJob>();
            return true;
        }

        /// <summary>
        /// Output is credited and the notification sent even for instant jobs. Removal happens only
        /// when this job is the first in the list with its output resource type.
        /// </summary>
        public void FinishJob(ResourcesConversionJob job, bool instantJob) {
            Resources.Add(job.OutResources);
            Notifications.FinishConversionJob();
            if (!instantJob && GameData.ResourcesConversionData.CurrentJobs.FirstOrDefault(j => j.OutResourceTypeId == job.OutResourceTypeId) == job)
                GameData.ResourcesConversionData.CurrentJobs.Remove(job);
        }

        /// <summary>
        /// Subtracts only the output resources and leaves the job list unchanged.
        /// </summary>
        public void UndoJob(ResourcesConversionJob job) {
            Resources.Substract(job.OutResources);
        }

        public void UpdateJobsAcceleration(DateTime time) {
            if (!AppModel.Settings.Features.Dragon.Enabled)
                return;
            double oldAcceleration = GameData.ResourcesConversionData.CurrentAcceleration;
            double newAcceleration = Effect.GetPowerEffect(EffectTypeId.DragonBiochipConversionSpeed);
            if (newAcceleration == oldAcceleration)
                return;
            // Example: an old value of 0 and a new value of 25 give a diff of 1.25, so 10 minutes
            // remaining become 8 minutes after time.
            var diff = (100 + newAcceleration) / (100 + oldAcceleration);
            foreach (var job in GameData.ResourcesConversionData.CurrentJobs) {
                // Jobs without a finish time are not rescaled.
                if (job.ConversionFinishTime == null)
                    continue;
                var remainingTime = job.ConversionFinishTime.Value;
                var newRemainingTime = time.AddTicks((long)((remainingTime.Ticks - time.Ticks) * (1 / diff)));
                job.ConversionFinishTime = Normalizer.NormalizeTime(newRemainingTime);
            }
            GameData.ResourcesConversionData.CurrentAcceleration = newAcceleration;
        }
    }
}
