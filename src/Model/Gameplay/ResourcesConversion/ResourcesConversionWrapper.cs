/*
 * Reads and changes a user's conversion state held in UserGameData.ResourcesConversionData. The
 * read-only base offers HasData, CurrentJob and the ResourcesConversionJobChanged event. The
 * editable subclass hides CurrentJob with a settable version and adds id issuing, finishing,
 * undoing and speed rescaling. FinishJob pays out a job's output and posts a notification; UndoJob
 * takes that payout back and makes the job current. UpdateJobsAcceleration moves the current job's
 * finish time when the DragonBiochipConversionSpeed effect changes.
 */
namespace Assets.Model.Gameplay.ResourcesConversion
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using Assets.Model.Base.Gameplay.Effects;
  using Assets.Model.Common.Events;
  using Assets.Model.Gameplay.Misc;
  using Assets.Model.Gameplay.Normalization;
  using Assets.Model.Gameplay.ResourcesConversion.Data;
  using Assets.Model.Gameplay.Users;
  using Assets.Model.Gameplay.Users.Data;

  public abstract class ResourcesConversionWrapperReadOnly
  {
    protected UserGameData GameData;
    protected NotificationsWrapper Notifications;
    protected ResourceWrapper Resources;
    protected EffectWrapperReadonly Effect;

    /// <summary>
    /// Any event can occur
    /// </summary>
    public UserEvent ResourcesConversionJobChanged =
      new UserEvent("ResourcesConversionJob.ResourcesConversionJobChanged");

    protected ResourcesConversionWrapperReadOnly(User user, ResourceWrapper resources,
                                                 NotificationsWrapper notifications, EffectWrapperReadonly effect)
    {
      GameData = user.GameData.MustBeUpdatable();
      Notifications = notifications;
      Resources = resources;
      Effect = effect;
    }

    public bool HasData
    {
      get { return GameData.ResourcesConversionData != null; }
    }

    /// <summary>
    /// Dereferences ResourcesConversionData directly, so callers check HasData first, as
    /// ResourcesConversionNormalizable does; otherwise a null data object throws
    /// NullReferenceException.
    /// </summary>
    public ResourcesConversionJob CurrentJob
    {
      get { return GameData.ResourcesConversionData.CurrentJob; }
    }
  }

  public class ResourcesConversionWrapper : ResourcesConversionWrapperReadOnly
  {
    public ResourcesConversionWrapper(User user, ResourceWrapper resources,
                                      NotificationsWrapper notifications, EffectWrapperReadonly effect)
      : base(user, resources, notifications, effect) {}

    public new ResourcesConversionJob CurrentJob
    {
      get { return GameData.ResourcesConversionData.CurrentJob; }
      set { GameData.ResourcesConversionData.CurrentJob = value; }
    }

    public long IncrementJobId()
    {
      var data = GameData.ResourcesConversionData;

      // Post-increment: with NextJobId at 5 this returns 5 and leaves 6 stored.
      return data.NextJobId++;
    }

    public void FinishJob(ResourcesConversionJob job)
    {
      Resources.Add(job.OutResources);
      Notifications.FinishConversionJob();

      // Cleared only when the finished job is the same instance that is stored as current. An
      // instant job is never stored, so finishing it leaves a running job in place.
      if (object.ReferenceEquals(GameData.ResourcesConversionData.CurrentJob, job))
        GameData.ResourcesConversionData.CurrentJob = null;
    }

    public void UndoJob(ResourcesConversionJob job)
    {
      // Takes the payout back and makes the job current, even for an instant job that never was;
      // StartResourceConversionJobCmd.Undo then restores the job that was current before.
      Resources.Substract(job.OutResources);
      GameData.ResourcesConversionData.CurrentJob = job;
    }

    public void UpdateJobsAcceleration(DateTime time)
    {
      if (!AppModel.Settings.Features.Dragon.Enabled)
        return;
      double oldAcceleration = GameData.ResourcesConversionData.CurrentAcceleration;
      double newAcceleration = Effect.GetPowerEffect(EffectTypeId.DragonBiochipConversionSpeed);
      // Nothing changes when the feature is off or the effect equals the stored value.
      if (newAcceleration == oldAcceleration)
        return;
      // Ratio of new to old speed, with both values as percent bonuses. Old 0 and new 50 give 1.5,
      // so a finish 3 hours after time moves to 2 hours after it.
      var diff = (100 + newAcceleration) / (100 + oldAcceleration);
      var job = GameData.ResourcesConversionData.CurrentJob;
      if (job != null && job.ConversionFinishTime != null)
      {
        var remainingTime = job.ConversionFinishTime.Value;
        // Only the span after the given time is rescaled.
        var newRemainingTime = time.AddTicks((long)((remainingTime.Ticks - time.Ticks) * (1 / diff)));
        job.ConversionFinishTime = Normalizer.NormalizeTime(newRemainingTime);
      }
      // Stored after rescaling, so the next change compares against the rate the finish
      // time now reflects.
      GameData.ResourcesConversionData.CurrentAcceleration = newAcceleration;
    }
  }
}
