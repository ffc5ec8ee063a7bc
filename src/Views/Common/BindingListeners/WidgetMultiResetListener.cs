/*
 * Re-anchors every rect in TargetRects on each reported change.
 */
using Assets.Views.Common.BindingListeners;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Views.Common.BindingListeners
{
    public class WidgetMultiResetListener : BaseBindingListener
    {
        public List<UIRect> TargetRects;

        protected override void OnChange()
        {
            if(TargetRects == null)
                return;

            // Null or destroyed entries are skipped through Unity's bool conversion, and a null
            // list does nothing.
            foreach (var rect in TargetRects.Where(rect => rect))
            {
                rect.ResetAndUpdateAnchors();
            }
        }
    }
}
