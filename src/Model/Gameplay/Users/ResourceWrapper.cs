/*
 * Exposes the user's account resources in two layers. The read-only base reads balances, checks
 * affordability and classifies amounts. ResourceWrapper adds methods that set, add, subtract and
 * replace the account data. Both work on the UserAccount taken from the user's game data at
 * construction, so every change lands in that shared account object. The five per-hour, limit and
 * consumption fields stay empty Resources until Cache assigns the sector and troop figures to
 * them.
 */
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay.Users.Data;

namespace Assets.Model.Gameplay.Users
{
    public abstract class ResourceWrapperReadOnly
    {
        /// <summary>
        /// Lower bound passed to Resources.Threshold. The first component is double.MinValue, so it
        /// has no practical floor, while the other five components have a floor of zero.
        /// </summary>
        public static readonly Resources MinAccountResourcesLimit = new Resources(double.MinValue, 0, 0, 0, 0, 0);

        protected readonly UserAccount Data;

        public Resources Raw { get { return Data.Resources; } }

        /// <summary>
        /// These derived figures are filled only by ResourceWrapper.Cache; until then each holds a
        /// new empty Resources.
        /// </summary>
        public Resources ResourcesPerHour = new Resources();
        public Resources ResourcesLimit = new Resources();
        public Resources ResourcesConsumedByTroops = new Resources();
        public Resources ResourcesConsumedByBuildings = new Resources();
        public Resources ResourcesMiningPerHour = new Resources();

        protected ResourceWrapperReadOnly(User user)
        {
            Data = user.GameData.Account.MustBeUpdatable();
        }

        public bool IsEnough(Resources resources)
        {
            return Data.Resources.CanSubstract(resources);
        }

        /// <returns>Current amount</returns>
        public Resources Threshold(Resources max)
        {
            // The clone is taken before Threshold changes the account's resources in place, so the
            // caller gets the amount as it was before limiting.
            var prev = Data.Resources.Clone();
            Data.Resources.Threshold(MinAccountResourcesLimit, max);
            return prev;
        }

        public ResourceTypeId GetResourceTypeId(Resources resources)
        {
            // Returns the first positive component in the order Money, Uranium, Titanite, and
            // Money for null or when none is positive; e.g. Money 0, Uranium 5, Titanite 3 gives
            // Uranium.
            if (resources == null) return ResourceTypeId.Money;

            if (resources.Money > 0) return ResourceTypeId.Money;
            if (resources.Uranium > 0) return ResourceTypeId.Uranium;
            if (resources.Titanite > 0) return ResourceTypeId.Titanite;

            return ResourceTypeId.Money;
        }

    }

    public class ResourceWrapper : ResourceWrapperReadOnly
    {
        public ResourceWrapper(User user) : base(user)
        {
        }

        public void Set(Resources resources)
        {
            // Replaces the account's Resources object with the given one, whereas Add and
            // Substract change the existing object in place.
            Data.Resources = resources;
        }

        public void Add(Resources resources)
        {
            Data.Resources.Add(resources);
        }

        public void Substract(Resources resources)
        {
            Data.Resources.Substract(resources);
        }

        public void Cache(SectorResources sectorResources, Resources troopsResources)
        {
            ResourcesPerHour = sectorResources.RealPerHourWithoutStorage;
            ResourcesLimit = sectorResources.Limit;
            ResourcesConsumedByTroops = troopsResources;
            ResourcesConsumedByBuildings = sectorResources.BuildingConsumption;
            ResourcesMiningPerHour = sectorResources.MiningPerHour;
        }

        /// <remarks>
        /// INTERNAL USE ONLY!!! <c>ResourceWrapper</c> and all fields inside must remains immutable!
        /// This method need only for rollback feature in a normalization process.
        /// </remarks>
        public void UpdateAccount(UserAccount account)
        {
            Data.Update(UserEditContext.Current, account);
        }
    }
}
