/*
 * Draws a ruler of coordinate ticks along one axis of the global map scroll view and fades it in
 * while the map moves. SetController hooks the scroll controller's drag events. UpdateRuler is
 * public and is also called from SetController and, while the view is drag-moving, from Update. It
 * lays out pooled GlobalMapRulerItem ticks against the view's position and the current scale. Each
 * UpdateRuler shows the ruler and restarts a delayed hide unless a drag is in progress, and
 * DragFinished restarts that timer.
 */
using Assets.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;
using Assets.Views.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Controls.MainScene.Navigation;
using Assets.Views.NGUI.Controls.MainScene.Map;

namespace Assets.Views.Base.Controls.MainScene.Map.Rulers
{
    public class GlobalMapRulerController : MonoBehaviour
    {
        /// <summary>
        /// Number of tick slots placed before the left edge of the visible span; UpdateRuler shifts
        /// both tick positions and tick values by it.
        /// </summary>
        private const int ExtraItems = 2;
        public enum TargetProperty
        {
            X,
            Y
        }
        public float HideDelay = 3f;
        public UIWidget Container;
        public GameObject Template;
        /// <summary>
        /// Which axis of the scroll view's local position the ruler follows.
        /// </summary>
        public TargetProperty Type;
        /// <summary>
        /// A label is hidden when its tick centre is at or below this position, measured in the
        /// same local units as the ticks.
        /// </summary>
        public float LabelVisibilityOffset;
        public TweenAlpha Tween;
        private bool _dragging;
        private bool _visible;
        /// <summary>
        /// Last state passed to UpdateRuler, stored even when drawing is skipped, so SetController
        /// and Update redraw with it.
        /// </summary>
        private GlobalMapContext.GlobalMapStates _globalMapCurrentState;
        private GlobalMapScrollViewController _controller;

        /// <summary>
        /// Current zoom; one cell spans CellSize / _scale ruler pixels.
        /// </summary>
        private float _scale=1;
        /// <summary>
        /// Deactivated ticks kept for reuse by InstantiateItem.
        /// </summary>
        protected readonly System.Collections.Generic.List<GlobalMapRulerItem> _cache =
            new System.Collections.Generic.List<GlobalMapRulerItem>();

        /// <summary>
        /// Active ticks in screen order; tick i occupies slot i - ExtraItems.
        /// </summary>
        protected readonly System.Collections.Generic.List<GlobalMapRulerItem> _items =
            new System.Collections.Generic.List<GlobalMapRulerItem>();


        protected void Start()
        {
            // Starts transparent until the tween first plays.
            Container.alpha = 0;
        }

        protected void OnEnable()
        {
            SetController(MainSceneView.Modules.Map.Controller);
        }

        protected void OnDisable()
        {
            UnsubscribeController();
        }
        public void SetController(GlobalMapScrollViewController controller)
        {
            // Detaching from the previous controller first means handlers are never attached
            // twice, even when the same controller is passed again.
            UnsubscribeController();
            _controller = controller;
            SubscribeController();
            UpdateRuler(_globalMapCurrentState);
        }

        public void UpdateScale(float scale)
        {
            // Changes under 0.0001 are ignored. Otherwise every tick is resized here, but
            // positions are only recomputed on the next UpdateRuler.
            if (System.Math.Abs(scale - _scale) < 0.0001f)
            {
                return;
            }
            _scale = scale;
            foreach (GlobalMapRulerItem item in _items)
            {
                item.UpdateScale(_scale);
            }
        }
        public void UpdateRuler(GlobalMapContext.GlobalMapStates globalMapState)
        {
            _globalMapCurrentState = globalMapState;
            // StartCoroutine fails on an inactive object, so nothing is drawn or scheduled then.
            if (_controller == null || !gameObject.activeInHierarchy || !gameObject.activeSelf)
            {
                return;
            }
            Show();

            // Restarts the hide timer, so each update pushes the fade-out back by HideDelay.
            // During a drag no timer runs, and ScrollViewOnDragFinished starts one.
            StopCoroutine("DelayedHide");
            if (!_dragging)
            {
                StartCoroutine("DelayedHide");
            }
            float offset = 0f;
            switch (Type)
            {
                case TargetProperty.X:
                    offset = -_controller.View.transform.localPosition.x;
                    break;
                case TargetProperty.Y:
                    offset = -_controller.View.transform.localPosition.y;
                    break;
            }
            // The negated view position is the map coordinate at the container centre; subtracting
            // half the width gives the coordinate at its left edge.
            float left = offset/_scale - (Container.width / 2f);
            int cellSize =(int)(GlobalMapUtils.CellSize/_scale);
            // Example with cellSize 100 and left 250: coordinateOffsetPx is 50 and itemIndexOffset
            // is 0, so tick 2 sits at 0 - 50 - 50 = -100 and shows 2*step. C# remainder keeps the
            // sign of left.
            int coordinateOffsetPx = (int)left%(cellSize);
            // Minus ExtraItems matches the spare items placed before the visible span (the
            // i - ExtraItems below).
            int itemIndexOffset = (int)(left/(cellSize)) - ExtraItems;
            // Covers the container plus spare slots, e.g. width 500 and cellSize 100 gives 9
            // ticks.
            int itemsCount = Container.width/(cellSize) + 4;
            EnsureItemsCount(itemsCount);
            // In world map mode tick values count cells; otherwise each tick advances by CellSize
            // / MapTowerCellSize.
            var step = globalMapState == GlobalMapContext.GlobalMapStates.WorldMap
                ? 1
                : GlobalMapUtils.CellSize/GlobalMapUtils.MapTowerCellSize;
            for (int i = 0; i < _items.Count; i++)
            {
                GlobalMapRulerItem globalMapRulerItem = _items[i];
                float targetPos = (i - ExtraItems)*globalMapRulerItem.Width - coordinateOffsetPx - (globalMapRulerItem.Width/2f);
                globalMapRulerItem.transform.localPosition = new Vector2(targetPos, globalMapRulerItem.transform.localPosition.y);
                globalMapRulerItem.Value = (itemIndexOffset + i) * step;
                // Tick centre; its label shows only when the centre is strictly between
                // LabelVisibilityOffset and Container.width.
                float scaleProjection = targetPos + (globalMapRulerItem.Width/2f);
                globalMapRulerItem.LabelVisible = scaleProjection > LabelVisibilityOffset && scaleProjection < Container.width;
            }
        }

