/*
 * Fixes the display order of rating periods and their localization keys. The two arrays are
 * parallel, so entry i of each describes the same period.
 */
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Gameplay.Ratings;

namespace Assets.ViewModel.Base.Forms.Ratings
{
  public static class RatingsPeriodExtension
  {
    public static readonly RatingPeriod[] OrderedPeriods =
    {RatingPeriod.ThisWeek, RatingPeriod.LastWeek, RatingPeriod.AllTime};

    public static readonly string[] OrderedPeriodStrings =
    {
      "controls-ratings-thisWeekPeriod",
      "controls-ratings-lastWeekPeriod",
      "controls-ratings-allTimePeriod"
    };

    /// <summary>
    /// Finds a period's position by linear search, for example AllTime gives 2. A period missing
    /// from OrderedPeriods throws InvalidOperationException.
    /// </summary>
    public static int ToDropDownIndex(this RatingPeriod period)
    {
      for (int index = 0; index < OrderedPeriods.Length; index++)
      {
        if (OrderedPeriods[index] == period)
        {
          return index;
        }
      }
      throw new System.InvalidOperationException("Wrong order of periods");
    }
  }
}
