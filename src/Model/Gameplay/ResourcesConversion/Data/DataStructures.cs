/*
 * Serializable conversion state kept in a user's game data: the running job, the next job id and
 * the current speed bonus. Each type copies another instance's values in Update and combines the
 * same fields in CalcHash.
 */
namespace Assets.Model.Gameplay.ResourcesConversion.Data
{
  using System;
  using Assets.Model.Gameplay.Common;
  using Assets.Serialization;

  public class ResourcesConversionJob : IUpdatable<ResourcesConversionJob>
  {
    [Json("i")]
    public long Id;

    [Json("t")]
    public int TypeId;

    [Json("s")]
    public DateTime? ConversionStartTime;

    [Json("f")]
    public DateTime? ConversionFinishTime;

    [Json("c")]
    public Resources InResources;

    [Json("o")]
    public Resources OutResources;

    public void Update(UserEditContext user, ResourcesConversionJob other)
    {
      Id = other.Id;
      TypeId = other.TypeId;
      ConversionStartTime = other.ConversionStartTime;
      ConversionFinishTime = other.ConversionFinishTime;
      InResources = other.InResources;
      OutResources = other.OutResources;
    }

    public int CalcHash()
    {
      unchecked
      {
        // Fields are combined by multiplying by 397 and XOR-ing. Unchecked lets the multiplication
        // wrap instead of throwing, and missing times or null resources contribute 0.
        int hashCode = Id.GetHashCode();
        hashCode = (hashCode * 397) ^ TypeId;
        hashCode = (hashCode * 397) ^ (ConversionStartTime.HasValue ? ConversionStartTime.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ (ConversionFinishTime.HasValue ? ConversionFinishTime.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ (InResources != null ? InResources.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ (OutResources != null ? OutResources.GetHashCode() : 0);
        return hashCode;
      }
    }
  }

  public class UserResourcesConversionData : IUpdatable<UserResourcesConversionData>
  {
    [Json("i")]
    public long NextJobId;

    [Json("a")]
    public double CurrentAcceleration;

    [Json("c")]
    public ResourcesConversionJob CurrentJob;

    public void Update(UserEditContext user, UserResourcesConversionData other)
    {
      NextJobId = other.NextJobId;
      CurrentAcceleration = other.CurrentAcceleration;

      // The event is queued only when a job appears or disappears. A job replaced by another job,
      // or one whose fields change, raises nothing here.
      if (CurrentJob == null && other.CurrentJob != null || CurrentJob != null && other.CurrentJob == null)
      {
        user.ResourcesConversion.ResourcesConversionJobChanged.Enqueue();
      }

      UpdatableUtils.Update(user, ref CurrentJob, other.CurrentJob);
    }

    public int CalcHash()
    {
      unchecked
      {
        int hashCode = NextJobId.GetHashCode();
        hashCode = (hashCode * 397) ^ CurrentAcceleration.GetHashCode();
        // The current job contributes its GetHashCode, not its CalcHash.
        hashCode = (hashCode * 397) ^ (CurrentJob != null ? CurrentJob.GetHashCode() : 0);
        return hashCode;
      }
    }
  }
}
