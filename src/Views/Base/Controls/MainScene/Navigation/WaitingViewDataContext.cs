/*
 * Sets its context to the app's waiting view model during Awake, once the base Awake has run.
 */
using Assets.ViewModel.Base;
using Assets.Views.Base.Common;
using Assets.Views.Common;
using Assets.ViewModel;

namespace Assets.Views.Base.Controls.MainScene.Navigation
{
    public class WaitingViewDataContext : BaseView
    {
        protected override void Awake()
        {
            base.Awake();
            Context = AppViewModel.WaitingView;
        }
    }
}
