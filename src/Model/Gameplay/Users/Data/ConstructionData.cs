/*
 * Holds a user's construction modifiers (acceleration percents for buildings, research and each
 * troop type, caravan figures, queue limits, the allies count, fast-build flags) and the lists of
 * timed mining and consumption boosts, serialized under short JSON keys. UpdateAcceleration
 * recomputes these from the user's buildings, technologies, artifacts, skills and VIP data. It
 * first rescales the finish times of work already in progress, comparing new rates against the
 * stored old ones, and only then stores the new values. GetConstructionTicks uses the same
 * 100/(100+acceleration) coefficient for new work, and SetConstructionPeriod writes the resulting
 * start and finish times. GetNextEvent reports the earliest expired boost to normalization, and
 * Update copies another instance into this one and queues a mining-boost change notification.
 */
using System;

namespace Assets.Model.Gameplay.Users.Data {
    public class ConstructionData : Assets.Model.Gameplay.Normalization.INormalizable, IUpdatable<ConstructionData> {
        /// <summary>
        /// Acceleration percent per troop type id, rebuilt by UpdateAcceleration;
        /// GetAccelerationCoeff and UpdateTroopsOrders both treat a type missing from the map as 0.
        /// </summary>
        [Assets.Serialization.Json("t")]
        public System.Collections.Generic.Dictionary<int, double> TroopsAcceleration;

        [Assets.Serialization.Json("b")]
        public double BuildingAcceleration;

        [Assets.Serialization.Json("r")]
        public double ResearchAcceleration;

        /// <summary>
        /// Queue hour limits summed per troops group across built buildings; null rather than empty
        /// when no building level supplies any limit.
        /// </summary>
        [Assets.Serialization.Json("j")]
        public System.Collections.Generic.Dictionary<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId, double> TroopsQueueHoursLimit;

        [Assets.Serialization.Json("q")]
        public int CaravanQuantity;

        /// <summary>
        /// Final capacity after the percent is applied and rounded up; UpdateAcceleration holds the
        /// formula.
        /// </summary>
        [Assets.Serialization.Json("c")]
        public double CaravanCapacity;

        [Assets.Serialization.Json("p")]
        public int CaravanCapacityPercent;

        /// <summary>
        /// Extra capacity percent that UpdateAcceleration folds into CaravanCapacityPercent; null
        /// adds nothing. It is read there but never recomputed, so it survives each recalculation.
        /// </summary>
        [Assets.Serialization.Json("pb")]
        public System.Nullable<int> CaravanCapacityPercentBoost;

        [Assets.Serialization.Json("s")]
        public double CaravanSpeed;

        [Assets.Serialization.Json("x")]
        public int CaravanSpeedPercent;

        [Assets.Serialization.Json("a")]
        public int NumberOfAllies;

        [Assets.Serialization.Json("m")]
        public System.Collections.Generic.List<Assets.Model.Gameplay.Common.ResourceMiningBoost> ResourceMiningBoosts;

        [Assets.Serialization.Json("rc")]
        public System.Collections.Generic.List<Assets.Model.Gameplay.Common.ResourceConsumptionBonusBoost> ResourceConsumptionBonusBoosts;

        /// <summary>
        /// One auto-renewal flag covers every mining boost, and each AddMiningBoost call overwrites
        /// it with that call's choice.
        /// </summary>
        [Assets.Serialization.Json("mr")]
        public bool ResourceMiningBoostAutoRenewal;

        /// <summary>
        /// Shared by all consumption boosts and overwritten by each AddConsumptionBonusBoost call.
        /// </summary>
        [Assets.Serialization.Json("br")]
        public bool ResourceConsumptionBonusBoostAutoRenewal;

        /// <summary>
        /// These three flags make GetConstructionTicks use a fixed 6 seconds for specific troop
        /// type ids, before the acceleration coefficient is applied.
        /// </summary>
        [Assets.Serialization.Json("f")]
        public bool BuildTrooperFaster;

        [Assets.Serialization.Json("d")]
        public bool BuildDogFaster;

        [Assets.Serialization.Json("e")]
        public bool BuildReconFaster;

        [Assets.Serialization.Json("i")]
        public bool BuildRobotWithDiscount;

        [Assets.Serialization.Json("w")]
        public int ConstructionWorkersCount;

        [Assets.Serialization.Json("aw")]
        public System.Collections.Generic.List<DateTime> AdditionalWorkersExpireDateTimes;

        [Assets.Serialization.Json("y")]
        public int ActiveRepairingRobotsCount;

        [Assets.Serialization.Json("k")]
        public double ConsumptionBonusPercent;

        /// <summary>
        /// When set, GetResourceMiningBoost adds the static free-technologies mining bonus to the
        /// summed boosts.
        /// </summary>
        [Assets.Serialization.Json("u")]
        public bool FreeTechnologiesResearched;

        public ConstructionData() : base() {
        }

        /// <summary>
        /// Returns the boost that expires first at or before time, as a normalization event stamped
        /// with its own expiry, or null when none has expired by then. Both boost lists must be
        /// non-null, because the scans enumerate them directly.
        /// </summary>
        public Assets.Model.Gameplay.Normalization.INEvent GetNextEvent(UserEditContext user, System.DateTime time) {
            // time is passed by reference: after this call it holds the mining boost's expiry if
            // one was found, so the consumption scan below only accepts boosts finishing no later
            // than that.
            Assets.Model.Gameplay.Common.ResourceMiningBoost miningBoost = this.GetNextFinishedMiningBoost(ref time);
            Assets.Model.Gameplay.Common.ResourceConsumptionBonusBoost consumptionBoost = this.GetNextFinishedConsumptionBoost(ref time);
            // A consumption boost found here finishes at or before any mining boost found, so it
            // wins, and time now holds its expiry. Example: mining ends at 10:00, consumption at
            // 09:00 and time is 12:00, giving the consumption event at 09:00; this call does not
            // report the mining boost.
            if (consumptionBoost != null) {
                return new Assets.Model.Gameplay.Normalization.NEventConsumptionBonusBoostFinished(consumptionBoost, time);
            }

            // Reached with time still at the mining expiry, since the consumption scan found
            // nothing to lower it further.
            if (miningBoost != null) {
                return new Assets.Model.Gameplay.Normalization.NEventBoostFinished(miningBoost, time);
            }

            return null;
        }