        private void ScrollViewOnDragFinished()
        {
            // Cleared before the activity check, so the next UpdateRuler schedules hiding again.
            _dragging = false;
            if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
            {
                return;
            }
            StopCoroutine("DelayedHide");
            StartCoroutine("DelayedHide");
        }

        private void ScrollViewOnDragStarted()
        {
            _dragging = true;
        }
        protected void Update()
        {
            // While the view is being drag-moved, the ruler is redrawn every frame with the last
            // known state.
            if (_controller && _controller.isViewDragMove)
                UpdateRuler(_globalMapCurrentState);
        }
        /// <summary>
        /// Trims surplus ticks from the end into the pool, then adds ticks, taking from the pool
        /// first.
        /// </summary>
        private void EnsureItemsCount(int count)
        {
            while (_items.Count > count)
            {
                RemoveItem(_items.Count-1);
            }
            while (_items.Count < count)
            {
                InstantiateItem();
            }
        }

        protected GlobalMapRulerItem InstantiateItem()
        {
            GlobalMapRulerItem component;
            if (_cache.Count == 0)
            {
                // Pool is empty, so Template is cloned as a child of this ruler.
                GameObject child = NGUITools.AddChild(gameObject, Template);
                component = child.GetComponent<GlobalMapRulerItem>();
            }
            else
            {
                // Reuses the most recently pooled tick and reactivates it.
                int index = _cache.Count - 1;
                component = _cache[index];
                _cache.RemoveAt(index);
                component.gameObject.SetActive(true);
            }
            // Pooled or new, a tick's width is synced to the current scale before use.
            component.UpdateScale(_scale);
            _items.Add(component);
            return component;
        }
        protected void RemoveItem(int index)
        {
            GlobalMapRulerItem globalMapRulerItem = _items[index];
            _items.RemoveAt(index);
            // Removed ticks are deactivated and pooled rather than destroyed.
            globalMapRulerItem.gameObject.SetActive(false);
            _cache.Add(globalMapRulerItem);
        }

        protected void RemoveItem(GlobalMapRulerItem item)
        {
            // Unity's bool conversion treats both null and destroyed components as false.
            if (!item)
            {
                return;
            }
            RemoveItem(_items.IndexOf(item));
        }

        private void Show()
        {
            // The guard keeps repeated calls from replaying the fade-in.
            if (_visible)
            {
                return;
            }
            _visible = true;
            Tween.PlayForward();
        }

        private void Hide()
        {
            if (!_visible)
            {
                return;
            }
            _visible = false;
            Tween.PlayReverse();
        }

        private System.Collections.IEnumerator DelayedHide()
        {
            // A negative HideDelay turns auto-hiding off.
            if (HideDelay < 0f)
            {
                yield break;
            }
            yield return new UnityEngine.WaitForSeconds(HideDelay);
            Hide();
            yield break;
        }
        protected void SubscribeController()
        {
            if (_controller == null)
            {
                return;
            }
            _controller.DragStarted += ScrollViewOnDragStarted;
            _controller.DragFinished += ScrollViewOnDragFinished;
        }
        protected void UnsubscribeController()
        {
            if (_controller == null)
            {
                return;
            }
            _controller.DragStarted -= ScrollViewOnDragStarted;
            _controller.DragFinished -= ScrollViewOnDragFinished;
        }
    }
}
