/*
 * Derives loyalty-program display state from the user's current loyalty day, the day's prize
 * record, and the prize list in static data.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class DailyLoyaltyHelper
    {
        public static bool GetLoyaltyState(UserReadContext user, LoyalityProgramDay day)
        {
            // True only for days after the user's current day. For example, day 5 gives true while
            // the current day is 3, and day 3 gives false.
            return day.Day > user.LoyalityProgram.CurrentDay;
        }

        public static bool? GetLoyaltyPrizeState(UserReadContext user, LoyalityProgramDay day, bool isNewDay)
        {
            // Null on a new day. Otherwise it is the negation of DayWithPrize, so true means no
            // prize is recorded for that day.
            return isNewDay ? null : new bool?(!user.LoyalityProgram.DayWithPrize(day.Day));
        }

        public static UserPrize GetCurrentLoyaltyProgramPrize(UserReadContext user)
        {
            if (StaticData.Current.LoyaltyProgramData.LoyalityProgramDays == null)
            {
                return null;
            }
            // CurrentDay counts from 1 while the list index counts from 0, so current day 1 reads
            // element 0.
            var dayId = user.LoyalityProgram.CurrentDay - 1;
            var day = StaticData.Current.LoyaltyProgramData.LoyalityProgramDays[dayId];
            return day != null ? day.Prize : null;
        }
    }
}
