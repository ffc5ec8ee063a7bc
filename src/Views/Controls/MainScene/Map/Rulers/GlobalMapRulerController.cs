/*
 * Draws a horizontal or vertical ruler strip that follows a GlobalMapScrollViewController. Move
 * and drag events from the controller trigger redraws. Each redraw sizes a pool of items to fill
 * the container with spares on both sides, positions them, and labels each with a coordinate
 * value. The ruler fades in on every update and fades out HideDelay seconds after the last one,
 * with no fade-out while dragging. OnEnable attaches it to the map view's Controller and OnDisable
 * detaches it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Map.Rulers;
using Assets.Views.Controls.MainScene.Navigation;
using UnityEngine;
using Assets.Views.Base.Controls.MainScene.Map.Rulers;

namespace Assets.Views.Controls.MainScene.Map.Rulers
{
    public class GlobalMapRulerController : MonoBehaviour
    {
        public enum TargetProperty { X, Y }
        /// <summary>
        /// Items kept beyond each edge of the container, so the strip shows no gaps while
        /// scrolling.
        /// </summary>
        private const int ExtraItems = 2;
        
        /// <summary>
        /// A negative value keeps the ruler visible, because DelayedHide then exits at once.
        /// </summary>
        public float HideDelay = 3;
        public UIWidget Container;
        public GameObject Template;
        public TargetProperty Type;
        /// <summary>
        /// An item's label shows only when the item's center lies beyond this offset and inside the
        /// container width.
        /// </summary>
        public float LabelVisibilityOffset;

        /// <summary>
        /// _cache holds deactivated items for reuse; _items holds the active ones in position
        /// order.
        /// </summary>
        protected readonly List<GlobalMapRulerItem> _cache = new List<GlobalMapRulerItem>();
        protected readonly List<GlobalMapRulerItem> _items = new List<GlobalMapRulerItem>();
        public TweenAlpha Tween;
        private float _scale = 1;
        private bool _dragging, _visible;
        
        /// <summary>
        /// Stored so that move events can redraw with the last state passed to UpdateRuler.
        /// </summary>
        private GlobalMapContext.GlobalMapStates _globalMapCurrentState;
        private GlobalMapScrollViewController _controller;

        protected void Start()
        {
            Container.alpha = 0;
        }

        protected void OnEnable()
        {
            // Needs the map view to be registered in MainSceneView.Modules.Map before this object
            // is enabled.
            SetController(MainSceneView.Modules.Map.Controller);
        }

        protected void OnDisable()
        {
            UnsubscribeController();
        }

        /// <summary>
        /// Detaches from the previous controller first, so events are not subscribed twice, then
        /// redraws with the stored state.
        /// </summary>
        public void SetController(GlobalMapScrollViewController controller)
        {
            UnsubscribeController();
            
            _controller = controller;
            SubscribeController();

            UpdateRuler(_globalMapCurrentState);
        }
        
        /// <summary>
        /// Changes smaller than 0.0001 are ignored. Pooled items receive the scale later, when
        /// InstantiateItem reuses them.
        /// </summary>
        public void UpdateScale(float scale)
        {
            if (Math.Abs(scale - _scale) < 0.0001f) return;
            
            _scale = scale;
            foreach (var item in _items)
                item.UpdateScale(_scale);
        }

        public void UpdateRuler(GlobalMapContext.GlobalMapStates globalMapState)
        {
            _globalMapCurrentState = globalMapState;
            // The state is stored even when nothing can be drawn yet, so a later SetController
            // redraws correctly.
            if (_controller == null)
                return;

            if (!gameObject.activeInHierarchy || !gameObject.activeSelf)
                return;

            Show();
            // Each update restarts the hide timer. During a drag no timer runs until
            // ScrollViewOnDragFinished starts one.
            StopCoroutine("DelayedHide");
            if (!_dragging) StartCoroutine("DelayedHide");

            var offset = 0f;
            switch (Type)
            {
                case TargetProperty.X: offset = -_controller.View.transform.localPosition.x; break;
                case TargetProperty.Y: offset = -_controller.View.transform.localPosition.y; break;
            }
            // Example with scale 1, Container.width 600 and the view's local x at -1000: offset is
            // 1000, left is 700, itemWidth is 300, coordinateOffsetPx is 700 % 300 = 100,
            // itemIndexOffset is 700 / 300 - 2 = 0 and itemsCount is 600 / 300 + 4 = 6.
            var left = offset / _scale - Container.width / 2f;

            var itemWidth = (int) (300f / _scale); // for X - width, for Y - height
            var coordinateOffsetPx = (int) left % itemWidth;
            var itemIndexOffset = (int) (left / itemWidth) - ExtraItems;
            var itemsCount = Container.width / itemWidth + (ExtraItems * 2);
            EnsureItemsCount(itemsCount);

            //num districts for mode "Barracks and actual Region" = 1, num in whole region = 30
            int textDerivative = globalMapState == GlobalMapContext.GlobalMapStates.Barracks ? 1 : 30;

            for (var i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                // Item i is placed i - 2 item widths from local zero, shifted back by the
                // remainder and by half a width, so the first two items lie before the visible
                // edge.
                var targetPos = (i - ExtraItems) * item.Width - coordinateOffsetPx - item.Width / 2f;
                item.transform.localPosition = new Vector2(targetPos, item.transform.localPosition.y);

                // In the example above, item i shows i times textDerivative, so a Barracks ruler
                // counts 0, 1, 2 and others count 0, 30, 60.
                item.Value = (itemIndexOffset + i) * textDerivative;

                var scaleProjection = targetPos + item.Width / 2f;
                item.LabelVisible = scaleProjection > LabelVisibilityOffset && scaleProjection < Container.width;
            }
        }

        private void ScrollViewOnDragFinished()
        {
            _dragging = false;
            if (!gameObject.activeSelf || !gameObject.activeInHierarchy) return;
            
            StopCoroutine("DelayedHide");
            StartCoroutine("DelayedHide");
        }

        private void ScrollViewOnDragStarted()
        {
            _dragging = true;
        }

        private void ScrollViewOnRelativeMove(Vector3 offset)
        {
            UpdateRuler(_globalMapCurrentState);
        }

        /// <summary>
        /// Items are removed and added only at the end, so the surviving items keep their indices
        /// and positions.
        /// </summary>
        private void EnsureItemsCount(int count)
        {
            while (_items.Count > count) RemoveItem(_items.Count - 1);
            while (_items.Count < count) InstantiateItem();
        }

        /// <summary>
        /// Reuses the last pooled item when one exists and clones Template only when the pool is
        /// empty. Either way the item gets the current scale.
        /// </summary>
        protected GlobalMapRulerItem InstantiateItem()
        {
            GlobalMapRulerItem item;
            if (_cache.Count == 0)
            {
                var go = NGUITools.AddChild(gameObject, Template);
                item = go.GetComponent<GlobalMapRulerItem>();
            }
            else
            {
                var index = _cache.Count - 1;
                item = _cache[index];
                _cache.RemoveAt(index);
                item.gameObject.SetActive(true);
            }
            item.UpdateScale(_scale);
            _items.Add(item);
            return item;
        }

        /// <summary>
        /// Items are deactivated and pooled rather than destroyed, so InstantiateItem can reuse
        /// them.
        /// </summary>
        protected void RemoveItem(int index)
        {
            var item = _items[index];
            _items.RemoveAt(index);

            item.gameObject.SetActive(false);
            _cache.Add(item);
        }

        protected void RemoveItem(GlobalMapRulerItem item)
        {
            // Unity's null check also skips items whose GameObject was destroyed.
            if (!item) return;
            RemoveItem(_items.IndexOf(item));
        }
      
        #region Animations

        private void Show()
        {
            // _visible stops the tween from replaying in a direction it already played.
            if (_visible) return;
            _visible = true;
            Tween.PlayForward();
        }

        private void Hide()
        {
            if (!_visible) return;
            _visible = false;
            Tween.PlayReverse();
        }

        private IEnumerator DelayedHide()
        {
            if (HideDelay < 0) yield break;
            
            yield return new WaitForSeconds(HideDelay);
            Hide();
        }

        #endregion

        #region ScrollView events

        protected void SubscribeController()
        {
            if (_controller == null) return;
            _controller.View.OnRelativeMove += ScrollViewOnRelativeMove;
            _controller.DragStarted += ScrollViewOnDragStarted;
            _controller.DragFinished += ScrollViewOnDragFinished;
        }

        protected void UnsubscribeController()
        {
            if (_controller == null) return;
            _controller.View.OnRelativeMove -= ScrollViewOnRelativeMove;
            _controller.DragStarted -= ScrollViewOnDragStarted;
            _controller.DragFinished -= ScrollViewOnDragFinished;
        }
        #endregion
    }
}
