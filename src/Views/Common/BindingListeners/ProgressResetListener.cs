/*
 * Forces the target UIProgressBar to redraw on each reported change, if the target still exists.
 */
using Assets.Views.Common.BindingListeners;

namespace Assets.Views.Common.BindingListeners
{
    class ProgressResetListener : BaseBindingListener<UIProgressBar>
    {
        protected override void OnChange()
        {
            if (TargetObject)
                TargetObject.ForceUpdate();
        }
    }
}
