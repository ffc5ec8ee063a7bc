/*
 * Works out how many units the given resources can pay for at the given unit price. Each resource
 * with a positive price allows held divided by price units, with the fraction dropped by the int
 * cast, and the smallest of these counts is the answer.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay.Common;

namespace Assets.ViewModel.Forms.UnitInfo
{
  public static class UnitBuyingQuantityHelper
  {
    public static int CaltulateAvalaibelQuantity(Resources resources, Resources price)
    {
      var result = new List<int>();
      if (price.GoldMoney > 0)
        result.Add((int)(resources.GoldMoney / price.GoldMoney));
      if (price.Money > 0)
        result.Add((int)(resources.Money / price.Money));
      if (price.Titanite > 0)
        result.Add((int)(resources.Titanite / price.Titanite));
      if (price.Uranium > 0)
        result.Add((int)(resources.Uranium / price.Uranium));
      if (price.Biochips > 0)
        result.Add((int)(resources.Biochips / price.Biochips));
      if (price.BlackCrystals > 0)
        result.Add((int)(resources.BlackCrystals / price.BlackCrystals));

      // Example: gold 10 and money 100 against a price of gold 3 and money 20 give [3, 5], so 3. A
      // price with no positive field gives 0.
      return result.Count == 0 ? 0 : result.Min();
    }
  }
}
