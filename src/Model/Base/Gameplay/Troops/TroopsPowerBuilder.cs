/*
 * Turns a Troops count map into per-group alliance power statistics. Each type is looked up in
 * StaticData. Types without usable troop data are skipped, and variant groups are folded into
 * their base group. Power comes from battle parameters, or from a fixed table for recon. Every
 * amount goes through AddTroopsGroupPower, which picks the dictionary for the kind, creates it on
 * first use and sums per group.
 */
using System;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Static;
using TroopsStatsByGroupDictionary = System.Collections.Generic.Dictionary<Assets.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId, Assets.Model.Gameplay.Alliances.Data.TroopsStats>;

namespace Assets.Model.Base.Gameplay.Troops
{
    using Troops = Assets.Model.Gameplay.Troops.Troops;

    public class TroopsPowerBuilder
    {
        #region Public Methods and Operators

        /// <summary>
        /// Attack, defensive and intelligence dictionaries start with zero entries for four groups,
        /// so an empty army still reports them. Attacking intelligence stays unset until a matching
        /// recon type appears.
        /// </summary>
        public static AllianceUserTroopsStats CalcTroopsPowerByGroup(Troops troops)
        {
            var stats = new AllianceUserTroopsStats
                            {
                                AttackPowerByGroup = NewPowerStatsByGroups(),
                                DefensivePowerByGroup = NewPowerStatsByGroups(),
                                IntelligencePowerByGroup = NewPowerStatsByGroups()
                            };

            if (troops.CountByType == null || troops.CountByType.Count == 0)
            {
                return stats;
            }

            foreach (var pair in troops.CountByType)
            {
                var sotId = pair.Key;
                var count = pair.Value;
                var sot = GetSot(sotId);
                // Types missing from static data or lacking battle parameters are skipped without
                // error, so they add to no total.
                if (sot == null)
                {
                    continue;
                }

                var group = GetGroupId(sot);
                var battleParameters = GetBattleParameters(sot);

                if (sot.TroopsInfo.KindId == TroopsKindId.Attacking)
                {
                    var attackParam = battleParameters.Attack;
                    // Attack power is count times Attack. For example, 10 units with Attack 5 add
                    // Count 10 and Power 50 to their group.
                    AddTroopsGroupPower(stats, TroopsKindId.Attacking, @group, count, count * attackParam, false);
                }
                else if (sot.TroopsInfo.KindId == TroopsKindId.Defensive)
                {
                    // Defensive units contribute count times their average defence.
                    var defencePower = battleParameters.GetAverageDefence();
                    AddTroopsGroupPower(stats, TroopsKindId.Defensive, @group, count, count * defencePower, false);

                }
                else if (sot.TroopsInfo.KindId == TroopsKindId.Recon)
                {
                    // Recon ignores the unit's group and battle parameters. It is filed under
                    // group 6 with GetReconPower. A type equal to its own ToMutant result goes to
                    // attacking intelligence. Kinds other than these three add nothing.
                    if ((TroopsTypeId)sot.Id == TroopsTypeIdExtensions.ToMutant((TroopsTypeId)sot.Id))
                        AddTroopsGroupPower(stats, TroopsKindId.Recon, 6,
                                            count,
                                            GetReconPower((TroopsTypeId)sotId, count),
                                            true);
                    else
                        AddTroopsGroupPower(stats, TroopsKindId.Recon, 6,
                                            count,
                                            GetReconPower((TroopsTypeId)sotId, count),
                                            false);
                }
            }
            
            return stats;
        }

        /// <summary>
        /// Returns the type only if it has troop info and a non-null first level entry with battle
        /// parameters. Otherwise it returns null, which the caller skips.
        /// </summary>
        private static SceneObjectType GetSot(int sotId)
        {
            SceneObjectType sot = StaticData.GetObjectType(sotId);
            if (sot == null)
            {
                return null;
            }

            if (sot.TroopsInfo == null)
            {
                return null;
            }

            if (sot.TroopsInfo.LevelInfos == null || sot.TroopsInfo.LevelInfos.Length == 0 ||
                sot.TroopsInfo.LevelInfos[0] == null || sot.TroopsInfo.LevelInfos[0].BattleParameters == null)
            {
                return null;
            }
            return sot;
        }

