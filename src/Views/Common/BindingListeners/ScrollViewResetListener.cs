/*
 * Resets a ScrollView's position when the base listener reports a change, either instantly or on
 * the next frame. SubscribeMode narrows which widget events trigger it, while Both keeps the base
 * subscription. If no ScrollView is assigned, the nearest one among the parents is looked up at
 * start.
 */
using Assets.Views.Common.BindingListeners;
using UnityEngine;
using Assets.Views.Controls;

namespace Assets.Views.Common.BindingListeners
{
    public class ScrollViewResetListener : BaseBindingListener
    {
        public ScrollView ScrollView;
        public bool ResetInstantly;
        public WidgetReactions SubscribeMode = WidgetReactions.Both;

        protected override void OnStart()
        {
            if (!ScrollView)
                ScrollView = GetComponentInParent<ScrollView>();
        }

        protected override void OnChange()
        {
            if (!ScrollView)
                return;

            if (ResetInstantly)
                ScrollView.ResetPosition();
            else
                ScrollView.ResetOnNextFrame();
        }

        /// <summary>
        /// OnPositionChanged and OnSizeChanged each hook a single Widget event straight to OnChange
        /// in place of the base subscription.
        /// </summary>
        protected override void SubscribeWidget()
        {
            switch (SubscribeMode)
            {
                case WidgetReactions.Both:
                    base.SubscribeWidget();
                    break;
                case WidgetReactions.OnPositionChanged:
                    Widget.OnPositionChanged += OnChange;
                    break;
                case WidgetReactions.OnSizeChanged:
                    Widget.OnSizeChanged += OnChange;
                    break;
            }
        }

        public enum WidgetReactions
        {
            OnPositionChanged, OnSizeChanged, Both
        }
    }
}
