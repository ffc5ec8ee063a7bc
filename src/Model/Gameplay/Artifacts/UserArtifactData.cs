/*
 * Keeps a user's artifact state, stored under one-letter JSON keys, and derives gameplay effects
 * from it. Update copies state from another instance, and CalcHash folds all eleven fields into
 * one integer. GetNextEvent scans the artifacts of a user context for the earliest expiry and
 * wraps it as an event. Every bonus query goes through GetActiveArtifacts, so the static cap on
 * active artifacts limits all bonuses. GetBonusesByAffectedTypes builds per-type totals that the
 * static attack, defense and other getters split into one dictionary per stat, and Remove deletes
 * an artifact and blanks its layout slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Normalization;
using Assets.Model.Gameplay.Static;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Artifacts
{
    public partial class UserArtifactData : INormalizable, IUpdatable<UserArtifactData>
    {
        [Json("n")]
        public long NextObjectId;

        [Json("c")]
        public int StorageSlotsAvailable;

        [Json("f")]
        public int StorageSlotsGivenForFriends;

        [Json("b")]
        public int StorageSlotsBought;

        [Json("x")]
        public int ActiveSlotsBought;

        [Json("z")]
        public int ActiveSlotsOpenedForFriends;

        [Json("a")]
        public Dictionary<long, SceneObject> Artifacts;

        [Json("l")]
        public List<long> ArtifactsLayout;

        [Json("t")]
        public DateTime? LastTimeGotArtifact;

        [Json("p")]
        public long EarnedLossesPoints;

        [Json("o")]
        public List<IssuedArtifact> IssuedArtifacts;

        public UserArtifactData()
        {
        }

        /// <summary>
        /// Scalars are copied and Artifacts is merged entry by entry through each SceneObject's own
        /// Update, but IssuedArtifacts and ArtifactsLayout take other's list references, so both
        /// instances share those lists afterwards.
        /// </summary>
        public void Update(UserEditContext user, UserArtifactData other)
        {
            NextObjectId = other.NextObjectId;
            StorageSlotsAvailable = other.StorageSlotsAvailable;
            StorageSlotsGivenForFriends = other.StorageSlotsGivenForFriends;
            StorageSlotsBought = other.StorageSlotsBought;
            ActiveSlotsBought = other.ActiveSlotsBought;
            ActiveSlotsOpenedForFriends = other.ActiveSlotsOpenedForFriends;
            LastTimeGotArtifact = other.LastTimeGotArtifact;
            EarnedLossesPoints = other.EarnedLossesPoints;

            UpdatableUtils.Update(user, ref Artifacts, other.Artifacts,
                (u, t, o) => t.Update(u, o));
            IssuedArtifacts = other.IssuedArtifacts;
            ArtifactsLayout = other.ArtifactsLayout;
        }

        /// <summary>
        /// Multiplication binds tighter than ^, so each step is (result * 397) ^ field; the field
        /// order therefore changes the result, and a null collection adds 0.
        /// </summary>
        public int CalcHash()
        {
            var result = NextObjectId.GetHashCode();
            result = result * 397 ^ StorageSlotsAvailable;
            result = result * 397 ^ StorageSlotsGivenForFriends;
            result = result * 397 ^ StorageSlotsBought;
            result = result * 397 ^ ActiveSlotsBought;
            result = result * 397 ^ ActiveSlotsOpenedForFriends;
            result = result * 397 ^ LastTimeGotArtifact.GetHashCode();
            result = result * 397 ^ EarnedLossesPoints.GetHashCode();
            result = result * 397 ^ (Artifacts != null ? Artifacts.CalcHash(kvp => kvp.Value.CalcHash()) : 0);
            result = result * 397 ^ (ArtifactsLayout != null ? ArtifactsLayout.CalcHash() : 0);
            result = result * 397 ^ (IssuedArtifacts != null ? IssuedArtifacts.CalcHash() : 0);
            return result;
        }

        /// <summary>
        /// The search starts at time, so only artifacts whose finish time is at or before it count;
        /// when none does, the result is null.
        /// </summary>
        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            var nextActiveTime = time;
            var nextArtifact = GetNextArtifactWithEvent(user, ref nextActiveTime);
            return nextArtifact == null ? null : new NEventArtifact(nextArtifact, nextActiveTime);
        }

        /// <summary>
        /// Reads the context's ArtifactData rather than this instance, and narrows time to each
        /// match, which leaves the earliest expiry at or before the starting time. Example: start
        /// T, artifacts ending T-5, T-10, T-7 in that order; T-5 is taken, then T-10, and T-7 is
        /// skipped as later than T-10.
        /// </summary>
        private static SceneObject GetNextArtifactWithEvent(UserEditContext cx, ref DateTime time)
        {
            SceneObject artifact = null;
            foreach (var activeArtifact in cx.ArtifactData.Artifacts.Values)
            {
                if (activeArtifact.ArtifactInfo == null)
                {
                    continue;
                }

                // Clears the timers in place, so this search mutates artifacts; once both times
                // are null, later passes fall through to the null check below and skip the
                // artifact.
                if (activeArtifact.ConstructionInfo.ConstructionFinishTime != null &&
                    activeArtifact.ArtifactInfo.StorageId == ArtifactStorageId.Active
                    && activeArtifact.Type.ArtifactInfo.ActiveDays == null)
                {
                    // is forever
                    activeArtifact.ConstructionInfo.ConstructionStartTime = null;
                    activeArtifact.ConstructionInfo.ConstructionFinishTime = null;
                    continue;
                }
                var expirationTime = activeArtifact.ConstructionInfo.ConstructionFinishTime;

                // A finish time equal to the current bound is accepted, so on a tie the artifact
                // enumerated later wins.
                if (expirationTime == null || expirationTime != null && expirationTime.Value > time)
                {
                    continue;
                }

                artifact = activeArtifact;
                time = expirationTime.Value;
            }

            return artifact;
        }

        /// <summary>
        /// Artifacts beyond MaxActiveArtifactsNumber are dropped in dictionary enumeration order,
        /// so which ones count is decided by that order, not by any ranking.
        /// </summary>
        public List<SceneObject> GetActiveArtifacts()
        {
            var activeArtifacts = Artifacts.Values
                .Where(a => a.ArtifactInfo != null && a.ArtifactInfo.StorageId == ArtifactStorageId.Active)
                .Take(StaticData.Current.ArtifactData.MaxActiveArtifactsNumber)
                .ToList();
            return activeArtifacts;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unknown id.
        /// </summary>
        public SceneObject GetArtifact(long id)
        {
            return Artifacts[id];
        }

        /// <summary>
        /// Artifacts whose type has no mining bonus are skipped; with no active artifacts an empty
        /// Resources is returned.
        /// </summary>
        public Resources GetResourceMiningBonus()
        {
            var total = new Resources();
            var activeArtifacts = GetActiveArtifacts();
            foreach (var activeArtifact in activeArtifacts)
            {
                var bonus = activeArtifact.Type.ArtifactInfo.ResourcesMiningBonus;
                if (bonus != null)
                {
                    total.Add(bonus);
                }
            }
            return total;
        }

        public double GetResourcesConsumptionBonus()
        {
            return GetBonuses(o=>o.ResourcesConsumptionBonus);
        }

        public double GetSectorDefenseBonus()
        {
            return GetBonuses(o => o.SectorDefenseBonus);
        }

        public double GetSectorIntelligenceDefenseBonus()
        {
            return GetBonuses(o => o.SectorIntelligenceDefenseBonus);
        }

        public double GetTechnologyResearchSpeedBonus()
        {
            return GetBonuses(o => o.TechResearchSpeedBonus);
        }

        /// <summary>
        /// Null values are skipped, so active artifacts 0.1, none and 0.05 give 0.15, and no active
        /// artifacts gives 0.
        /// </summary>
        public double GetBonuses(Func<ArtifactTypeInfo, double?> selector)
        {
            double total = 0;

            var activeArtifacts = GetActiveArtifacts();
            foreach (var activeArtifact in activeArtifacts)
            {
                var value = selector(activeArtifact.Type.ArtifactInfo);
                if (value != null)
                {
                    total += value.Value;
                }
            }
            return total;
        }

        /// <summary>
        /// Type ids keep duplicates, so two active artifacts of one type add that type's bonus
        /// twice.
        /// </summary>
        public Dictionary<int, ArtifactTypeInfo> GetBonusesByAffectedTypes(IEnumerable<int> typeIds = null)
        {
            var activeArtifacts = GetActiveArtifacts().Select(o=>o.TypeId).ToList();
            return GetBonusesByAffectedTypes(activeArtifacts, typeIds);
        }

        /// <summary>
        /// Sums the bonuses of the given artifact types for each type they affect, limited to
        /// typeIds when given.
        /// </summary>
        public static Dictionary<int, ArtifactTypeInfo> GetBonusesByAffectedTypes(IEnumerable<int> artifactTypeIds, IEnumerable<int> typeIds)
        {
            // A null typeIds means no filter; otherwise only listed affected types get an entry.
            var wanted = typeIds == null ? null : new HashSet<int>(typeIds);
            var result = new Dictionary<int, ArtifactTypeInfo>();
            foreach (var artifactTypeId in artifactTypeIds)
            {
                var info = StaticData.GetObjectType(artifactTypeId).ArtifactInfo;
                // Types without artifact info or without affected types contribute nothing.
                if (info == null || info.AffectedTypes == null) continue;
                foreach (var typeId in info.AffectedTypes)
                {
                    if (wanted != null && !wanted.Contains(typeId)) continue;
                    ArtifactTypeInfo total;
                    // The first artifact affecting a type creates its total, and later ones add
                    // into the same object: two artifacts with AttackBonus 0.1 on type 5 give
                    // result[5].AttackBonus 0.2.
                    if (!result.TryGetValue(typeId, out total))
                        result.Add(typeId, total = new ArtifactTypeInfo());
                    // Only these eleven stats are summed; ResourcesMiningBonus is not, and is
                    // handled by GetResourceMiningBonus.
                    AddBonus(info, total, i => i.AttackBonus, (i, v) => i.AttackBonus = v);
                    AddBonus(info, total, i => i.DefenseBonus, (i, v) => i.DefenseBonus = v);
                    AddBonus(info, total, i => i.IntelligenceBonus, (i, v) => i.IntelligenceBonus = v);
                    AddBonus(info, total, i => i.MovementSpeedBonus, (i, v) => i.MovementSpeedBonus = v);
                    AddBonus(info, total, i => i.ConstructionSpeedBonus, (i, v) => i.ConstructionSpeedBonus = v);
                    AddBonus(info, total, i => i.PriceBonus, (i, v) => i.PriceBonus = v);
                    AddBonus(info, total, i => i.CarryingCapacityBonus, (i, v) => i.CarryingCapacityBonus = v);
                    AddBonus(info, total, i => i.TechResearchSpeedBonus, (i, v) => i.TechResearchSpeedBonus = v);
                    AddBonus(info, total, i => i.SectorDefenseBonus, (i, v) => i.SectorDefenseBonus = v);
                    AddBonus(info, total, i => i.SectorIntelligenceDefenseBonus, (i, v) => i.SectorIntelligenceDefenseBonus = v);
                    AddBonus(info, total, i => i.ResourcesConsumptionBonus, (i, v) => i.ResourcesConsumptionBonus = v);
                }
            }
            return result;
        }

        public static Dictionary<int, double> GetAttackBonuses(Dictionary<int, ArtifactTypeInfo> bonusesByType)
        {
            return GetBonusByTroopsId(bonusesByType, info => info.AttackBonus);
        }

        public static Dictionary<int, double> GetDefenseBonuses(Dictionary<int, ArtifactTypeInfo> bonusesByType)
        {
            return GetBonusByTroopsId(bonusesByType, info => info.DefenseBonus);
        }

        public static Dictionary<int, double> GetIntelligenceBonuses(Dictionary<int, ArtifactTypeInfo> bonusesByType)
        {
            return GetBonusByTroopsId(bonusesByType, info => info.IntelligenceBonus);
        }

        public static Dictionary<int, double> GetMovementSpeedBonuses(Dictionary<int, ArtifactTypeInfo> bonusesByType)
        {
            return GetBonusByTroopsId(bonusesByType, info => info.MovementSpeedBonus);
        }

        public static Dictionary<int, double> GetCarryingCapacityBonuses(Dictionary<int, ArtifactTypeInfo> bonusesByType)
        {
            return GetBonusByTroopsId(bonusesByType, info => info.CarryingCapacityBonus);
        }

        /// <summary>
        /// Types whose selected stat is null are left out, and an empty outcome is returned as null
        /// rather than an empty dictionary, so callers must check for null.
        /// </summary>
        private static Dictionary<int, double> GetBonusByTroopsId(Dictionary<int, ArtifactTypeInfo> bonusesByType, Func<ArtifactTypeInfo, double?> selector)
        {
            var bonusesByTroops = new Dictionary<int, double>();
            foreach (var kvp in bonusesByType)
            {
                var value = selector(kvp.Value);
                if (value != null)
                {
                    bonusesByTroops.Add(kvp.Key, value.Value);
                }
            }
            return bonusesByTroops.Count > 0 ? bonusesByTroops : null;
        }

        /// <summary>
        /// A null source leaves the total as it is, a null total takes the source value, and
        /// otherwise they add: total 0.2 plus source 0.1 gives 0.3.
        /// </summary>
        private static void AddBonus(ArtifactTypeInfo bonusValues, ArtifactTypeInfo totalBonus, Func<ArtifactTypeInfo, double?> getter, Action<ArtifactTypeInfo, double?> setter)
        {
            var value = getter(bonusValues);
            if (value != null)
            {
                var current = getter(totalBonus);
                setter(totalBonus, current != null ? current + value : value);
            }
        }

        /// <summary>
        /// Artifacts in TemporaryStorage are never sellable, and an Active one is sellable only
        /// when its type has no ActiveDays. The indexer throws on an unknown id, so the null check
        /// covers only a stored null.
        /// </summary>
        public bool CanBeSold(long id)
        {
            var artifact = Artifacts[id];
            return
                artifact != null &&
                artifact.ArtifactInfo.StorageId != ArtifactStorageId.TemporaryStorage &&
                (artifact.Type.ArtifactInfo.ActiveDays == null || artifact.ArtifactInfo.StorageId != ArtifactStorageId.Active);
        }

        /// <summary>
        /// First throws InvalidOperationException for an unknown id before anything changes. The
        /// layout slot is set to 0 instead of removed so other slots keep their positions, and only
        /// the first matching slot is cleared.
        /// </summary>
        public void Remove(long id)
        {
            var kvpArtifact = Artifacts.First(a => a.Key == id);
            Artifacts.Remove(kvpArtifact.Key);
            var layout = ArtifactsLayout;
            for (var i = 0; i < layout.Count; i++)
            {
                if (layout[i] == kvpArtifact.Key)
                {
                    layout[i] = 0;
                    break;
                }
            }
        }
    }
}
