using Assets.Model.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BlackMarket;

namespace Assets.ViewModel.Base.Forms.MyItems
{
    /// <summary>
    /// Base of an owned-items tab that groups several categories; it refills its lists from the
    /// user's shop items whenever they change.
    /// </summary>
    public abstract class MyItemsBaseTabContext : MultiTabContext<Categories>
    {
        protected MyItemsBaseTabContext(params GroupLink[] links) : base(links)
        {
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            FillData(user);
        }

        protected abstract void FillData(UserReadContext user);
    }
}
