/*
 * Compares a resource cost with the user's current resources and, when any checked resource falls
 * short, opens the missing-gold-money popup showing the difference. A second entry point opens the
 * same popup directly with a given amount and a construction-block count.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.ViewModel;
using Assets.ViewModel.Popups;
using JetBrains.Annotations;

using Assets.ViewModel.Base;
namespace Assets.Model.Common.Misc
{
    internal static class MiniBankHelper
    {
        /// <summary>
        /// Gets a user read context, runs the check, and disposes the context when the using block
        /// ends.
        /// </summary>
        public static bool CheckAndOpen([NotNull] Resources cost)
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                return CheckAndOpen(user, cost);
            }
        }

        public static bool CheckAndOpen([NotNull] UserReadContext user, [NotNull] Resources cost)
        {
            Resources cur = user.Resources.Raw;
            // The subtraction runs on a clone, so the cost object passed in by the caller is not
            // the one handed to Substract.
            Resources sub = cost.Clone();
            // Treated as cost minus current holdings. For example, a cost of 500 Money with 300 on
            // hand leaves 200, which is a shortfall.
            Resources resources = sub.Substract(cur);
            // Only Money, Uranium, Titanite and GoldMoney are checked. The cost counts as covered
            // when none of them is left above zero.
            bool done = resources.Money <= 0 && resources.Uranium <= 0 && resources.Titanite <= 0 && resources.GoldMoney <= 0;
            if (!done)
            {
                // The popup receives the whole difference, in which resources the user already
                // covers show as zero or negative.
                AppViewModel.Popups.Open(PopupType.MissingGoldMoneyPopup, new MissingGoldMoneyContext.State
                                                                              {
                                                                                  MissingResources = resources
                                                                              });
            }

            return done;
        }

        /// <summary>
        /// Opens the popup without any check, showing the given cost as the missing amount;
        /// constructionBlocks defaults to 0.
        /// </summary>
        public static void Open(Resources cost, int constructionBlocks = 0)
        {
            AppViewModel.Popups.Open(PopupType.MissingGoldMoneyPopup, new MissingGoldMoneyContext.State
                                                                          {
                                                                              MissingResources = cost,
                                                                              ConstructionBlocks = constructionBlocks
                                                                          });
        }
    }
}