        /// <summary>
        /// Finds the earliest Until not after time. Each match lowers time, so later entries must
        /// beat it: with time 20 and Until values 10, 5, 8, the scan takes 10, then 5, rejects 8
        /// and returns 5 with time set to 5. Among equal earliest values the last in the list wins,
        /// because the test is &lt;=.
        /// </summary>
        private Assets.Model.Gameplay.Common.ResourceMiningBoost GetNextFinishedMiningBoost(ref System.DateTime time) {
            Assets.Model.Gameplay.Common.ResourceMiningBoost result = null;
            foreach (Assets.Model.Gameplay.Common.ResourceMiningBoost boost in this.ResourceMiningBoosts) {
                System.DateTime until = boost.Until;
                if (until <= time) {
                    result = boost;
                    time = until;
                }
            }

            return result;
        }

        /// <summary>
        /// The same earliest-expiry scan as the mining version, over consumption boosts.
        /// </summary>
        private Assets.Model.Gameplay.Common.ResourceConsumptionBonusBoost GetNextFinishedConsumptionBoost(ref System.DateTime time) {
            Assets.Model.Gameplay.Common.ResourceConsumptionBonusBoost result = null;
            foreach (Assets.Model.Gameplay.Common.ResourceConsumptionBonusBoost boost in this.ResourceConsumptionBonusBoosts) {
                System.DateTime until = boost.Until;
                if (until <= time) {
                    result = boost;
                    time = until;
                }
            }

            return result;
        }

        /// <summary>
        /// Takes over the other instance's values field by field. Lists and dictionaries are
        /// assigned by reference, so both instances share them afterwards, and changing other's
        /// collections later also changes this one.
        /// </summary>
        public void Update(UserEditContext user, ConstructionData other) {
            this.BuildingAcceleration = other.BuildingAcceleration;
            this.ResearchAcceleration = other.ResearchAcceleration;
            this.TroopsQueueHoursLimit = other.TroopsQueueHoursLimit;
            this.CaravanQuantity = other.CaravanQuantity;
            this.CaravanCapacity = other.CaravanCapacity;
            this.CaravanCapacityPercent = other.CaravanCapacityPercent;
            this.CaravanCapacityPercentBoost = other.CaravanCapacityPercentBoost;
            this.CaravanSpeed = other.CaravanSpeed;
            this.CaravanSpeedPercent = other.CaravanSpeedPercent;
            this.NumberOfAllies = other.NumberOfAllies;
            this.ResourceMiningBoostAutoRenewal = other.ResourceMiningBoostAutoRenewal;
            this.ResourceConsumptionBonusBoostAutoRenewal = other.ResourceConsumptionBonusBoostAutoRenewal;
            this.BuildTrooperFaster = other.BuildTrooperFaster;
            this.BuildDogFaster = other.BuildDogFaster;
            this.BuildReconFaster = other.BuildReconFaster;
            this.ActiveRepairingRobotsCount = other.ActiveRepairingRobotsCount;
            this.ConsumptionBonusPercent = other.ConsumptionBonusPercent;
            this.FreeTechnologiesResearched = other.FreeTechnologiesResearched;
            this.ConstructionWorkersCount = other.ConstructionWorkersCount;
            this.AdditionalWorkersExpireDateTimes = other.AdditionalWorkersExpireDateTimes;
            this.ResourceMiningBoosts = other.ResourceMiningBoosts;
            this.ResourceConsumptionBonusBoosts = other.ResourceConsumptionBonusBoosts;
            this.TroopsAcceleration = other.TroopsAcceleration;
            // Queued after the boost lists are replaced, so the notification follows the new
            // mining boosts.
            user.Construction.ResourceMiningBoostsChanged.Enqueue();
        }

