/*
 * Holds a user's conversion state from the server: the next job id, an acceleration factor and the
 * list of running jobs. Update copies both scalars and hands the job list to
 * UpdatableUtils.UpdateAll, which matches jobs by Id. Both callbacks passed to UpdateAll enqueue
 * the same ResourcesConversionJobChanged event.
 */
using Assets.Model.Gameplay;
namespace Assets.Model.Base.Gameplay.ResourcesConversion.Data
{
    using System.Collections.Generic;

    using Assets.Serialization;

    public class UserResourcesConversionData : IUpdatable<UserResourcesConversionData>
    {
        [JsonAttribute("i")]
        public long NextJobId;
        [JsonAttribute("a")]
        public double CurrentAcceleration;
        [JsonAttribute("j")]
        public List<ResourcesConversionJob> CurrentJobs;

        public void Update(UserEditContext user, UserResourcesConversionData other)
        {
            this.NextJobId = other.NextJobId;
            this.CurrentAcceleration = other.CurrentAcceleration;
            // The list is passed by ref, so UpdateAll can replace this.CurrentJobs itself, not
            // only its contents.
            UpdatableUtils.UpdateAll(
                user,
                ref this.CurrentJobs,
                other.CurrentJobs,
                (t, o) => t.Id == o.Id,
                (u, j) => u.ResourcesConversion.ResourcesConversionJobChanged.Enqueue(),
                (u, j) => u.ResourcesConversion.ResourcesConversionJobChanged.Enqueue());
        }

        public int CalcHash()
        {
            // A null job list contributes 0. Otherwise UpdatableUtils combines each job's own
            // CalcHash.
            int hash = (this.NextJobId.GetHashCode() * 397) ^ this.CurrentAcceleration.GetHashCode();
            hash = (hash * 397)
                   ^ (this.CurrentJobs == null
                          ? 0
                          : UpdatableUtils.CalcHash(this.CurrentJobs, i => i.CalcHash()));
            return hash;
        }
    }
}
