/*
 * Starts a resource conversion: it checks the request, applies it locally before the server
 * answers, then corrects from the server's reply or reverts. Validate stores the job type, the
 * input and output amounts and whether the job is instant in fields that PreEdit, Edit and Undo
 * read, so those steps depend on Validate having run. An instant job pays out at once through
 * FinishJob and leaves any running job current. A timed job becomes the current job with a locally
 * computed finish time, which Edit overwrites from the server's job.
 */
namespace Assets.Model.Gameplay.ResourcesConversion
{
  using Assets.Model.Common.Errors;
  using Assets.Model.Network.GameServer;
  using Assets.Model.Gameplay.Common;
  using Assets.Model.Gameplay.Normalization;
  using Assets.Model.Gameplay.ResourcesConversion.Data;
  using Assets.Model.Gameplay.Static;
  using Assets.Model.Gameplay.Static.Data;
  using Assets.Serialization;

  public class StartResourceConversionJobCmd : UserEditCmd<StartResourceConversionJobCmd.Input, StartResourceConversionJobCmd.Output>
  {
    ResourcesConversionJob _job;

    ResourcesConversionJobType _jobType;

    Resources _inResources;
    Resources _outResources;

    bool _instantJob;

    ResourcesConversionJob _previousCurrentJob;

    public StartResourceConversionJobCmd(int typeId, int scaleFactor)
    {
      Init("StartConversionJob", new Input { TypeId = typeId, ScaleFactor = scaleFactor });
    }

    protected override void Validate(UserReadContext user, Input input)
    {
      _jobType = StaticData.Current.ResourcesConversionData.GetType(input.TypeId);

      if (_jobType == null)
        throw new ClientLogicException(ErrorCode.ResourcesConversion_TypeNotFound, "Conversion type not found");

      // A null or zero duration marks an instant job; only instant jobs may start while another
      // job is current.
      _instantJob = _jobType.DurationHours == null || _jobType.DurationHours == 0.0;

      if (!_instantJob && user.ResourcesConversion.CurrentJob != null)
      {
        throw new ClientLogicException(ErrorCode.ResourcesConversion_JobAlreadyInProgress,
                                       "Another job is already in progress");
      }

      // ScaleFactor matters for instant jobs only: below 1 is rejected, 1 keeps the type's
      // amounts, and 3 triples both input and output. A timed job uses the type's amounts whatever
      // ScaleFactor is.
      if (_instantJob && input.ScaleFactor < 1)
      {
        throw new ClientLogicException(ErrorCode.ResourcesConversion_InvalidScaleFactor,
                                       "Invalid scale factor for instant job");
      }

      _inResources = _jobType.InResources;
      _outResources = _jobType.OutResources;

      if (_instantJob && input.ScaleFactor > 1)
      {
        _inResources = Resources.Scale(_inResources, input.ScaleFactor);
        _outResources = Resources.Scale(_outResources, input.ScaleFactor);
      }

      if (!user.Resources.IsEnough(_inResources))
      {
        throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources,
                                       "Not enough resources to start given connection");
      }

      // The projection is current resources plus the running job's pending output plus this job's
      // output minus its input. For example, 100 held, 20 pending, 50 out and 30 in give 140, and
      // CanSubstract on the sector's storage limit decides whether that fits.
      var limit = NEventBase.CalculateSectorResources(user, user.Normalization.Time, false).Limit;
      var outTotal = user.Resources.Raw.Clone();

      if (user.ResourcesConversion.CurrentJob != null)
        outTotal.Add(user.ResourcesConversion.CurrentJob.OutResources);

      outTotal.Add(_outResources);
      outTotal.Substract(_inResources);

      if (!limit.CanSubstract(outTotal))
      {
        throw new ClientLogicException(ErrorCode.ResourcesConversion_StorageLimitWillBeExceeded,
                                       "Storage limit will be exceeded after conversion");
      }
    }

    protected override void PreEdit(UserEditContext user, Input input)
    {
      // Input is paid before the job is built; Undo refunds the same amount.
      user.Resources.Substract(_inResources);

      _job = new ResourcesConversionJob { TypeId = _jobType.Id, InResources = _inResources, OutResources = _outResources };

      if (_instantJob)
      {
        // Kept so that Undo can put the running job back after UndoJob replaces it.
        _previousCurrentJob = user.ResourcesConversion.CurrentJob;
        user.ResourcesConversion.FinishJob(_job);
      }
      else
      {
        // Id and times are provisional; Edit copies the server's job over them.
        _job.Id = user.ResourcesConversion.IncrementJobId();
        _job.ConversionStartTime = user.Normalization.Time;
        _job.ConversionFinishTime = user.Normalization.Time.AddHours(_jobType.DurationHours.Value);
        user.ResourcesConversion.CurrentJob = _job;
      }

      user.ResourcesConversion.ResourcesConversionJobChanged.Enqueue();
    }

    protected override void Edit(UserEditContext user, Input input, Output output)
    {
      // When the server charged a different price, the local charge minus that price is passed to
      // Add. A local charge of 30 against a price of 25 adds 5 back.
      if (_inResources.NotEquals(output.Price))
        user.Resources.Add(_inResources.Clone().Substract(output.Price));

      if (!_instantJob)
      {
        // The existing current job is updated in place, so references to it see the server's
        // values; the local notification uses the server's finish time.
        user.ResourcesConversion.CurrentJob.Update(user, output.Job);
        AppModel.LocalNotifications.ScheduleResourcesConversion(output.Job.ConversionFinishTime.Value);
      }
    }

    protected override void Undo(UserEditContext user, Input input)
    {
      // Refunds the input taken in PreEdit.
      user.Resources.Add(_inResources);

      if (_instantJob)
      {
        // UndoJob re-sets CurrentJob to the instant job, so CurrentJob is put back to the job that
        // was running before the instant job was started.
        user.ResourcesConversion.UndoJob(_job);
        user.ResourcesConversion.CurrentJob = _previousCurrentJob;
      }
      else
      {
        user.ResourcesConversion.CurrentJob = null;
      }

      user.ResourcesConversion.ResourcesConversionJobChanged.Enqueue();
    }

    public class Input
    {
      [Json("i")]
      public int TypeId;

      [Json("f")]
      public int ScaleFactor = 1;
    }

    public class Output
    {
      [Json("j")]
      public ResourcesConversionJob Job;

      [Json("p")]
      public Resources Price;
    }
  }
}
