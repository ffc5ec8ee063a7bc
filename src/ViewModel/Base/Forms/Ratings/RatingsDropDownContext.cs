/*
 * A dropdown whose index maps onto the rating periods in RatingsPeriodExtension.OrderedPeriods.
 * The generic Set and SetIndex overrides throw NotSupportedException, so callers must use the
 * RatingPeriod-based Set and SetPeriod, which keep the index and the period in step.
 */
using Assets.Dependencies.Utility;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Gameplay.Ratings;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Controls.DropDown;

namespace Assets.ViewModel.Base.Forms.Ratings
{
  public class RatingsDropDownContext : DropDownContext
  {
    public RatingPeriod SelectedPeriod
    {
      // The index reads straight from the ordered array. For example, Index 1 gives LastWeek.
      get { return RatingsPeriodExtension.OrderedPeriods[Index]; }
      set { Index = value.ToDropDownIndex(); }
    }

    public override void Set(SmartIEnumerable<string> dropDownItems, int index = 0, bool useLocalization = true, bool useIndexAsDefault = true, bool useEmptyItem = false, bool expanded = false)
    {
      throw new System.NotSupportedException("Use overload");
    }

    public override void SetIndex(int index)
    {
      throw new System.NotSupportedException("Use SetPeriod");
    }

    public void Set(RatingPeriod selected = RatingPeriod.ThisWeek, bool useLocalization = true)
    {
      // The items are the localization keys in OrderedPeriodStrings, and the selected period is
      // converted to its position in that list. The default ThisWeek gives index 0.
      base.Set(RatingsPeriodExtension.OrderedPeriodStrings, selected.ToDropDownIndex(), useLocalization, true);
    }

    public void SetPeriod(RatingPeriod period)
    {
      base.SetIndex(period.ToDropDownIndex());
    }
  }
}
