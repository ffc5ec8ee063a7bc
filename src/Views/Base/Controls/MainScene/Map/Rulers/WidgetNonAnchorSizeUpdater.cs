/*
 * Copies a parent widget's size onto a target widget, swapping width and height by default. It
 * keeps the two in step by listening to the parent's OnSizeChanged, and it also runs in edit mode.
 */
using Assets.Views.Base.Common.Misc;
using UnityEngine;
using Assets.Views.Common.Utils;

namespace Assets.Views.Base.Controls.MainScene.Map.Rulers
{
    [ExecuteInEditMode]
    public class WidgetNonAnchorSizeUpdater : MonoBehaviour
    {
        /// <summary>
        /// For Parent, the attribute names Unsubscribe to run before an edit and Start after it,
        /// which moves the subscription to the new parent.
        /// </summary>
        [ObservableProperty(EditedCallbackName = "Start", PreEditCallback = "Unsubscribe")]
        public UIWidget Parent;
        [ObservableProperty(EditedCallbackName = "UpdateTarget")]
        public UIWidget Target;
        public bool SwapHeightAndWidth = true;

        protected void Unsubscribe()
        {
            if (Parent != null)
                Parent.OnSizeChanged -= UpdateTarget;
        }

        protected void Start()
        {
            if (Parent != null)
                Parent.OnSizeChanged += UpdateTarget;
            UpdateTarget();
        }

        [ContextMenu("Update Target")]
        protected void UpdateTarget()
        {
            if (Target == null || Parent == null)
            {
                return;
            }

            // With swapping, a 100x20 parent gives a 20x100 target.
            Target.SetDimensions(SwapHeightAndWidth ? Parent.height : Parent.width, SwapHeightAndWidth ? Parent.width : Parent.height);
        }
    }

}
