using System;
using System.Collections.Generic;
using Assets.Serialization;
using Assets.Model.Gameplay;

namespace Assets.Model.Base.Gameplay.Dragon.Data
{
    /// <summary>
    /// Client copy of the dragon state, refreshed from server data through Update.
    /// </summary>
    public class UserDragonData : IUpdatable<UserDragonData>
    {
        /// <summary> The dragon points. </summary>
        [Json("p")]
        public double DragonPoints;

        /// <summary> Custom name of the dragon. </summary>
        [Json("n")]
        public string DragonName;

        /// <summary> Amount times dragon was renamed. </summary>
        [Json("l")]
        public int RenameCount;

        /// <summary> Sorceress dragon resources. </summary>
        [Json("d")]
        public DragonResources Resources;

        /// <summary> The monster ID which user is fighting. </summary>
        [Json("w")]
        public int MonsterId;

        /// <summary> Hits left for the user. </summary>
        [Json("h")]
        public int HitsCount;

        /// <summary> The time at which troops and resources was calculated and updated for user. </summary>
        [Json("e")]
        public DateTime? LastRefreshTime;

        /// <summary> Indicates when user hits will refresh. </summary>
        [Json("j")]
        public DateTime? HitsRefreshTime;

        /// <summary> The hits made dragon. </summary>
        [Json("o")]
        public List<Hit> MonsterHitsList;

        /// <summary> The maximum monster health for specified user. </summary>
        [Json("g")]
        public double MonsterMaxHealth;

        /// <summary> Amount of fights today. </summary>
        [Json("f")]
        public int TodayFightsCount;

        /// <summary> List of researched abilities. </summary>
        [Json("a")]
        public List<Ability> Abilities;

        /// <summary> Each key is an ability ID and value is ability level. Which abilities are activated by user currently. </summary>
        [Json("q")]
        public Dictionary<int, int> SelectedAbilitiesLevelById;

        /// <summary> The time when ability activation will expire. </summary>
        [Json("t")]
        public DateTime? ActivationFinishTime;

        /// <summary> The maximum active ability count user can put. </summary>
        [Json("m")]
        public int MaxActiveAbilitites;

        /// <summary> How many today ability activation count user used. </summary>
        [Json("c")]
        public int TodayActivationCount;

        /// <summary> Hits refresh acceleration in seconds. </summary>
        [Json("r")]
        public double RefreshHitsAcceleration;

        /// <summary> Research time acceleration in seconds (jade stone buildings). </summary>
        [Json("s")]
        public double ResearchAcceleration;

        public void Update(UserEditContext user, UserDragonData other)
        {
            DragonPoints = other.DragonPoints;
            DragonName = other.DragonName;
            RenameCount = other.RenameCount;
            // Reference fields such as Resources and the dictionaries are taken over from the
            // server object, not copied.
            Resources = other.Resources;
            MonsterId = other.MonsterId;
            HitsCount = other.HitsCount;
            LastRefreshTime = other.LastRefreshTime;
            HitsRefreshTime = other.HitsRefreshTime;
            MonsterHitsList = other.MonsterHitsList;
            MonsterMaxHealth = other.MonsterMaxHealth;
            TodayFightsCount = other.TodayFightsCount;
            SelectedAbilitiesLevelById = other.SelectedAbilitiesLevelById;
            ActivationFinishTime = other.ActivationFinishTime;
            MaxActiveAbilitites = other.MaxActiveAbilitites;
            TodayActivationCount = other.TodayActivationCount;
            RefreshHitsAcceleration = other.RefreshHitsAcceleration;
            ResearchAcceleration = other.ResearchAcceleration;

            // Abilities are merged by type ID, so existing Ability objects are kept and updated in
            // place.
            UpdatableUtils.UpdateAll(user, ref Abilities, other.Abilities, (t, o) => t.TypeId == o.TypeId);
        }

        public int CalcHash()
        {
            var hash = DragonPoints.GetHashCode();
            hash = hash * 397 ^ (DragonName != null ? DragonName.GetHashCode() : 0);
            hash = hash * 397 ^ RenameCount.GetHashCode();
            hash = hash * 397 ^ HitsCount.GetHashCode();
            hash = hash * 397 ^ HitsRefreshTime.GetHashCode();
            hash = hash * 397 ^ MonsterMaxHealth.GetHashCode();
            hash = hash * 397 ^ TodayFightsCount.GetHashCode();
            hash = hash * 397 ^ MaxActiveAbilitites.GetHashCode();
            hash = hash * 397 ^ TodayActivationCount.GetHashCode();
            hash = hash * 397 ^ RefreshHitsAcceleration.GetHashCode();
            hash = hash * 397 ^ ResearchAcceleration.GetHashCode();
            // Reference fields add their reference hashes, so an equal but separately built object
            // gives a different hash.
            hash = hash * 397 ^ (Resources != null ? Resources.GetHashCode() : 0);
            hash = hash * 397 ^ (Abilities != null ? UpdatableUtils.CalcHash(Abilities, a => a.CalcHash()) : 0);
            hash = hash * 397 ^ (MonsterHitsList != null ? MonsterHitsList.GetHashCode() : 0);
            hash = hash * 397 ^ (SelectedAbilitiesLevelById != null ? SelectedAbilitiesLevelById.GetHashCode() : 0);
            hash = hash * 397 ^ (ActivationFinishTime != null ? ActivationFinishTime.GetHashCode() : 0);
            
            return hash;
        }
    }

    public class Hit
    {
        /// <summary> True if hit was already calculated. </summary>
        [Json("u")]
        public bool Used;

        /// <summary> The damage dealt by this hit. (Used when monster is changed or hit is not yet calculated.) </summary>
        [Json("d")]
        public double Damage;

        /// <summary> The dragon points. (Used when monster is changed or hit is not yet calculated.) </summary>
        [Json("p")]
        public double Points;
    }
}
