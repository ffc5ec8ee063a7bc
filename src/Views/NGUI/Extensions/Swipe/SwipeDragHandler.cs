using Assets.ViewModel.Base.Common.Navigation;
using Assets.Views.Common.Binding.Commands;
using UnityEngine;
using Assets.Views.Controls;

namespace Assets.Views.NGUI.Extensions.Swipe
{
    public class SwipeDragHandler: DragHandler
    {
        public SwipeController SwipeController;
        public bool SearchSwipeControllerInParent;

        protected virtual void Start()
        {
            if (SearchSwipeControllerInParent && SwipeController == null)
            {
                SwipeController = GetComponentInParent<SwipeController>();
            }
        }

        protected override void NotifyDragged(Vector2 delta)
        {
            if (SwipeController != null)
            {
                SwipeController.OnDrag(delta);
            }
            base.NotifyDragged(delta);
        }

        protected override void NotifyPressed(bool isPressed)
        {
            if (SwipeController != null)
            {
                SwipeController.OnPress(isPressed);
            }
            base.NotifyPressed(isPressed);
        }
    }
}
