/*
 * Shows a black-market daily-reset item as a trophy entry: after the base sets its parameters, the
 * first trophy context built from BaseItem and Count fills ItemContext.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.BlackMarket.MiscItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Forms.Questinfo;

namespace Assets.ViewModel.Base.Forms.DailyQuests
{
    public class ResetDailyItemContext : BlackMarketResetDailyItemContext
    {
        public readonly TrophyItemRegularContext ItemContext = new TrophyItemRegularContext();

        protected override void SetParameters(UserReadContext user)
        {
            base.SetParameters(user);
            // When the helper yields no contexts, FirstOrDefault passes null on to ItemContext.
            var trophiesContext = TrophiesHelper.GetTrophiesContexts(BaseItem, user, Count).FirstOrDefault();
            ItemContext.Set(user, trophiesContext);
        }

        public void SetIsLast(bool isLast)
        {
            IsLastInList.Set(isLast);
        }
    }
}
