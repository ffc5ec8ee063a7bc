using UnityEngine;

namespace Assets.Views.Controls.Layouts.Virtual.LayoutEngines
{
    /// <summary>
    /// Stacks the window's controls in a column, the first at the top (or at the bottom for
    /// BottomToTop), from the container's bottom-left origin.
    /// </summary>
    public class VerticalVirtualLayout<T> : LayoutBase<T> where T : class
    {
        protected override void Reposition()
        {
            var filled = Filled();
            Height = Provider.FitContainerToPanel ? Mathf.Max(filled, DesiredHeight) : filled;
            var y = FillType == ControlsFillType.TopToBottom ? Height : 0f;
            foreach (var control in Controls)
            {
                var h = Provider.GetControlSize(control).y;
                if (FillType == ControlsFillType.TopToBottom)
                    y -= h;
                Provider.SetControlPosition(control, new Vector3(0, y, 0));
                if (FillType == ControlsFillType.BottomToTop)
                    y += h;
            }
        }

        /// <summary>
        /// Top to bottom, later items come into view as the content moves up; bottom to top, as it
        /// moves down.
        /// </summary>
        public override bool IsOffsetFromStartToEnd(Vector3 offset)
        {
            return FillType == ControlsFillType.TopToBottom ? offset.y > 0 : offset.y < 0;
        }
    }
}
