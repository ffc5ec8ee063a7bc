/*
 * Holds one resource conversion job as the server describes it. It carries the job's id and type,
 * its start and finish times, the resources it takes and gives, and its output resource type.
 * Update overwrites every field from another instance, and CalcHash folds every field into one
 * int, so both must be extended together when a field is added.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
namespace Assets.Model.Base.Gameplay.ResourcesConversion.Data
{
    using System;
    using Assets.Model.Base.Gameplay.Common;

    using Assets.Serialization;

    public class ResourcesConversionJob : IUpdatable<ResourcesConversionJob>
    {
        [JsonAttribute("i")]
        public long Id;
        [JsonAttribute("t")]
        public int TypeId;
        [JsonAttribute("s")]
        public DateTime? ConversionStartTime;
        [JsonAttribute("f")]
        public DateTime? ConversionFinishTime;
        [JsonAttribute("c")]
        public Resources InResources;
        [JsonAttribute("o")]
        public Resources OutResources;
        [JsonAttribute("r")]
        public ResourceTypeId? OutResourceTypeId;

        /// <summary>
        /// Assigns the Resources references instead of cloning them, so after the call both jobs
        /// point at the same resource objects.
        /// </summary>
        public void Update(UserEditContext user, ResourcesConversionJob other)
        {
            this.Id = other.Id;
            this.TypeId = other.TypeId;
            this.ConversionStartTime = other.ConversionStartTime;
            this.ConversionFinishTime = other.ConversionFinishTime;
            this.InResources = other.InResources;
            this.OutResources = other.OutResources;
            this.OutResourceTypeId = other.OutResourceTypeId;
        }

        /// <summary>
        /// Example: Id 1 and TypeId 2 seed the hash as 1 * 397 ^ 2 = 399. Each later field
        /// multiplies the running value by 397 and XORs its own hash into it.
        /// </summary>
        public int CalcHash()
        {
            int hash = (Id.GetHashCode() * 397) ^ TypeId;
            // An absent time or resource contributes 0. Large intermediate products wrap around
            // under C#'s default unchecked arithmetic.
            hash = (hash * 397) ^ (ConversionStartTime.HasValue ? ConversionStartTime.GetHashCode() : 0);
            hash = (hash * 397) ^ (ConversionFinishTime.HasValue ? ConversionFinishTime.GetHashCode() : 0);
            hash = (hash * 397) ^ (InResources != null ? InResources.GetHashCode() : 0);
            hash = (hash * 397) ^ (OutResources != null ? OutResources.GetHashCode() : 0);
            hash = (hash * 397) ^ (OutResourceTypeId.HasValue ? OutResourceTypeId.GetHashCode() : 0);
            return hash;
        }
    }
}