        /// <summary>
        /// Folds fields into one int by multiplying the running hash by 397 and XOR-ing the next
        /// value, relying on unchecked int wraparound. Null collections contribute 0. For the two
        /// dictionaries, the delegate handed to UpdatableUtils.CalcHash maps each entry to its
        /// value's hash only, so keys are not fed through it. BuildRobotWithDiscount and
        /// AdditionalWorkersExpireDateTimes are not part of the hash.
        /// </summary>
        public int CalcHash() {
            int hash = this.BuildingAcceleration.GetHashCode();
            // * binds tighter than ^, so each step is (hash * 397) ^ value.
            hash = hash * 397 ^ this.ResearchAcceleration.GetHashCode();
            hash = hash * 397 ^ this.CaravanQuantity;
            hash = hash * 397 ^ this.CaravanCapacity.GetHashCode();
            hash = hash * 397 ^ this.CaravanCapacityPercent;
            hash = hash * 397 ^ this.CaravanCapacityPercentBoost.GetHashCode();
            hash = hash * 397 ^ this.CaravanSpeed.GetHashCode();
            hash = hash * 397 ^ this.CaravanSpeedPercent;
            hash = hash * 397 ^ this.NumberOfAllies;
            hash = hash * 397 ^ this.ResourceMiningBoostAutoRenewal.GetHashCode();
            hash = hash * 397 ^ this.ResourceConsumptionBonusBoostAutoRenewal.GetHashCode();
            hash = hash * 397 ^ this.BuildTrooperFaster.GetHashCode();
            hash = hash * 397 ^ this.BuildDogFaster.GetHashCode();
            hash = hash * 397 ^ this.BuildReconFaster.GetHashCode();
            hash = hash * 397 ^ this.ConstructionWorkersCount;
            hash = hash * 397 ^ this.ActiveRepairingRobotsCount;
            hash = hash * 397 ^ this.ConsumptionBonusPercent.GetHashCode();
            hash = hash * 397 ^ this.FreeTechnologiesResearched.GetHashCode();
            hash = hash * 397 ^ ((this.ResourceMiningBoosts == null) ? 0 : UpdatableUtils.CalcHash<Assets.Model.Gameplay.Common.ResourceMiningBoost>(this.ResourceMiningBoosts, null));
            hash = hash * 397 ^ ((this.ResourceConsumptionBonusBoosts == null) ? 0 : UpdatableUtils.CalcHash<Assets.Model.Gameplay.Common.ResourceConsumptionBonusBoost>(this.ResourceConsumptionBonusBoosts, null));
            hash = hash * 397 ^ ((this.TroopsAcceleration == null) ? 0 : UpdatableUtils.CalcHash<System.Collections.Generic.KeyValuePair<int, double>>(this.TroopsAcceleration, new Func<System.Collections.Generic.KeyValuePair<int, double>, int>(kvp => { return kvp.Value.GetHashCode(); })));
            hash = hash * 397 ^ ((this.TroopsQueueHoursLimit == null) ? 0 : UpdatableUtils.CalcHash<System.Collections.Generic.KeyValuePair<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId, double>>(this.TroopsQueueHoursLimit, new Func<System.Collections.Generic.KeyValuePair<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId, double>, int>(kvp => { return kvp.Value.GetHashCode(); })));
            return hash;
        }

        /// <summary>
        /// fromTime is the moment from which remaining construction is rescaled; finish times are
        /// recomputed relative to it, not to each object's start time.
        /// </summary>
        public void UpdateAcceleration(UserEditContext user, System.DateTime fromTime) {
            int buildingAcc = ConstructionData.GetBuildingAcc(user);
            double researchAcc = ConstructionData.GetResearchAcc(user);
            System.Collections.Generic.Dictionary<int, double> troopsAcc = ConstructionData.GetTroopsAcc(user);
            // These three calls must run before the assignments below. Each compares the new rate
            // with the value still stored, and if that were already overwritten it would see no
            // change and leave finish times at the old rate.
            this.UpdateBuildings(user, ((double)buildingAcc), fromTime);
            this.UpdateTechnologies(user, researchAcc, fromTime);
            this.UpdateTroopsOrders(user, troopsAcc, fromTime);
            this.BuildingAcceleration = ((double)buildingAcc);
            this.ResearchAcceleration = researchAcc;
            this.TroopsAcceleration = troopsAcc;
            // The remaining values only describe bonuses and move no timers, so they are simply
            // overwritten.
            this.TroopsQueueHoursLimit = ConstructionData.GetTroopsQueueLimit(user);
            this.NumberOfAllies = ConstructionData.GetNumberOfAllies(user);
            this.CaravanQuantity = ConstructionData.GetCaravanQuantity(user);
            // The percent is computed first because the capacity line uses it. Example: a base of
            // 999 with a 15 percent total gives ceil(999 * 1.15) = ceil(1148.85) = 1149.
            this.CaravanCapacityPercent = this.GetCaravanCapacityPercent(user);
            this.CaravanCapacity = Math.Ceiling((this.GetCaravanCapacity(user) * ((100 + this.CaravanCapacityPercent) / 100d)));
            this.CaravanSpeedPercent = ConstructionData.GetCaravanSpeedPercent(user);
            // Speed is the static base scaled by the summed percent, without rounding; a 20
            // percent total gives base * 1.2.
            this.CaravanSpeed = (Assets.Model.Gameplay.Static.StaticData.Current.CaravanSpeed * ((100 + this.CaravanSpeedPercent) / 100d));
            this.ConsumptionBonusPercent = ConstructionData.GetConsumptionBonusPercent(user);
        }

        /// <summary>
        /// Turns an acceleration percent into a multiplier on construction time. An acceleration of
        /// 25 gives 100/(100+25) = 0.8. Types that are not buildings, troops or technologies get
        /// 1, and a troop type missing from the dictionary also gets 1.
        /// </summary>
        private double GetAccelerationCoeff(Assets.Model.Gameplay.Normalization.INConstructible constructible) {
            double acceleration = 0;
            Assets.Model.Gameplay.Common.SceneObjectTypes.SceneObjectType type = constructible.Type;
            if (type.BuildingInfo != null) {
                acceleration = this.BuildingAcceleration;
            }
            else {
                if (type.TroopsInfo != null) {
                    this.TroopsAcceleration.TryGetValue(type.Id, out acceleration);
                }
                else {
                    if (type.TechnologyInfo != null) {
                        acceleration = this.ResearchAcceleration;
                    }
                }
            }

            return 100 / (100 + acceleration);
        }

