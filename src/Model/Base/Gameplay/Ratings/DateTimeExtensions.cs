/*
 * Date helpers for rating archive periods: Round snaps a time down to the start of its period, Add
 * moves a time by whole periods, and RoundAdd chains the two.
 */
using System;

namespace Assets.Model.Base.Gameplay.Ratings
{
    public static class DateTimeExtensions
    {
        public static DateTime RoundAdd(this DateTime time, RatingArchivePeriod period, int diff)
        {
            // Rounds first so the result lands on a period boundary: a time on the 15th at 10:00
            // with Month and diff 1 becomes the 1st of the next month at 00:00.
            return Add(Round(time, period), period, diff);
        }

        public static DateTime Add(this DateTime time, RatingArchivePeriod period, int diff)
        {
            switch (period)
            {
                case RatingArchivePeriod.Minute:
                    return time.AddMinutes(diff);
                case RatingArchivePeriod.Hour:
                    return time.AddHours(diff);
                case RatingArchivePeriod.Day:
                    return time.AddDays(diff);
                case RatingArchivePeriod.Week:
                    // A week is seven days, so diff 2 adds 14 days.
                    return time.AddDays(diff * 7);
                case RatingArchivePeriod.Month:
                    return time.AddMonths(diff);
                default:
                    throw new ArgumentException("period");
            }
        }

        public static DateTime Round(this DateTime time, RatingArchivePeriod period)
        {
            switch (period)
            {
                case RatingArchivePeriod.Minute:
                    // Subtracting the remainder drops seconds and below; building from ticks gives
                    // a DateTime of Unspecified kind.
                    return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerMinute);
                case RatingArchivePeriod.Hour:
                    return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerHour);
                case RatingArchivePeriod.Day:
                    return time.Date;
                case RatingArchivePeriod.Week:
                    // DayOfWeek counts from Sunday as 0, so a Wednesday steps back 3 days to the
                    // Sunday start.
                    return time.AddDays(-(int) time.DayOfWeek).Date;
                case RatingArchivePeriod.Month:
                    // Day 15 gives AddDays(-14), which lands on the 1st, and Date then clears the
                    // time.
                    return time.AddDays(1 - time.Day).Date;
                default:
                    throw new ArgumentException("period");
            }
        }

        public static DateTime Round(this DateTime time, RatingArchivePeriod period, int steps)
        {
            if (steps <= 0)
                throw new ArgumentException("steps");

            switch (period)
            {
                case RatingArchivePeriod.Minute:
                    // Steps are counted from tick zero, so 15-minute steps turn 10:37 into 10:30.
                    // Day steps are counted from that same origin, not from the start of a month.
                    return new DateTime(time.Ticks - time.Ticks % (steps * TimeSpan.TicksPerMinute));
                case RatingArchivePeriod.Hour:
                    return new DateTime(time.Ticks - time.Ticks % (steps * TimeSpan.TicksPerHour));
                case RatingArchivePeriod.Day:
                    return new DateTime(time.Ticks - time.Ticks % (steps * TimeSpan.TicksPerDay));
                case RatingArchivePeriod.Week:
                case RatingArchivePeriod.Month:
                    // Weeks and months have no fixed tick length, so multi-step rounding is
                    // refused for them.
                    throw new ArgumentException("Steps cannot be applyed to this time period type");
                default:
                    throw new ArgumentException("period");
            }
        }
    }
}
