/*
 * Extension methods that move and floor DateTime values by a RatingArchivePeriod. RoundAdd
 * combines the two: it floors a time to the start of its period and then moves it by whole
 * periods. For example, RoundAdd of 14:37 by Hour with diff 1 floors to 14:00 and returns 15:00.
 * Any period outside the handled cases throws ArgumentException.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Ratings
{
  public static class DateTimeExtensions
  {
    public static DateTime RoundAdd(this DateTime time, RatingArchivePeriod period, int diff)
    {
      return Round(time, period).Add(period, diff);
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
          // A week is seven days; a negative diff moves the time back.
          return time.AddDays(diff * 7);
        case RatingArchivePeriod.Month:
          return time.AddMonths(diff);
      }
      throw new ArgumentException("period");
    }

    public static DateTime Round(this DateTime time, RatingArchivePeriod period)
    {
      switch (period)
      {
        case RatingArchivePeriod.Minute:
          // A tick is 100 ns, so 600,000,000 ticks make one minute. Building from ticks gives a
          // DateTime of Unspecified Kind, while the Day, Week and Month cases keep the original
          // Kind through Date.
          return new DateTime(time.Ticks - (time.Ticks % 600000000));
        case RatingArchivePeriod.Hour:
          return new DateTime(time.Ticks - (time.Ticks % 36000000000));
        case RatingArchivePeriod.Day:
          return time.Date;
        case RatingArchivePeriod.Week:
          // Weeks start on Sunday, because DayOfWeek counts Sunday as 0: a Wednesday goes back 3
          // days.
          return time.AddDays(-(int)time.DayOfWeek).Date;
        case RatingArchivePeriod.Month:
          return time.AddDays(1 - time.Day).Date;
      }
      throw new ArgumentException("period");
    }

    /// <summary>
    /// Floors to a multiple of steps units counted from tick zero, not from the start of the day or
    /// month. With Minute and steps 15 the result lands on a quarter hour, so 10:52 becomes 10:45.
    /// </summary>
    public static DateTime Round(this DateTime time, RatingArchivePeriod period, int steps)
    {
      if (steps <= 0)
      {
        throw new ArgumentException("steps");
      }

      switch (period)
      {
        case RatingArchivePeriod.Minute:
          return new DateTime(time.Ticks - (time.Ticks % (steps * 600000000L)));
        case RatingArchivePeriod.Hour:
          return new DateTime(time.Ticks - (time.Ticks % (steps * 36000000000)));
        case RatingArchivePeriod.Day:
          return new DateTime(time.Ticks - (time.Ticks % (steps * 864000000000)));
        case RatingArchivePeriod.Week:
        case RatingArchivePeriod.Month:
          throw new ArgumentException("Steps cannot be applyed to this time period type");
      }

      throw new ArgumentException("period");
    }
  }
}
