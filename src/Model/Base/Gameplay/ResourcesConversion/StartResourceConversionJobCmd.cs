/*
 * Starts a resource conversion job from a static conversion type. Validate looks up the type and
 * checks the running jobs, the scale factor, the cost and the storage limit. It also caches the
 * type, the possibly scaled in and out resources, and whether the job is instant. PreEdit charges
 * the cost at once, then either finishes an instant job immediately or adds a timed job with start
 * and finish times. Edit applies the server output, refunding any price difference and taking the
 * job fields from the reply, while Undo returns the cost and removes the job. The cached fields
 * carry state between these steps, so Validate must run before the others.
 */
namespace Assets.Model.Base.Gameplay.ResourcesConversion
{
    using Assets.Model.Common.Errors;
    using Assets.Model.Base.Gameplay.Common;
    using Assets.Model.Gameplay.Normalization;
    using Assets.Model.Gameplay.ResourcesConversion.Data;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Static.Data;
    using Assets.Model.Gameplay.Users.Data;
    using Assets.Model.Network.GameServer;

    using Assets.Serialization;

    using System;
    using System.Linq;

    public class StartResourceConversionJobCmd : UserEditCmd<StartResourceConversionJobCmd.Input, StartResourceConversionJobCmd.Output>
    {
        /// <summary>
        /// The job created in PreEdit, which Edit updates and Undo removes or reverses.
        /// </summary>
        private ResourcesConversionJob _job;
        private ResourcesConversionJobType _jobType;
        private Resources _inResources;
        private Resources _outResources;
        /// <summary>
        /// True when the type has no duration, as decided in Validate.
        /// </summary>
        private bool _instantJob;

        public StartResourceConversionJobCmd(int typeId, int scaleFactor)
        {
            this.Init("StartConversionJob", new Input { TypeId = typeId, ScaleFactor = scaleFactor});
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            _jobType = StaticData.Current.ResourcesConversionData.GetType(input.TypeId);
            if (_jobType == null)
            {
                throw new ClientLogicException(ErrorCode.ResourcesConversion_TypeNotFound, "Conversion type not found");
            }

            // A type with null or 0 DurationHours is instant. It is finished at once and never
            // enters CurrentJobs, which is why it skips the one-per-output check below.
            _instantJob = _jobType.DurationHours == null || _jobType.DurationHours == 0;

            var jobs = user.ResourcesConversion.CurrentJobs;
            // Only one timed job per output resource type may be running at a time.
            if (!_instantJob && jobs != null && jobs.Any(x => x.OutResourceTypeId == _jobType.OutResourceTypeId))
            {
                throw new ClientLogicException(ErrorCode.ResourcesConversion_JobAlreadyInProgress, "Another job is already in progress");
            }

            // A ScaleFactor below 1 is rejected only for instant jobs. Timed jobs ignore
            // ScaleFactor entirely, because scaling happens only in the branch below.
            if (_instantJob && input.ScaleFactor < 1)
            {
                throw new ClientLogicException(ErrorCode.ResourcesConversion_InvalidScaleFactor, "Invalid scale factor for instant job");
            }

            _inResources = _jobType.InResources;
            _outResources = _jobType.OutResources;

            // Example: ScaleFactor 3 on an instant type scales both InResources and OutResources
            // by 3. A factor of 1 keeps the static type's own objects.
            if (_instantJob && input.ScaleFactor > 1)
            {
                _inResources = Resources.Scale(_inResources, input.ScaleFactor);
                _outResources = Resources.Scale(_outResources, input.ScaleFactor);
            }

            if (!user.Resources.IsEnough(_inResources))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to start given connection");
            }

            // check for overflow right now
            var sector = NEventBase.CalculateSectorResources(user, user.Normalization.Time, false); 
            // The forecast adds the pending output of any running job with the same output type,
            // adds this job's output and subtracts its cost. The command is accepted only when
            // limit.CanSubstract(forecast) is true.
            Resources limit = sector.Limit;
            Resources forecast = user.Resources.Raw.Clone();