        /// <summary>
        /// Folds each variant group into its base group, so Armoured2 and Armoured sum under
        /// Armoured. Other groups pass through unchanged.
        /// </summary>
        private static int GetGroupId(SceneObjectType sot)
        {
            switch (sot.TroopsInfo.GroupId)
            {
                case TroopsGroupId.Infantry2:
                    return (int) TroopsGroupId.Infantry;
                case TroopsGroupId.Armoured2:
                    return (int)TroopsGroupId.Armoured;
                case TroopsGroupId.Artillery2:
                    return (int)TroopsGroupId.Artillery;
                case TroopsGroupId.Aerospace2:
                    return (int)TroopsGroupId.Aerospace;
                default:
                    return (int)sot.TroopsInfo.GroupId;
            }
        }

        /// <summary>
        /// Every type's power is read from the level info returned by GetLevelInfo(1).
        /// </summary>
        private static BattleParameters GetBattleParameters(SceneObjectType sot)
        {
            return sot.TroopsInfo.GetLevelInfo(1).BattleParameters;
        }

        /// <summary>
        /// Any kind other than Attacking, Defensive and Recon throws ArgumentException. A missing
        /// dictionary is created and stored back on stats. The first amount for a group creates its
        /// entry and later amounts add to it in place. For example, Count 10 and Power 300, plus
        /// count 5 and power 150, gives 15 and 450.
        /// </summary>
        public static void AddTroopsGroupPower(AllianceUserTroopsStats stats, TroopsKindId kind, int groupId, long count, double power, bool attackingIntelligence = false)
        { //Добавить данные о количестве и силе отряда для группы в статистику для альянса
            var byGroupStats = kind == TroopsKindId.Attacking
                                   ? stats.AttackPowerByGroup ??
                                     (stats.AttackPowerByGroup = new TroopsStatsByGroupDictionary())
                                   : (kind == TroopsKindId.Defensive
                                          ? stats.DefensivePowerByGroup ??
                                            (stats.DefensivePowerByGroup = new TroopsStatsByGroupDictionary())
                                          : (kind == TroopsKindId.Recon ? attackingIntelligence ? stats.AttackingIntelligencePowerByGroup ??
                                            (stats.AttackingIntelligencePowerByGroup = new TroopsStatsByGroupDictionary()) : stats.IntelligencePowerByGroup ??
                                            (stats.IntelligencePowerByGroup = new TroopsStatsByGroupDictionary()) :
                                            throw new ArgumentException(
                                                string.Format("Unknow troops kind {0}", kind))));
            var group = (TroopsGroupId)groupId;
            if (!byGroupStats.ContainsKey(group))
            {
                byGroupStats.Add(group, new TroopsStats { Count = count, Power = power });
            }
            else
            {
                byGroupStats[group].Count += count;
                byGroupStats[group].Power += power;
            }
        }

        /// <summary>
        /// Recon power is count times a fixed multiplier: 30 for AirUnit1 and IncubatorUnit3, 43
        /// for IncubatorUnit1, 80 for the exact StrategyUnit1 id, and 0 for any other type. The
        /// mutant forms of the first three also scale by StaticData.Current.MutantPowerKoeff. For
        /// example, 10 AirUnit1 give 300.
        /// </summary>
        public static double GetReconPower(TroopsTypeId troopsTypeId, long count)
        {
            var power = 0d;
            if (troopsTypeId.ToRegular() == TroopsTypeId.AirUnit1)
            {
                power = 30 * count * (troopsTypeId == TroopsTypeId.AirUnit1Mutant ? StaticData.Current.MutantPowerKoeff : 1);
            }
            else if (troopsTypeId.ToRegular() == TroopsTypeId.IncubatorUnit3)
            {
                power = 30 * count * (troopsTypeId == TroopsTypeId.IncubatorUnit3Mutant ? StaticData.Current.MutantPowerKoeff : 1);
            }
            else if (troopsTypeId.ToRegular() == TroopsTypeId.IncubatorUnit1)
            {
                power = 43 * count * (troopsTypeId == TroopsTypeId.IncubatorUnit1Mutant ? StaticData.Current.MutantPowerKoeff : 1);
            }
            else if (troopsTypeId == TroopsTypeId.StrategyUnit1)
            {
                power = 80 * count;
            }

            return power;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Seeds zero stats for Infantry, Armoured, Artillery and Aerospace. Other groups, such as
        /// Robots or group 6, appear only when AddTroopsGroupPower first adds them.
        /// </summary>
        private static TroopsStatsByGroupDictionary NewPowerStatsByGroups()
        {
            return new TroopsStatsByGroupDictionary
                       { { TroopsGroupId.Infantry, new TroopsStats() }, { TroopsGroupId.Armoured, new TroopsStats() }, { TroopsGroupId.Artillery, new TroopsStats() }, { TroopsGroupId.Aerospace, new TroopsStats() } };
        }

        #endregion
    }
}
