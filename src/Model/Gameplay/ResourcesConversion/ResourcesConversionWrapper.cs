namespace Assets.Model.Gameplay.ResourcesConversion
{
  using System.Diagnostics.CodeAnalysis;
  using Assets.Model.Common.Events;
  using Assets.Model.Gameplay.Misc;
  using Assets.Model.Gameplay.ResourcesConversion.Data;
  using Assets.Model.Gameplay.Users;
  using Assets.Model.Gameplay.Users.Data;

  public abstract class ResourcesConversionWrapperReadOnly
  {
    protected UserGameData GameData;
    protected NotificationsWrapper Notifications;
    protected ResourceWrapper Resources;

    /// <summary>
    /// Any event can occur
    /// </summary>
    public UserEvent ResourcesConversionJobChanged =
      new UserEvent("ResourcesConversionJob.ResourcesConversionJobChanged");

    protected ResourcesConversionWrapperReadOnly(User user, ResourceWrapper resources,
                                                 NotificationsWrapper notifications)
    {
      // Keeps the user's game data, which must be updatable because the writable wrapper assigns
      // through it.
      GameData = user.GameData.MustBeUpdatable();
      Notifications = notifications;
      Resources = resources;
    }

    public bool HasData
    {
      get { return GameData.ResourcesConversionData != null; }
    }

    public ResourcesConversionJob CurrentJob
    {
      // Throws when HasData is false, since the conversion data is then null.
      get { return GameData.ResourcesConversionData.CurrentJob; }
    }
  }

  public class ResourcesConversionWrapper : ResourcesConversionWrapperReadOnly
  {
    public ResourcesConversionWrapper(User user, ResourceWrapper resources,
                                      NotificationsWrapper notifications)
      : base(user, resources, notifications) {}

    public new ResourcesConversionJob CurrentJob
    {
      get { return GameData.ResourcesConversionData.CurrentJob; }
      set { GameData.ResourcesConversionData.CurrentJob = value; }
    }

    /// <summary>
    /// Returns the current id and advances the counter afterwards, so the first job gets the stored
    /// NextJobId.
    /// </summary>
    public long IncrementJobId()
    {
      var data = GameData.ResourcesConversionData;

      return data.NextJobId++;
    }

    /// <summary>
    /// Credits the output and raises the notification, then clears CurrentJob only if it is this
    /// very instance. Instant jobs that never became current therefore leave a running job alone.
    /// </summary>
    public void FinishJob(ResourcesConversionJob job)
    {
      Resources.Add(job.OutResources);
      Notifications.FinishConversionJob();

      if (object.ReferenceEquals(GameData.ResourcesConversionData.CurrentJob, job))
        GameData.ResourcesConversionData.CurrentJob = null;
    }

    /// <summary>
    /// Reverses FinishJob: takes the output back and puts the job in CurrentJob.
    /// </summary>
    public void UndoJob(ResourcesConversionJob job)
    {
      Resources.Substract(job.OutResources);
      GameData.ResourcesConversionData.CurrentJob = job;
    }
  }
}