            // A timed job with this output type would already have failed above, so a match here
            // can only occur while starting an instant job.
            ResourcesConversionJob oldUserJob = jobs != null ? jobs.FirstOrDefault(j => j.OutResourceTypeId == _jobType.OutResourceTypeId) : null;

            if (oldUserJob != null)
            {
                forecast.Add(oldUserJob.OutResources);
            }

            forecast.Add(_outResources);
            forecast.Substract(_inResources);

            if (!limit.CanSubstract(forecast))
            {
                throw new ClientLogicException(ErrorCode.ResourcesConversion_StorageLimitWillBeExceeded, "Storage limit will be exceeded after conversion");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // The cost is taken before the server answers; Undo adds it back.
            user.Resources.Substract(_inResources);

            // For an instant job, Id and both times stay unset.
            _job = new ResourcesConversionJob
            {
                TypeId = _jobType.Id,
                InResources = _inResources,
                OutResources = _outResources,
                OutResourceTypeId = _jobType.OutResourceTypeId
            };

            if (_instantJob)
            {
                user.ResourcesConversion.FinishJob(_job, true);
            }
            else
            {
                var duration = TimeSpan.FromHours(_jobType.DurationHours.Value);
                // Biochip jobs take their duration from GetJobDuration, with the
                // DragonBiochipConversionSpeed power effect as acceleration, instead of using the
                // plain hour count.
                if (_jobType.OutResourceTypeId == ResourceTypeId.Biochips)
                {
                    var dragonBiochipConversionSpeed = user.Effect.GetPowerEffect(EffectTypeId.DragonBiochipConversionSpeed);
                    duration = user.ResourcesConversion.GetJobDuration(_jobType, dragonBiochipConversionSpeed);
                }
                // This locally assigned id is later overwritten by the server's id when Edit calls
                // Update.
                _job.Id = user.ResourcesConversion.IncrementJobId();
                // Start and finish times are based on normalization time.
                _job.ConversionStartTime = user.Normalization.Time;
                _job.ConversionFinishTime = user.Normalization.Time.Add(duration);
                // Validate allows CurrentJobs to be null, so InitIfNeeded runs before the Add.
                user.ResourcesConversion.InitIfNeeded();
                user.ResourcesConversion.CurrentJobs.Add(_job);
            }

            // Raised for both instant and timed jobs.
            user.ResourcesConversion.ResourcesConversionJobChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // Example: if 100 was charged locally and output.Price is 80, the difference of 20 is
            // added back.
            if (_inResources.NotEquals(output.Price))
            {
                user.Resources.Add(_inResources.Clone().Substract(output.Price));
            }

            if (!_instantJob)
            {
                // Takes the server's id and times. The reply's ConversionFinishTime must have a
                // value, or the .Value below throws.
                _job.Update(user, output.Job);

                // The local notification is scheduled for the finish time the server returned.
                AppModel.LocalNotifications.ScheduleResourcesConversion(output.Job.ConversionFinishTime.Value);
            }
        }

        /// <summary>
        /// An instant job went through FinishJob, so it is reversed with UndoJob; a timed job is
        /// removed from the list.
        /// </summary>
        protected override bool Undo(UserEditContext user, Input input)
        {
            user.Resources.Add(_inResources);
            
            if (_instantJob)
            {
                user.ResourcesConversion.UndoJob(_job);
            }
            else
            {
                user.ResourcesConversion.CurrentJobs.Remove(_job);
            }

            user.ResourcesConversion.ResourcesConversionJobChanged.Enqueue();

            return false;
        }

        public class Input
        {
            [JsonAttribute("i")]
            public int TypeId;
            /// <summary>
            /// Defaults to 1, so an instant job stays unscaled when no factor is given.
            /// </summary>
            [JsonAttribute("f")]
            public int ScaleFactor = 1;
        }

        public class Output
        {
            [JsonAttribute("j")]
            public ResourcesConversionJob Job;
            [JsonAttribute("p")]
            public Resources Price;
        }
    }
}
