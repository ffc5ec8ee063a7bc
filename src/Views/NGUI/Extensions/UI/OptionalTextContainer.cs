/*
 * Lays out a text and a list of optional widgets one after another, horizontally or vertically,
 * inside this object's widget. Process runs again whenever the text or any optional widget reports
 * a size change. If the text's size plus every optional widget and its gap exceeds the container,
 * the text shrinks to the remaining space and switches to clamped content with an ellipsis;
 * otherwise it may resize freely. Positions are then recomputed from the container's pivot and
 * floored to whole units, in edit mode as well as in play.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Common.Utils;
using Assets.Views.NGUI.Extensions.UI.Text;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.UI
{
    [RequireComponent(typeof(UIWidget))]
    [ExecuteInEditMode]
    public class OptionalTextContainer : MonoBehaviour
    {
        public enum ControlLayoutType
        {
            Vertical,
            Horizontal,
        }

        /// <summary>
        /// The attribute names Process as the callback for edits to each of these fields.
        /// </summary>
        [ObservableProperty(EditedCallbackName = "Process")]
        public ControlLayoutType LayoutType;

        [ObservableProperty(EditedCallbackName = "Process")]
        public UIText LimitedText;
        [ObservableProperty(EditedCallbackName = "Process")]
        public List<UIWidget> Optional;
        [ObservableProperty(EditedCallbackName = "Process")]
        public int Gap;

        private UIWidget _widget;
        public UIWidget Widget
        {
            // Looked up on first access and cached after that.
            get { return _widget ?? (_widget = GetComponent<UIWidget>()); }
        }

        public void OnEnable()
        {
            if (LimitedText == null)
            {
                // A missing text throws here, while Process and OnDisable just return.
                throw new NullReferenceException("LimitedContainer == null");
            }

            LimitedText.OnSizeChanged += Process;

            if (Optional == null)
            {
                return;
            }

            foreach (var widget in Optional)
            {
                // Subscribes the widgets in the list as it is now; OnDisable unsubscribes the list
                // as it is then.
                widget.OnSizeChanged += Process;
            }
        }

        public void OnDisable()
        {
            if (LimitedText == null)
            {
                return;
            }

            LimitedText.OnSizeChanged -= Process;

            if (Optional == null)
            {
                return;
            }

            foreach (var widget in Optional)
            {
                widget.OnSizeChanged -= Process;
            }
        }

        private void Process()
        {
            if (LimitedText == null)
            {
                return;
            }

            var size = LayoutType == ControlLayoutType.Horizontal ? LimitedText.width : LimitedText.height;
            if (Optional == null)
            {
                return;
            }

            int optionsSize = 0;
            foreach (var widget in Optional)
            {
                // Every optional widget adds one Gap, which also covers the space between the text
                // and the first optional widget.
                optionsSize += (LayoutType == ControlLayoutType.Horizontal ? widget.width : widget.height) + Gap;
            }

            UIText.Overflow textOverflowSetting;
            bool ellipsis;

            var available = LayoutType == ControlLayoutType.Horizontal ? Widget.width : Widget.height;
            // For example, horizontally: a container 300 wide, a text 250 wide, and two optional
            // widgets 40 wide with a Gap of 5 give 90; 340 is more than 300, so the text becomes
            // 210 wide and is clamped with an ellipsis. With a 200-wide text the total of 290 fits
            // and the text may resize freely.
            if ((size + optionsSize) > available)
            {
                if (LayoutType == ControlLayoutType.Horizontal)
                {
                    LimitedText.width = Widget.width - optionsSize;
                }
                else
                {
                    LimitedText.height = Widget.height - optionsSize;
                }
                textOverflowSetting = UIText.Overflow.ClampContent;
                ellipsis = true;
            }
            else
            {
                textOverflowSetting = UIText.Overflow.ResizeFreely;
                ellipsis = false;
            }

            // Positions use the size just assigned, before the overflow mode changes.
            Reposition();

            LimitedText.overflowMethod = textOverflowSetting;
            LimitedText.IsEllipsis = ellipsis;
        }

        private void Reposition()
        {
            if (LayoutType == ControlLayoutType.Horizontal)
            {
                HorizontalReposition();
            }
            else
            {
                VerticalReposition();
            }
        }

        private void HorizontalReposition()
        {
            var root = NGUIMath.GetPivotOffset(Widget.pivot);

            if (LimitedText == null)
            {
                return;
            }

            // NGUIMath.GetPivotOffset gives the pivot as fractions of the size, so this is the
            // container's left edge relative to its pivot: a width of 300 with a center pivot
            // starts at -150.
            float x = -Widget.width * root.x;
            LimitedText.transform.localPosition = new Vector3(Mathf.Floor(x), Mathf.Floor(0));

            if (Optional == null)
            {
                return;
            }

            // In the example, the first optional widget goes at -150 + 210 + 5 = 65 and the next
            // at 65 + 40 + 5 = 110.
            x += LimitedText.width + Gap;
            foreach (var widget in Optional)
            {
                widget.transform.localPosition = new Vector3(Mathf.Floor(x), Mathf.Floor(0));
                x += widget.width + Gap;
            }
        }

        private void VerticalReposition()
        {
            var root = NGUIMath.GetPivotOffset(Widget.pivot);

            if (LimitedText == null)
            {
                return;
            }

            // The cursor starts at the container height times its vertical pivot fraction and
            // moves down by each element's height plus Gap.
            float y = Widget.height * root.y;
            var optRoot = NGUIMath.GetPivotOffset(LimitedText.pivot);
            var optSize = LimitedText.localSize;
            // The x offset is the child's width times the difference between its own and the
            // container's horizontal pivot fractions, so matching pivots give 0.
            var x = optSize.x*optRoot.x - optSize.x*root.x;
            LimitedText.transform.localPosition = new Vector3(Mathf.Floor(x),
                Mathf.Floor(-optSize.y * optRoot.y + y));

            if (Optional == null)
            {
                return;
            }

            y -= LimitedText.height + Gap;

            foreach (var widget in Optional)
            {
                var wfRoot = NGUIMath.GetPivotOffset(widget.pivot);
                var wfSize = widget.localSize;
                x = wfSize.x*wfRoot.x - wfSize.x*root.x;

                // The child's height times its own vertical pivot fraction is subtracted from the
                // cursor to place its transform.
                widget.transform.localPosition = new Vector3(Mathf.Floor(x), Mathf.Floor(-wfSize.y * wfRoot.y + y));
                y -= widget.height + Gap;
            }
        }
    }
}
