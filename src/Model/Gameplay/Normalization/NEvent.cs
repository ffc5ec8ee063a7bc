/*
 * Advances a user's resources from the last normalization time to this event's time, splitting the
 * interval wherever the money balance reaches zero. At each such point it disbands troops in
 * DiePriority order. It credits half their sale price and takes their level-1 money rate out of
 * the hourly rates, then keeps mining at the adjusted rates. Sector and troop rates are computed
 * once and then changed in place, so the balance, troop counts and rates stay in step between
 * passes. Clipping to limits, mined statistics and the rate cache follow the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Artifacts;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Normalization
{
    /// <summary>
    /// Строит ресурсы от фиксированного времени до
    /// заданного Time
    /// </summary>
    public class NEvent : NEventBase
    {
        public NEvent(DateTime time) : base(time)
        {
        }

        /// <summary>
        /// Each pass either disbands one batch of a single troop type, when money is already at or
        /// below zero, or mines for the lesser of zeroHour and timeLeft. A pass that only disbands
        /// is followed by another that recomputes the zero hour from the new balance and rate.
        /// </summary>
        protected override void NormalizeResources(UserEditContext user, DateTime fromTime, DateTime toTime)
        {
            var sectorResources = CalculateSectorResources(user, toTime, AppModel.Settings.Features.LocalStorage.Enabled);
            var troopsResources = CalculateTroopsResources(user);
            sectorResources.RealPerHour.Add(troopsResources);
            sectorResources.RealPerHourWithoutStorage.Add(troopsResources);
            var troops = user.Troops.Get();

            var timeLeft = (toTime - fromTime).TotalHours;

            List<SceneObjectType> troopsTypes = null;

            var accumulatedMinedResources = new Resources();

            while (timeLeft > 0f)
            {
                // Recomputed every pass because the balance and the money rate both change inside
                // the loop.
                var zeroHour = CalculateZeroHour(user.Resources, sectorResources);

                // Проверим есть ли войска, которые нужно разобрать
                if (zeroHour <= 0)
                {
                    if (troopsTypes == null)
                        troopsTypes = GetTroopsTypes(user);

                    // With no type left to disband, zeroHour becomes MaxValue, so the rest of the
                    // interval is mined at once even with negative money.
                    if (troopsTypes.Count == 0)
                        zeroHour = Double.MaxValue;
                    else
                    {   // Сколько денег будет при разборе
                        // первого типа войска?
                        var troopsType = troopsTypes[0];
                        var troopsInfo = troopsType.TroopsInfo.GetLevelInfo(1);
                        var compensation = CalculateTroopsCompensation(troopsType);
                        // Units needed to cover the deficit: Money -30 with compensation Money 10
                        // gives ceil(3) = 3 units. A compensation that truncates to 0 gives
                        // long.MaxValue, which the cap below cuts to the whole stack.
                        var additionCount =
                            (int)compensation.Money == 0
                                ? long.MaxValue
                                : (long)Math.Ceiling((-user.Resources.Raw.Money)/compensation.Money);

                        // Съедаем не все войска
                        if (additionCount == 0)
                            additionCount = 1;
                        // A deficit of exactly 0 yields 0 above and is raised to 1 so the pass
                        // makes progress; here the count is capped at the units of this type the
                        // user holds.
                        if (additionCount > troops.CountByType[troopsType.Id])
                            additionCount = troops.CountByType[troopsType.Id];

                        troops.CountByType[troopsType.Id] -= additionCount;
                        // Проверим сколько осталось
                        if (troops.CountByType[troopsType.Id] == 0)
                        {
                            // Dropping the emptied type from both the counts and the list keeps
                            // troopsTypes[0] on the next type to disband.
                            troops.CountByType.Remove(troopsType.Id);
                            troopsTypes.RemoveAt(0);
                        }
                        user.Troops.OnTroopsChanged.Enqueue(troops);

                        compensation.Scale((double)additionCount);
                        user.Resources.Add(compensation);

                        // The disbanded units' level-1 money rate leaves both hourly rates, so the
                        // next zero hour reflects the smaller army.
                        sectorResources.RealPerHour.Money -= additionCount * troopsInfo.Resources.Money; 
                        sectorResources.RealPerHourWithoutStorage.Money -= additionCount*troopsInfo.Resources.Money;
                    }
                }
                
                var hours = zeroHour < timeLeft ? zeroHour : timeLeft;
                if (hours > 0)
                {
                    UpdateLocalStorages(sectorResources, hours, accumulatedMinedResources);

                    var miningResources = Resources.Scale(sectorResources.RealPerHour, hours);
                    user.Resources.Add(miningResources);
                    // The user receives the real, possibly negative, money, but only non-negative
                    // money is counted as mined.
                    if (miningResources.Money < 0)
                        miningResources.Money = 0;
                    accumulatedMinedResources.Add(miningResources);
                    timeLeft -= zeroHour;
                }
            }

            // модификации для минимального и максимального емкостей
            ApplyThreshold(user.Resources, sectorResources, accumulatedMinedResources);
            user.Stats.MinedResources(accumulatedMinedResources);
            user.Resources.Cache(sectorResources, troopsResources);
        }

        /// <summary>
        /// Home troop types except CyborgUnit1, sorted by ascending DiePriority; NormalizeResources
        /// disbands from the front.
        /// </summary>
        private static List<SceneObjectType> GetTroopsTypes(UserReadContext user)
        {
            // Cначала разбираем самых дешевых
            var list = user.Troops.Get().CountByType.Keys.Where(sotId => sotId != (int)TroopsTypeId.CyborgUnit1).Select(StaticData.GetObjectType).
                OrderBy(sot => sot.TroopsInfo.DiePriority).ToList();
            return list;
        }

        /// <summary>
        /// Per-unit refund is half the price of the type's saleable level, with GoldMoney zeroed.
        /// If money truncates to 0, it falls back to the negated level-1 money rate.
        /// </summary>
        private static Resources CalculateTroopsCompensation(SceneObjectType sot)
        {
            var info = StaticData.GetTroopsSaleableLevelInfo(sot);
            var r = Resources.Scale(info.Price, 0.5);
            // Деньги не компенсируем! Иначе если ресурсов не хватает и мы
            // начинаем разбирать войска - баланс не изменится 
            r.GoldMoney = 0;
            if ((int)r.Money==0)
                r.Money = -sot.TroopsInfo.GetLevelInfo(1).Resources.Money;
            return r;
        }
    }
}
