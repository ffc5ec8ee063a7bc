/*
 * Derives how each loyalty program day is displayed by comparing it with the user's current day.
 * The prize state then depends on the day state that GetLoyaltyState returns, and
 * GetCurrentLoyaltyProgramPrize reads the current day's prize from static data.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.Model.Base.Common.Misc
{
    public static class DailyLoyaltyHelper
    {
        public static LoyaltyDayState GetLoyaltyState(UserReadContext user, LoyalityProgramDay day)
        {
            // Only days after the current day are Available; the current day and earlier days are
            // Revealed.
            return day.Day > user.LoyalityProgram.CurrentDay ? LoyaltyDayState.Available : LoyaltyDayState.Revealed;
        }

        public static LoyaltyDayPrizeState GetLoyaltyPrizeState(UserReadContext user, LoyalityProgramDay day, LoyaltyDayState dayState)
        {
            // A day that has not been reached yet has no prize to collect.
            if (dayState == LoyaltyDayState.Available)
                return LoyaltyDayPrizeState.Unavailable;

            return user.LoyalityProgram.DayWithPrize(day.Day) ? LoyaltyDayPrizeState.NotCollected : LoyaltyDayPrizeState.Collected;
        }

        public static UserPrize GetCurrentLoyaltyProgramPrize(UserReadContext user)
        {
            if (StaticData.Current.LoyaltyProgramData.LoyalityProgramDays == null)
                return null;

            // CurrentDay counts from 1 while the days array counts from 0, so day 1 reads index 0.
            int currentDayIndex = user.LoyalityProgram.CurrentDay - 1;

            var currentDay = StaticData.Current.LoyaltyProgramData.LoyalityProgramDays[currentDayIndex];

            return (currentDay != null) ? currentDay.Prize : null;
        }
    }
}
