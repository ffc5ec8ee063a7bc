/*
 * Normalization hook for resource conversion: given a user and a time, it reports the current
 * job's completion as an event once that time has reached the job's finish time. One shared
 * instance is served through Instance.
 */
namespace Assets.Model.Gameplay.ResourcesConversion
{
  using System;
  using Assets.Model.Gameplay.Normalization;

  /// <summary>
  /// Calculates time-dependent properties of ResourcesConversionJob.
  /// </summary>
  public class ResourcesConversionNormalizable : INormalizable
  {
    #region Singleton

    /// <summary>
    /// Double-checked locking pattern.
    /// </summary>
    static ResourcesConversionNormalizable _instance;
    public ResourcesConversionNormalizable() {}

    static readonly object SyncObj = new object();

    public static ResourcesConversionNormalizable Instance
    {
      get
      {
        if (_instance == null)
        {
          lock (SyncObj)
          {
            if (_instance == null)
              _instance = new ResourcesConversionNormalizable();
          }
        }

        return _instance;
      }
    }

    #endregion

    #region INormalizable members

    public INEvent GetNextEvent(UserEditContext user, DateTime time)
    {
      if (!user.ResourcesConversion.HasData)
        return null;

      var job = user.ResourcesConversion.CurrentJob;
      // Null when there is no data, no job, no finish time, or the finish is still ahead. A finish
      // of 12:00 with time 11:59 gives null; time 12:00 gives an event dated 12:00.
      return job == null || job.ConversionFinishTime == null || job.ConversionFinishTime > time
               ? null
               : new NEventResourcesConversionFinished(job, job.ConversionFinishTime.Value);
    }
    #endregion
  }
}
