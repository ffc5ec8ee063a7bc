/*
 * Completes a resource conversion job once resources are advanced to its finish time, finishing
 * the job before raising the job-changed event.
 */
using System;
using Assets.Model.Gameplay.ResourcesConversion.Data;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Gameplay.Normalization
{
    public class NEventResourcesConversionFinished : NEvent
    {
        private readonly ResourcesConversionJob _job;
        public NEventResourcesConversionFinished(ResourcesConversionJob job, DateTime time) : base(time)
        {
            _job = job;
        }
        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            user.ResourcesConversion.FinishJob(_job);
            user.ResourcesConversion.ResourcesConversionJobChanged.Enqueue();
        }
    }
}