        /// <summary>
        /// Builds the troop acceleration map from three sources in order: level data of buildings
        /// not in progress, artifact construction speed bonuses and skill-based training bonuses.
        /// Every troop type in static data starts at 0, so the map has an entry for each of them
        /// even without any bonus.
        /// </summary>
        private static System.Collections.Generic.Dictionary<int, double> GetTroopsAcc(UserReadContext user) {
            System.Collections.Generic.Dictionary<int, double> result = new System.Collections.Generic.Dictionary<int, double>();
            foreach (Assets.Model.Gameplay.Common.SceneObjectTypes.SceneObjectType type in Assets.Model.Gameplay.Static.StaticData.Current.SceneObjectTypes) {
                // Seeding matters for the building loop below, whose += reads the key first: a
                // level entry for an id not seeded here would throw KeyNotFoundException.
                if (type.TroopsInfo != null) {
                    result[type.Id] = 0;
                }
            }

            foreach (Assets.Model.Gameplay.Common.SceneObjects.SceneObject building in user.Sector.Buildings) {
                Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingTypeInfo buildingInfo = building.Type.BuildingInfo;
                // Unlike the other sums in this class, this one skips buildings under construction
                // rather than level 0 ones, so a building in progress contributes nothing here
                // until it finishes.
                if (buildingInfo == null || building.InProgress) {
                    continue;
                }

                Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo levelInfo = Assets.Model.Gameplay.Common.SceneObjectTypes.Info.LeveledTypeInfoExtensions.GetLevelInfo<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo>(building.Type.BuildingInfo, building.Level);
                System.Collections.Generic.Dictionary<int, int> levelAcceleration = levelInfo.TroopsAcceleration;
                if (levelAcceleration == null) {
                    continue;
                }

                foreach (System.Collections.Generic.KeyValuePair<int, int> pair in levelAcceleration) {
                    result[pair.Key] += pair.Value;
                }
            }

            if (user.ArtifactData != null) {
                foreach (System.Collections.Generic.KeyValuePair<int, Assets.Model.Gameplay.Common.SceneObjectTypes.Info.ArtifactTypeInfo> bonus in user.ArtifactData.GetBonusesByAffectedTypes(null)) {
                    // Artifacts without a construction speed bonus are skipped; the others may
                    // bring ids not seeded above, hence the ContainsKey/Add pair.
                    if (!bonus.Value.ConstructionSpeedBonus.HasValue) {
                        continue;
                    }

                    double speedBonus = bonus.Value.ConstructionSpeedBonus.GetValueOrDefault();
                    int typeId = bonus.Key;
                    if (result.ContainsKey(typeId)) {
                        result[typeId] += speedBonus;
                    }
                    else {
                        result.Add(typeId, speedBonus);
                    }
                }
            }

            // Skill bonuses are only read when the user has skill data; a null map from
            // GetTroopsTrainingBonus adds nothing.
            if (user.Skills.HasSkillData) {
                System.Collections.Generic.Dictionary<int, double> trainingBonus = user.Experience.GetTroopsTrainingBonus();
                if (trainingBonus != null) {
                    foreach (System.Collections.Generic.KeyValuePair<int, double> pair in trainingBonus) {
                        int typeId = pair.Key;
                        double value = pair.Value;
                        if (result.ContainsKey(typeId)) {
                            result[typeId] += value;
                        }
                        else {
                            result.Add(typeId, value);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sums queue hour limits per troops group over buildings above level 0. Example: two
        /// buildings granting 2 and 3 hours to the same group give 5. Returns null instead of an
        /// empty map when nothing contributes.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId, double> GetTroopsQueueLimit(UserReadContext user) {
            System.Collections.Generic.Dictionary<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId, double> result = new System.Collections.Generic.Dictionary<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId, double>();
            foreach (Assets.Model.Gameplay.Common.SceneObjects.SceneObject building in user.Sector.Buildings) {
                Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingTypeInfo buildingInfo = building.Type.BuildingInfo;
                int level = building.Level;
                if (buildingInfo == null || level == 0) {
                    continue;
                }

                Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo levelInfo = Assets.Model.Gameplay.Common.SceneObjectTypes.Info.LeveledTypeInfoExtensions.GetLevelInfo<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo>(building.Type.BuildingInfo, level);
                System.Collections.Generic.Dictionary<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId, double> limits = levelInfo.TroopsQueueHoursLimit;
                if (limits == null) {
                    continue;
                }

                foreach (System.Collections.Generic.KeyValuePair<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId, double> pair in limits) {
                    Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId groupId = pair.Key;
                    double hours = pair.Value;
                    if (result.ContainsKey(groupId)) {
                        result[groupId] += hours;
                    }
                    else {
                        result.Add(groupId, hours);
                    }
                }
            }

            if (result.Count == 0) {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Building acceleration is an int sum, though it is stored and compared as a double.
        /// </summary>
        private static int GetBuildingAcc(UserReadContext user) {
            return ConstructionData.SumAccelerationBuildings(user, (Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo bi) => { return bi.BuildingAcceleration; });
        }

        /// <summary>
        /// Research acceleration adds artifact and skill bonuses on top of the building sum, each
        /// only when its data is present.
        /// </summary>
        private static double GetResearchAcc(UserReadContext user) {
            double acceleration = ConstructionData.SumAccelerationBuildings(user, (Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo bi) => { return bi.ResearchAcceleration; });
            if (user.ArtifactData != null) {
                acceleration += user.ArtifactData.GetTechnologyResearchSpeedBonus();
            }

            if (user.Skills.HasSkillData) {
                acceleration += user.Experience.GetTechnologyResearchSpeedBonus(user);
            }

            return acceleration;
        }

        private static int GetNumberOfAllies(UserReadContext user) {
            return ConstructionData.SumAccelerationBuildings(user, (Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo bi) => { return bi.NumberOfAllies; });
        }

        private static int GetCaravanQuantity(UserReadContext user) {
            // Buildings and technologies both add to the caravan count.
            return ConstructionData.SumAccelerationBuildings(user, (Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo bi) => { return bi.CaravanQuantity; }) + ConstructionData.SumAccelerationTechnologies(user, (Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TechnologyLevelInfo ti) => { return ti.CaravanQuantity; });
        }

        /// <summary>
        /// The technology sum is added straight onto the static base capacity as an amount; the
        /// percent step is applied afterwards in UpdateAcceleration.
        /// </summary>
        private double GetCaravanCapacity(UserReadContext user) {
            return (Assets.Model.Gameplay.Static.StaticData.Current.CaravanCapacity + ConstructionData.SumAccelerationTechnologies(user, (Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TechnologyLevelInfo ti) => { return ti.CaravanCapacityPercent; }));
        }

        /// <summary>
        /// Sums building percents, the stored boost and the VIP bonus when VIP data exists. It
        /// reads CaravanCapacityPercentBoost from this instance, which is why it is not static like
        /// its neighbours.
        /// </summary>
        private int GetCaravanCapacityPercent(UserReadContext user) {
            int percent = ConstructionData.SumAccelerationBuildings(user, (Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo bi) => { return bi.CaravanCapacityPercent; });
            if (this.CaravanCapacityPercentBoost.HasValue) {
                percent += this.CaravanCapacityPercentBoost.GetValueOrDefault();
            }

            if (user.Vip.HasData) {
                percent += user.Vip.GetCaravanCapacityBonus();
            }

            return percent;
        }

        private static int GetCaravanSpeedPercent(UserReadContext user) {
            return ConstructionData.SumAccelerationBuildings(user, (Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo bi) => { return bi.CaravanSpeed; }) + ConstructionData.SumAccelerationTechnologies(user, (Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TechnologyLevelInfo ti) => { return ti.CaravanSpeed; });
        }

        private static double GetConsumptionBonusPercent(UserReadContext user) {
            // The cast to double? selects the double overload of SumAccelerationBuildings, keeping
            // fractional percents.
            return ConstructionData.SumAccelerationBuildings(user, (Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo bi) => { return (System.Nullable<double>)bi.ConsumptionBonusPercent; });
        }

        /// <summary>
        /// Adds one selected level value for each building that has building info and a level above
        /// 0; a null from the selector counts as 0. The double and int overloads differ only in the
        /// summed type.
        /// </summary>
        private static double SumAccelerationBuildings(UserReadContext user, Func<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo, System.Nullable<double>> func) {
            double sum = 0;
            foreach (Assets.Model.Gameplay.Common.SceneObjects.SceneObject building in user.Sector.Buildings) {
                Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingTypeInfo buildingInfo = building.Type.BuildingInfo;
                int level = building.Level;
                if (buildingInfo == null || level == 0) {
                    continue;
                }

                Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo levelInfo = Assets.Model.Gameplay.Common.SceneObjectTypes.Info.LeveledTypeInfoExtensions.GetLevelInfo<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo>(building.Type.BuildingInfo, level);
                sum += (func(levelInfo) ?? 0);
            }

            return sum;
        }

        private static int SumAccelerationBuildings(UserReadContext user, Func<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo, System.Nullable<int>> func) {
            int sum = 0;
            foreach (Assets.Model.Gameplay.Common.SceneObjects.SceneObject building in user.Sector.Buildings) {
                Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingTypeInfo buildingInfo = building.Type.BuildingInfo;
                int level = building.Level;
                if (buildingInfo == null || level == 0) {
                    continue;
                }

                Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo levelInfo = Assets.Model.Gameplay.Common.SceneObjectTypes.Info.LeveledTypeInfoExtensions.GetLevelInfo<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.BuildingLevelInfo>(building.Type.BuildingInfo, level);
                sum += (func(levelInfo) ?? 0);
            }

            return sum;
        }

        /// <summary>
        /// The same summation over the user's technologies. Technologies with an empty level table
        /// are also skipped, so GetLevelInfo is never asked for a level of an empty table.
        /// </summary>
        private static int SumAccelerationTechnologies(UserReadContext user, Func<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TechnologyLevelInfo, System.Nullable<int>> func) {
            int sum = 0;
            foreach (Assets.Model.Gameplay.Common.SceneObjects.SceneObject technology in user.Technologies.Get()) {
                Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TechnologyTypeInfo technologyInfo = technology.Type.TechnologyInfo;
                int level = technology.Level;
                if ((technologyInfo == null) || (level == 0)) {
                    continue;
                }

                if ((technologyInfo.LevelInfos.Length == 0)) {
                    continue;
                }

                Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TechnologyLevelInfo levelInfo = Assets.Model.Gameplay.Common.SceneObjectTypes.Info.LeveledTypeInfoExtensions.GetLevelInfo<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TechnologyLevelInfo>(technology.Type.TechnologyInfo, level);
                sum += (func(levelInfo) ?? 0);
            }

            return sum;
        }

        /// <summary>
        /// Rescales in-progress buildings only when the rate changed. double.Epsilon is the
        /// smallest positive double, so in practice any nonzero difference triggers the rescale.
        /// </summary>
        private void UpdateBuildings(UserEditContext user, double buildingAcc, System.DateTime fromTime) {
            if (Math.Abs((buildingAcc - this.BuildingAcceleration)) <= double.Epsilon) {
                return;
            }

            // Ratio of the new speed factor to the old one. Example: old 0 and new 25 give 1.25,
            // so 100 minutes of remaining work become 80, matching 100/(100+25) = 0.8 from
            // GetAccelerationCoeff.
            double coeff = ((100 + buildingAcc) / (100 + this.BuildingAcceleration));
            foreach (Assets.Model.Gameplay.Common.SceneObjects.SceneObject building in user.Sector.Buildings) {
                if (!building.InProgress) {
                    continue;
                }

                ConstructionData.CorrectFinishTime(building, coeff, fromTime);
            }
        }

        /// <summary>
        /// Moves the finish so that the span after time shrinks or grows by 1/coeff, while time
        /// already spent stays as it was. Objects without a finish time are left alone.
        /// </summary>
        private static void CorrectFinishTime(Assets.Model.Gameplay.Normalization.INConstructible constructible, double coeff, System.DateTime time) {
            System.Nullable<System.DateTime> finishTime = constructible.ConstructionInfo.ConstructionFinishTime;
            if (!finishTime.HasValue) {
                return;
            }

            System.DateTime oldFinish = constructible.ConstructionInfo.ConstructionFinishTime.GetValueOrDefault();
            // The cast to long truncates to whole ticks before NormalizeTime. A finish already
            // before time gives a negative span, which is scaled the same way.
            System.DateTime newFinish = time.AddTicks(((long)((oldFinish.Ticks - time.Ticks) * (1 / coeff))));
            constructible.ConstructionInfo.ConstructionFinishTime = (System.Nullable<System.DateTime>)Assets.Model.Gameplay.Normalization.Normalizer.NormalizeTime(newFinish);
        }

        /// <summary>
        /// The same rescale as for buildings, applied to in-progress technologies with the research
        /// rate.
        /// </summary>
        private void UpdateTechnologies(UserEditContext user, double researchAcc, System.DateTime fromTime) {
            if (Math.Abs((researchAcc - this.ResearchAcceleration)) <= double.Epsilon) {
                return;
            }

            double coeff = ((100 + researchAcc) / (100 + this.ResearchAcceleration));
            foreach (Assets.Model.Gameplay.Common.SceneObjects.SceneObject technology in user.Technologies.Get()) {
                if (!technology.InProgress) {
                    continue;
                }

                ConstructionData.CorrectFinishTime(technology, coeff, fromTime);
            }
        }

        /// <summary>
        /// Unlike the building and research paths, there is no unchanged check: each type in the
        /// new map is rescaled, and a coefficient of 1 leaves the finish where it was before
        /// NormalizeTime runs. The old map is read through user.ConstructionData, and types present
        /// only in the old map are not visited.
        /// </summary>
        private void UpdateTroopsOrders(UserEditContext user, System.Collections.Generic.Dictionary<int, double> troopsAcc, System.DateTime fromTime) {
            System.Collections.Generic.Dictionary<int, double> oldAcc = user.ConstructionData.TroopsAcceleration;
            Assets.Model.Gameplay.Troops.TroopsOrder[] orders = user.Troops.Factory.GetOrdersInProgress();
            foreach (System.Collections.Generic.KeyValuePair<int, double> pair in troopsAcc) {
                double previous;
                // A type missing from the old map counts as 0, as in GetAccelerationCoeff.
                oldAcc.TryGetValue(pair.Key, out previous);
                double coeff = ((100 + pair.Value) / (100 + previous));
                foreach (Assets.Model.Gameplay.Troops.TroopsOrder order in ConstructionData.GetOrdersByTypeId(orders, pair.Key)) {
                    ConstructionData.CorrectFinishTime(order, coeff, fromTime);
                }
            }
        }

        /// <summary>
        /// Creates the construction info if absent, then sets the start and computes the finish.
        /// The finish becomes null when the object is already at its last level. buildingsCount is
        /// passed on for the bank and warehouse multiplier.
        /// </summary>
        public void SetConstructionPeriod(Assets.Model.Gameplay.Normalization.INConstructible c, System.DateTime startTime, int buildingsCount = 0) {
            if (c.ConstructionInfo == null) {
                c.ConstructionInfo = new Assets.Model.Gameplay.Common.SceneObjects.Info.ConstructionObjInfo();
            }

            c.ConstructionInfo.ConstructionStartTime = (System.Nullable<System.DateTime>)startTime;
            c.ConstructionInfo.ConstructionFinishTime = this.GetConstructionFinishedTime(c, buildingsCount);
        }

        /// <summary>
        /// A duration shortened by an acceleration in percent, in ticks, with the same
        /// 100 / (100 + acceleration) coefficient as the objects' construction times.
        /// </summary>
        public static long GetConstructionTicks3(System.TimeSpan time, double acceleration) {
            return ((long)(time.Ticks * (100 / (100 + acceleration))));
        }

        /// <summary>
        /// Duration in ticks of the next level. Requires ConstructionInfo to be set, and returns 0
        /// when the current level is already the last one in the level table.
        /// </summary>
        public long GetConstructionTicks(Assets.Model.Gameplay.Normalization.INConstructible c, int buildingsCount = 0, bool ignoreFastBuilding = false) {
            Assets.Model.Gameplay.Common.SceneObjectTypes.Info.SaleableTypeInfo saleableInfo = c.Type.SaleableInfo;
            int level = c.ConstructionInfo.Level;
            if (level >= saleableInfo.LevelInfos.Length) {
                return 0;
            }

            // The seconds come from the level after the current one, level + 1.
            long seconds = Assets.Model.Gameplay.Common.SceneObjectTypes.Info.LeveledTypeInfoExtensions.GetLevelInfo<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.SaleableLevelInfo>(saleableInfo, (level + 1)).ConstructionSeconds;
            // Fast-build flags replace the seconds with a fixed 6 for the listed type ids unless
            // the caller asks to ignore them; the acceleration coefficient still applies
            // afterwards.
            if (!ignoreFastBuilding) {
                if (this.BuildReconFaster && ((c.Type.Id == 13) || (c.Type.Id == 29))) {
                    seconds = 6;
                }
                else if ((this.BuildTrooperFaster && ((c.Type.Id == 1) || (c.Type.Id == 17))) || (this.BuildDogFaster && ((c.Type.Id == 2) || (c.Type.Id == 18)))) {
                    seconds = 6;
                }
            }

            // With more than one such building, the seconds are multiplied by the static
            // coefficient, which the long cast first truncates to a whole number.
            if (((c.Type.Id == Assets.Model.Gameplay.Common.SceneObjectTypes.BuildingTypeId.BuildingIdBank) || (c.Type.Id == Assets.Model.Gameplay.Common.SceneObjectTypes.BuildingTypeId.BuildingIdWarehouse))) {
                if (buildingsCount > 1) {
                    seconds *= ((long)Assets.Model.Gameplay.Static.StaticData.Current.BankAndWarehousePriceAndTimeCoef);
                }
            }

            // One second is 10,000,000 ticks. Example: 600 seconds at building acceleration 25
            // give 6,000,000,000 * 0.8 = 4,800,000,000 ticks, that is 480 seconds.
            return ((long)((seconds * 10000000) * this.GetAccelerationCoeff(c)));
        }

        /// <summary>
        /// Time to powder an inventory item, in ticks: the destruction seconds of the item's next
        /// level (the level its dust is counted from), 0 past the last level.
        /// </summary>
        public long GetDestructionTicks(Assets.Model.Gameplay.Normalization.INConstructible c) {
            Assets.Model.Gameplay.Common.SceneObjectTypes.Info.SaleableLevelInfo levelInfo = Assets.Model.Gameplay.Common.SceneObjectTypes.Info.LeveledTypeInfoExtensions.GetLevelInfo<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.SaleableLevelInfo>(c.Type.SaleableInfo, (c.ConstructionInfo.Level + 1));
            return levelInfo == null ? 0 : System.TimeSpan.FromSeconds(levelInfo.DestructionSeconds).Ticks;
        }

        /// <summary>
        /// Start plus GetConstructionTicks, normalized. The result is null with no start time or at
        /// the last level; that level case is caught here before GetConstructionTicks could return
        /// 0.
        /// </summary>
        private System.Nullable<System.DateTime> GetConstructionFinishedTime(Assets.Model.Gameplay.Normalization.INConstructible c, int buildingsCount = 0) {
            if (c.ConstructionInfo == null || !c.ConstructionInfo.ConstructionStartTime.HasValue) {
                return null;
            }

            Assets.Model.Gameplay.Common.SceneObjectTypes.Info.SaleableTypeInfo saleableInfo = c.Type.SaleableInfo;
            int level = c.ConstructionInfo.Level;
            if (level >= saleableInfo.LevelInfos.Length) {
                return null;
            }

            System.DateTime finishTime = c.ConstructionInfo.ConstructionStartTime.GetValueOrDefault().AddTicks(this.GetConstructionTicks(c, buildingsCount, false));
            return (System.Nullable<System.DateTime>)Assets.Model.Gameplay.Normalization.Normalizer.NormalizeTime(finishTime);
        }

        /// <summary>
        /// Picks the boost type from the first positive resource in the fixed order titanite,
        /// uranium, money. An item with no boost data or no positive amount throws
        /// ArgumentException.
        /// </summary>
        public Assets.Model.Gameplay.Common.BoostTypeId GetBoostTypeId(Assets.Model.Gameplay.Shop.BlackMarket.Data.BlackMarketItem item) {
            if (item.ResourcesBoostData != null) {
                if (item.ResourcesBoostData.Resources.Titanite > 0) {
                    return Assets.Model.Gameplay.Common.BoostTypeId.ResourcesTitanite;
                }

                if (item.ResourcesBoostData.Resources.Uranium > 0) {
                    return Assets.Model.Gameplay.Common.BoostTypeId.ResourcesUranium;
                }

                if (item.ResourcesBoostData.Resources.Money > 0) {
                    return Assets.Model.Gameplay.Common.BoostTypeId.ResourcesMoney;
                }
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Only one mining boost per type may be active: a second one with the same TypeId throws
        /// ClientLogicException before anything changes. The list must already exist.
        /// </summary>
        public Assets.Model.Gameplay.Common.ResourceMiningBoost AddMiningBoost(Assets.Model.Gameplay.Common.ResourceMiningBoost boost, bool autoRenewal) {
            if (this.GetMiningBoost(boost.TypeId) != null) {
                throw new Assets.Model.Common.Errors.ClientLogicException(Assets.Model.Common.Errors.ErrorCode.Boost_ResourceMiningBoostAlreadyActive, "Boost is already added");
            }

            this.ResourceMiningBoostAutoRenewal = autoRenewal;
            this.ResourceMiningBoosts.Add(boost);
            return boost;
        }

        /// <summary>
        /// Builds the boost itself; Until is time plus the type's Period in hours, so a 24 hour
        /// period started at 10:00 expires at 10:00 the next day.
        /// </summary>
        public Assets.Model.Gameplay.Common.ResourceMiningBoost AddMiningBoost(System.DateTime time, Assets.Model.Gameplay.Common.ResourceMiningBoostType type, bool autoRenewal) {
            if (this.GetMiningBoost(type.BoostTypeId) != null) {
                throw new Assets.Model.Common.Errors.ClientLogicException(Assets.Model.Common.Errors.ErrorCode.Boost_ResourceMiningBoostAlreadyActive, "Boost is already added");
            }

            Assets.Model.Gameplay.Common.ResourceMiningBoost boost = new Assets.Model.Gameplay.Common.ResourceMiningBoost();
            boost.TypeId = type.BoostTypeId;
            boost.BoostPercentage = type.Percentage;
            boost.Until = (time + TimeSpan.FromHours(type.Period));
            this.ResourceMiningBoostAutoRenewal = autoRenewal;
            this.ResourceMiningBoosts.Add(boost);
            return boost;
        }

        /// <summary>
        /// First boost with the given type, or null; the AddMiningBoost overloads rely on that null
        /// to allow adding.
        /// </summary>
        public Assets.Model.Gameplay.Common.ResourceMiningBoost GetMiningBoost(Assets.Model.Gameplay.Common.BoostTypeId id) {
            return System.Linq.Enumerable.FirstOrDefault<Assets.Model.Gameplay.Common.ResourceMiningBoost>(this.ResourceMiningBoosts, boost => { return boost.TypeId == id; });
        }

        /// <summary>
        /// Turns each active boost's percentage into a fraction on its resource, so a 50 percent
        /// titanite boost adds 0.5 to Titanite and boosts on the same resource add up. A boost type
        /// other than the three resources throws ArgumentOutOfRangeException.
        /// </summary>
        public Assets.Model.Gameplay.Common.Resources GetResourceMiningBoost() {
            Assets.Model.Gameplay.Common.Resources result = new Assets.Model.Gameplay.Common.Resources();
            foreach (Assets.Model.Gameplay.Common.ResourceMiningBoost boost in this.ResourceMiningBoosts) {
                double factor = (boost.BoostPercentage / 100d);
                switch (boost.TypeId) {
                    case Assets.Model.Gameplay.Common.BoostTypeId.ResourcesTitanite:
                        result.Titanite += factor;
                        break;

                    case Assets.Model.Gameplay.Common.BoostTypeId.ResourcesUranium:
                        result.Uranium += factor;
                        break;

                    case Assets.Model.Gameplay.Common.BoostTypeId.ResourcesMoney:
                        result.Money += factor;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // The static free-technologies bonus is added through Resources.Add only when the flag
            // is set and static data provides it.
            Assets.Model.Gameplay.Common.Resources freeTechnologiesBonus = Assets.Model.Gameplay.Static.StaticData.Current.FreeTechnologiesReseachedMiningBonusPercent;
            if (this.FreeTechnologiesResearched && (freeTechnologiesBonus != null)) {
                result.Add(freeTechnologiesBonus);
            }

            return result;
        }

        /// <summary>
        /// Mirrors AddMiningBoost for consumption boosts, with its own duplicate check, error code
        /// and auto-renewal flag.
        /// </summary>
        public Assets.Model.Gameplay.Common.ResourceConsumptionBonusBoost AddConsumptionBonusBoost(System.DateTime time, Assets.Model.Gameplay.Common.ResourceConsumptionBonusBoostType type, bool autoRenewal) {
            if (this.GetConsumptionBonusBoost(type.BoostTypeId) != null) {
                throw new Assets.Model.Common.Errors.ClientLogicException(Assets.Model.Common.Errors.ErrorCode.Boost_ResourceConsumptionBonusBoostAlreadyActive, "Boost is already added");
            }

            Assets.Model.Gameplay.Common.ResourceConsumptionBonusBoost boost = new Assets.Model.Gameplay.Common.ResourceConsumptionBonusBoost();
            boost.TypeId = type.BoostTypeId;
            boost.BoostPercentage = type.Percentage;
            boost.Until = (time + TimeSpan.FromHours(type.Period));
            this.ResourceConsumptionBonusBoostAutoRenewal = autoRenewal;
            this.ResourceConsumptionBonusBoosts.Add(boost);
            return boost;
        }

        public Assets.Model.Gameplay.Common.ResourceConsumptionBonusBoost GetConsumptionBonusBoost(Assets.Model.Gameplay.Common.BoostTypeId id) {
            return System.Linq.Enumerable.FirstOrDefault<Assets.Model.Gameplay.Common.ResourceConsumptionBonusBoost>(this.ResourceConsumptionBonusBoosts, boost => { return boost.TypeId == id; });
        }

        /// <summary>
        /// Drops every consumption boost at once and leaves the auto-renewal flag as it is.
        /// </summary>
        public void RemoveResourceConsumptionBoosts() {
            this.ResourceConsumptionBonusBoosts.Clear();
        }

        /// <summary>
        /// Returns the first consumption boost in list order, or null when the list is null or
        /// empty.
        /// </summary>
        public Assets.Model.Gameplay.Common.ResourceConsumptionBonusBoost GetActiveConsumptionBonusBoost() {
            return ((this.ResourceConsumptionBonusBoosts != null) && (this.ResourceConsumptionBonusBoosts.Count > 0)) ? System.Linq.Enumerable.FirstOrDefault<Assets.Model.Gameplay.Common.ResourceConsumptionBonusBoost>(this.ResourceConsumptionBonusBoosts) : null;
        }

        /// <summary>
        /// Orders whose TypeId matches, copied into a new array; empty when none match.
        /// </summary>
        private static Assets.Model.Gameplay.Troops.TroopsOrder[] GetOrdersByTypeId(Assets.Model.Gameplay.Troops.TroopsOrder[] orders, int typeId) {
            return System.Linq.Enumerable.ToArray<Assets.Model.Gameplay.Troops.TroopsOrder>(System.Linq.Enumerable.Where<Assets.Model.Gameplay.Troops.TroopsOrder>(orders, to => { return to.TypeId == typeId; }));
        }
    }
}
