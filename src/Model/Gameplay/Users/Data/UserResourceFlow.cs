/*
 * Tracks how much resource a user moves per day and reports a rolling, capped total. AddResources
 * adds to the entry for the given day, creating it if needed. GetResources sums the entries still
 * inside the configured window, folds any excess into the oldest kept entry and drops expired
 * entries, so reading the total also rewrites the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Static;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Users.Data
{
    public class DailyResourceFlow
    {
        [Json("r")]
        public double Resources;
        [Json("d")]
        public DateTime Date;

        public DailyResourceFlow()
        {}
        
        public DailyResourceFlow(double resources, DateTime date)
        {
            Resources = resources;
            Date = date;
        }
    }

    public class UserResourceFlow
    {
        [Json("i")]
        public long UserId;
        [Json("c")]
        public int ResourceCaravansSentToday;
        [Json("x")]
        public List<DailyResourceFlow> DailyResourceFlows;
     
        public UserResourceFlow()
        {}
        
        /// <summary>
        /// After the call, the kept entries sum to the returned value, which lies within [-limit,
        /// limit]. Example with a 3-day window and limit 100: entries day1 +50, day3 +80 and day4
        /// +40 read at day5 give sum 120 and sentinel 0. Day1's 50 is moved into day3 (sum 170),
        /// then -70 clamps the sum, leaving day3 at 60 and day4 at 40 and returning 100.
        /// </summary>
        public double GetResources(DateTime time)
        {
            //Фильтрация снимает со счету все старые выводы ресурсов, которые больше не имеют значения
            if(null == DailyResourceFlows)
            {
                return 0.0;
            }
            int maxDays = StaticData.Current.KnownUsersData.UserResourceFlowLimitPeriodDays;
            double limit = StaticData.Current.KnownUsersData.UserResourcesFlowLimit;
            double sum = 0;
            // Walks back from the newest entry and stops at the first one that is maxDays or more
            // days old; filterBarrier ends on that entry, or at -1 if none is that old.
            int filterBarrier = DailyResourceFlows.Count - 1;
            for(; filterBarrier >= 0; filterBarrier--)
            {
                DailyResourceFlow flow = DailyResourceFlows[filterBarrier];
                if((time.Date - flow.Date).TotalDays >= maxDays)
                {
                    break;
                }
                sum += flow.Resources;
            }
            int sentinel = filterBarrier;
            while(sum < -limit || sum > limit)
            {
                if(filterBarrier >= 0)
                {
                    double value = DailyResourceFlows[filterBarrier--].Resources;
                    DailyResourceFlows[sentinel + 1].Resources += value;
                    sum += value;
                }
                else
                {
                    // With no older entries left, this adds exactly the amount that brings sum to
                    // the nearest bound.
                    double value = sum < -limit ? -(limit + sum) : limit - sum;
                    DailyResourceFlows[sentinel + 1].Resources += value;
                    sum += value;
                }

            }
            if(sentinel >= 0)
            {
                DailyResourceFlows.RemoveRange(0, sentinel + 1);
            }
            return sum;
        }
        
        public void AddResources(DateTime time, double resources)
        {
            DailyResourceFlow flow = GetOrAddDailyResourceFlow(time);
            flow.Resources += resources;
        }

        private DailyResourceFlow GetOrAddDailyResourceFlow(DateTime time)
        {
            // Only the last entry's date is checked, so entries stay in date order only if calls
            // arrive with non-decreasing times.
            if(null == DailyResourceFlows || DailyResourceFlows.Count == 0 || DailyResourceFlows.Last().Date != time.Date)
            {
                DailyResourceFlow newFlow = new DailyResourceFlow(0.0, time.Date);
                if(null == DailyResourceFlows)
                {
                    DailyResourceFlows = new List<DailyResourceFlow>();
                }
                DailyResourceFlows.Add(newFlow);
            }
            return DailyResourceFlows.Last();
        }
    }
}
