/*
 * Runs the target layout's Execute on each reported change, and skips it if the target is missing
 * or destroyed.
 */
using Assets.Views.Common.BindingListeners;
using Assets.Views.Controls.Layouts;

namespace Assets.Views.Common.BindingListeners
{
    public class LayoutResetListener : BaseBindingListener<BaseLayout>
    {
        protected override void OnChange()
        {
            if (TargetObject)
                TargetObject.Execute();
        }
    }
}
