/*
 * Forwards drag and press events from a DragHandler to a SwipeController. This is the assigned
 * controller or, when SearchSwipeControllerInParent is set and none is assigned, the first one
 * found up the hierarchy at Start. The base handler still receives every event after the
 * controller.
 */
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

        protected override void OnDrag(Vector2 delta)
        {
            // Without a controller, the object behaves as a plain DragHandler.
            if (SwipeController != null)
            {
                SwipeController.OnDrag(delta);
            }
            base.OnDrag(delta);
        }

        protected override void OnPress(bool isPressed)
        {
            if (SwipeController != null)
            {
                SwipeController.OnPress(isPressed);
            }
            base.OnPress(isPressed);
        }
    }
}
