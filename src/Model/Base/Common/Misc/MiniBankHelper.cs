/*
 * Checks whether a user's current resources cover a cost, and opens the missing-gold-money popup
 * when they do not. Money, uranium, titanite and gold money each count. The popup receives the
 * shortfall, which is found by subtracting the current resources from a clone of the cost.
 */
using Assets.Model.Base.Gameplay.Common;

using Assets.Model.Base.Gameplay;

namespace Assets.Model.Base.Common.Misc
{
    internal static class MiniBankHelper
    {
        public static bool CheckAndOpen(Resources cost)
        {
            // Gets a user context just for this check; the using block disposes it once the result
            // is known.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                return CheckAndOpen(user, cost);
            }
        }

        public static bool CheckAndOpen(UserReadContext user, Resources cost)
        {
            var currentResources = user.Resources.Raw;
            var demandResources = cost.Clone();
            // The shortfall is worked out here for the popup and again inside
            // CheckIfEnoungResources, which decides the result.
            var missing = demandResources.Substract(currentResources);

            var result = CheckIfEnoungResources(user, cost);
            if (!result)
            {
                Assets.ViewModel.Base.AppViewModel.Popups.Open(Assets.ViewModel.Base.PopupType.MissingGoldMoneyPopup,
                    new Assets.ViewModel.Base.Popups.MissingGoldMoneyContext.State()
                    {
                        MissingResources = missing

                    });
            }
            return result;
        }

        /// <summary>
        /// Opens the popup without any check, passing the given cost itself as the missing amount
        /// along with the construction block count.
        /// </summary>
        public static void Open(Resources cost, int constructionBlocks = 0)
        {          
            Assets.ViewModel.Base.AppViewModel.Popups.Open(
                Assets.ViewModel.Base.PopupType.MissingGoldMoneyPopup,
                new Assets.ViewModel.Base.Popups.MissingGoldMoneyContext.State
                    {
                        MissingResources = cost,
                        ConstructionBlocks = constructionBlocks
                    });
        }

        public static bool CheckIfEnoungResources(UserReadContext user, Resources cost)
        {
            var currentResources = user.Resources.Raw;
            var demandResouces = cost.Clone();
            var missing = demandResouces.Substract(currentResources);
            // Enough only if all four shortfall values are zero or negative; one positive value
            // fails the check.
            return missing.Money <= 0 && missing.Uranium <= 0 && missing.Titanite <= 0 && missing.GoldMoney <= 0;
        }     
    }
}
