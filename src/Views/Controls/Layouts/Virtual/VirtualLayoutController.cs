/*
 * Keeps a vertically virtualized list of pooled UIWidget rows inside a ScrollView, so only the
 * rows the layout engine asks for exist as live objects. The layout built by InitLayout calls back
 * through the IControlProvider methods to create rows for data indices, recycle them, and read or
 * write their corner positions. UpdateLayout must run after Awake; it sets the item count and
 * starts a layout at a chosen index. Each later non-zero scroll move goes to
 * Layout.OnContentMoved, whose returned diff shifts this object. The container height then follows
 * Layout.Height. New rows are instantiated from Template with an ItemDataContext and a
 * LaoyutItemCache, which reports their size changes back to the layout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Common.Binding.Collections;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Common.Utils;
using Assets.Views.Controls.Layouts.Virtual.LayoutEngines;
using UnityEngine;

namespace Assets.Views.Controls.Layouts.Virtual
{
	[AddComponentMenu("Braredex/UI/Layouts/Virtual Layout Controller")]
	public class VirtualLayoutController : MonoBehaviour, IControlProvider<UIWidget>
	{
		public enum ControlsLayoutType { Vertical }

		public enum ControlsLayoutPivot
		{
			Top,
			Bottom
		}

		public enum ControlsHorizontalAnchors
		{
			FitToParent
		}

		public bool SwitchPivotIfContentNotFit;
		public bool AlwaysFitContainerToPanel;
		public ScrollView ScrollView;
		
		public ControlsLayoutType LayoutType;

		public ControlsFillType LayoutDirection;
		public ControlsLayoutPivot LayoutPivot;
		public ControlsHorizontalAnchors HorizontalAnchors;

        public int AmountOfExtraItems = 2;
        public UIRect.AnchorUpdate AnchorUpdate = UIRect.AnchorUpdate.OnUpdate;

        [HideInInspector]
		public event Action<int> OnLastIndexReached;
		public event Action OnFirstIndexChanged;
		public event Action<Vector3> OnMoved;
		
		public GameObject Template;
		public Vector2 Gap;

		private ScrollView _scrollView;
		private UIWidget _container;
		private readonly List<UIWidget> _controlsPool = new List<UIWidget>();
        private readonly Dictionary<UIWidget, LaoyutItemCache> _widgetSubscribers = new Dictionary<UIWidget, LaoyutItemCache>();
		/// <summary>
		/// Set by UpdateLayout for a non-empty list and cleared by the first non-zero scroll move,
		/// so pivot switching only reacts to size changes made before the user scrolls.
		/// </summary>
		private bool _acceptContainerSizeChanges;

		/// <summary>
		/// Item count from the last UpdateLayout; AddControl and GetIsLastIndex check indices
		/// against it.
		/// </summary>
		private int _count;

		/// <summary>
		/// Returns null for indices outside 0.._count-1, so with _count 5, index 5 gives null.
		/// Otherwise it takes a pooled or new widget, names it after its index (for example "7")
		/// and binds that index's data.
		/// </summary>
		UIWidget IControlProvider<UIWidget>.AddControl(int index)
		{
			if (index < 0 || index >= _count)
			{
				return null;
			}

			var freeGameObject = GetFreeGameObject();
			freeGameObject.transform.localScale = Vector3.one;
			freeGameObject.gameObject.name = index.ToString(CultureInfo.InvariantCulture);
			
			SetItemContext(freeGameObject, index);

			return freeGameObject;
		}

	    void IControlProvider<UIWidget>.RemoveControl(UIWidget control)
		{
			FreeGameObject(control);
		}

	    bool IControlProvider<UIWidget>.IsControlVisible(UIWidget control)
		{
			return _scrollView.panel.IsVisible(control);
		}

	    /// <summary>
	    /// Adds Gap to each axis, so a 200x40 row with Gap (0,4) takes 200x44 and the layout leaves
	    /// 4 units between rows.
	    /// </summary>
	    Vector2 IControlProvider<UIWidget>.GetControlSize(UIWidget item)
		{
			return new Vector2(item.localSize.x + Gap.x, item.localSize.y + Gap.y);
		}

	    /// <summary>
	    /// Converts the pivot-based local position to the widget's bottom-left corner. A 200x40
	    /// widget with pivotOffset (0.5,0.5) at (100,20) reports (0,0). SetControlPosition does the
	    /// inverse, so reading and writing a position back leaves the widget unmoved.
	    /// </summary>
	    Vector3 IControlProvider<UIWidget>.GetControlPosition(UIWidget item)
		{
			Vector2 pivotOffset = item.pivotOffset;

			Vector3 localPosition = item.transform.localPosition;
			return new Vector3(
				localPosition.x - item.localSize.x * pivotOffset.x,
				localPosition.y - item.localSize.y * pivotOffset.y,
				localPosition.z
				);
		}

        void IControlProvider<UIWidget>.SetControlPosition(UIWidget item, Vector3 pos)
		{
		    Vector2 pivotOffset = item.pivotOffset;
			var endPosition = new Vector3(
				pos.x + item.localSize.x*pivotOffset.x,
				pos.y + item.localSize.y*pivotOffset.y,
				pos.z);

			item.transform.localPosition = endPosition;
		}

	    Vector2 IControlProvider<UIWidget>.GetControlPivotOffset(UIWidget item)
	    {
	        return item.pivotOffset;
	    }
		/// <summary>
		/// A negative inspector value is clamped to 0 and written back to the field.
		/// </summary>
		int IControlProvider<UIWidget>.GetAmountOfExtraItems()
		{
			if (AmountOfExtraItems < 0)
			{
				AmountOfExtraItems = 0;
			}

			return AmountOfExtraItems;
		}

	    /// <summary>
	    /// Maps a data index to its context; if it is unset or returns null, the row keeps whatever
	    /// context it had.
	    /// </summary>
	    public Func<int, IContext> DataProvider { get; set; }

		private LayoutBase<UIWidget> _layout;
		/// <summary>
		/// Moves this content object itself, not the ScrollView; scroll handling adds the layout's
		/// compensating diff here.
		/// </summary>
		private UnityEngine.Vector3 ScrollPosition
		{
			get { return gameObject.transform.localPosition; }
			set { gameObject.transform.localPosition = value; }
		}

		/// <summary>
		/// Created lazily on first access; InitLayout returns null for any LayoutType other than
		/// Vertical.
		/// </summary>
		protected LayoutBase<UIWidget> Layout
		{
			get { return _layout ?? (_layout = InitLayout()); }
		}

		/// <summary>
		/// Forces the container pivot to BottomLeft and takes the ScrollView from the field or else
		/// from the parent, throwing if either is missing. The content pivot follows LayoutPivot;
		/// any other pivot value returns before the events below are subscribed.
		/// </summary>
		protected virtual void Awake()
		{
			_container = GetComponent<UIWidget>();
			if (_container == null)
			{
				throw new InvalidOperationException("Cannot find UIWidget");
			}

			_container.pivot = UIWidget.Pivot.BottomLeft;

			_scrollView = ScrollView ?? transform.parent.GetComponent<ScrollView>();
			if (_scrollView == null)
			{
				throw new InvalidOperationException("Cannot find ScrollView Component");
			}
			switch (LayoutPivot)
			{
				case ControlsLayoutPivot.Top:
					_scrollView.contentPivot = UIWidget.Pivot.TopLeft;
					break;
				case ControlsLayoutPivot.Bottom:
					_scrollView.contentPivot = UIWidget.Pivot.BottomLeft;
					break;
				default:
					return;
			}

			_container.OnSizeChanged += ProcessPivotPosition;
			_scrollView.OnRelativeMove += ScrollViewOnOnRelativeMove;
		}

		/// <summary>
		/// Undoes the Awake subscriptions, then destroys the pooled rows.
		/// </summary>
		protected virtual void OnDestroy()
		{
			if (_scrollView != null)
			{
				_scrollView.OnRelativeMove -= ScrollViewOnOnRelativeMove;
			}

			if (_container != null)
			{
				_container.OnSizeChanged -= ProcessPivotPosition;
			}

			PurgePool();
		}

		/// <summary>
		/// Does nothing before Awake has found a ScrollView. For count 0 it clears the layout and
		/// shrinks the container; otherwise it sizes the layout to the panel's view, starts it at
		/// scrollToIndex, resizes the container and resets the scroll position.
		/// </summary>
		public void UpdateLayout(int count, int scrollToIndex)
		{
			if ( _scrollView == null )
			{
				return;
			}
            // Stored before any Layout call, because the layout's AddControl calls check indices
            // against _count.
            _count = count;
			if (count == 0)
			{
				Layout.Clear();

				UpdateContainerSize();
			}
			else
			{	
                _acceptContainerSizeChanges = true;

				// Refreshes the panel before reading its view size, which becomes the layout's
				// desired width and height.
				_scrollView.panel.Update();
				var size = _scrollView.panel.GetViewSize();

				Layout.DesiredWidth = size.x;
				Layout.DesiredHeight = size.y;
				Layout.FillType = LayoutDirection;

				Layout.StartLayout(scrollToIndex);

				UpdateContainerSize();

				_scrollView.ResetPosition();
			}
		}

		/// <summary>
		/// Runs on container size changes, but only for a Bottom pivot with
		/// SwitchPivotIfContentNotFit set and before the first scroll. A zero height is ignored.
		/// With panel height 600, a 400-high container gets a TopLeft content pivot and a 900-high
		/// one gets BottomLeft, and the view is reset each time.
		/// </summary>
		protected virtual void ProcessPivotPosition()
		{
			if ( LayoutPivot != ControlsLayoutPivot.Bottom || !SwitchPivotIfContentNotFit || !_acceptContainerSizeChanges )
			{
				return;
			}

			if ( _scrollView.panel == null )
			{
				return;
			}

			if (_container.height != 0)
			{
				if (_container.height <= _scrollView.panel.height)
				{
					_scrollView.contentPivot = UIWidget.Pivot.TopLeft;

					_scrollView.ResetPosition();
				}
				else
				{
					_scrollView.contentPivot = UIWidget.Pivot.BottomLeft;

					_scrollView.ResetPosition();
				}
			}
		}

		/// <summary>
		/// Returns 0 until the layout has been created.
		/// </summary>
		public int GetFirstIndex()
		{
			return _layout == null ? 0 : _layout.IndexStart;
		}

		/// <summary>
		/// Searches every registered widget, pooled ones included, and returns the first whose
		/// context index equals dataIndex, or null if none does.
		/// </summary>
		public UIWidget LayoutItemByDataIndex(int dataIndex)
		{
            var val = _widgetSubscribers.FirstOrDefault(k => k.Value.Context.Index==dataIndex);
            return val.Key;
		}

	    /// <summary>
	    /// The dictionary lookup throws if the widget was not registered by GetFreeGameObject. The
	    /// context is set before the index.
	    /// </summary>
	    private void SetItemContext(UIWidget instance, int index)
		{

            if (instance == null || DataProvider == null)
            {
                return;
            }

            var context = DataProvider(index);
            if (context == null)
            {
                return;
            }

            var cacheEntry = _widgetSubscribers[instance];
            cacheEntry.Context.SetContext(context, true);
            cacheEntry.Context.SetIndex(index);
		}

		public bool FitContainerToPanel
		{
			get { return AlwaysFitContainerToPanel; }
		}

		/// <summary>
		/// Adds the offset to the raw local position, with no pivot conversion.
		/// </summary>
		public void SetControlPositionOffset(UIWidget control, Vector3 offset)
		{
			var finPos = control.transform.localPosition + offset;

			control.transform.localPosition = new Vector3(finPos.x, finPos.y, finPos.z);
		}

		/// <summary>
		/// Ignored while this component or its object is inactive, and for a zero offset. Any other
		/// move stops pivot switching and raises OnMoved. During a constrained drag, or the
		/// momentum after one, reaching the edge in the move's direction raises OnLastIndexReached
		/// and returns without moving the layout.
		/// </summary>
		private void ScrollViewOnOnRelativeMove(Vector3 offset)
		{
			if (!enabled || gameObject == null || !gameObject.activeSelf || !gameObject.activeInHierarchy)
			{
				return;
			}

			if( offset == Vector3.zero )
			{
				return;
			}

			_acceptContainerSizeChanges = false;

			if ( OnMoved != null )
			{
				OnMoved(offset);
			}

			if (_scrollView.IsConstraintDrag || _scrollView.OnMomentumAfterConstraintDrag )
			{
				if (GetIsLastIndex(offset))
				{
					if (OnLastIndexReached != null)	
					{
						// Passes IndexEnd even when the edge reached was the first item.
						OnLastIndexReached( _layout.IndexEnd );
					}
					return;
				}
			}

			// Raised on every move that gets this far, whether or not the first index actually
			// changed.
			if (OnFirstIndexChanged != null)
			{
				OnFirstIndexChanged();
			}
			// The layout recycles rows for the move and returns a diff; adding it to this object's
			// position keeps the visible content in step.
			var diff = Layout.OnContentMoved(offset);

			ScrollPosition += new Vector3(diff.x, diff.y, 0);
			UpdateContainerSize();
		}

		/// <summary>
		/// Keeps the container width and sets its height to Layout.Height truncated to an int.
		/// </summary>
		private void UpdateContainerSize()
		{
			switch (LayoutType)
			{
				case ControlsLayoutType.Vertical:
					{
						_container.SetDimensions((int) _container.localSize.x, (int) Layout.Height);
						break;
					}
			}
		}

		/// <summary>
		/// Reuses pooled widgets last-in first-out, reactivating each one and re-enabling its size
		/// listener. With an empty pool it instantiates Template as a child, adds an
		/// ItemDataContext, anchors the widget and registers its cache. It returns null if Template
		/// has no UIWidget.
		/// </summary>
		private UIWidget GetFreeGameObject()
		{
			UIWidget ret = null;
			if (_controlsPool.Count == 0)
			{
				gameObject.AddChildWithInit(Template, go =>
				{
					ret = go.GetComponent<UIWidget>();
					var context = go.AddComponent<ItemDataContext>();
					
					if (ret != null)
					{
						SetControlAnchors(ret);
                        _widgetSubscribers[ret] = new LaoyutItemCache(ret, Layout)
                        {
                            Context = context,
                            Controller = this
                        };
					}

                }, true);
				
			}
			else
			{
				var index = _controlsPool.Count - 1;

				ret = _controlsPool[index];
				_controlsPool.RemoveAt(index);
				NGUITools.SetActiveSelf(ret.gameObject, true);

                LaoyutItemCache value;
                if (_widgetSubscribers.TryGetValue(ret, out value))
                {
                    value.Enable();
                }
			}

		    return ret;
		}

		/// <summary>
		/// Only active widgets are recycled, so freeing the same widget twice does not pool it
		/// twice. Its size listener is disabled so a hidden row's size changes no longer reach the
		/// layout.
		/// </summary>
		private void FreeGameObject(UIWidget o)
		{
			if(o != null && o.gameObject.activeSelf )
			{
				var vc = o.GetComponent<NguiItemDataContext>();
				if (vc != null)
				{
					vc.SetContext(null);
				}

				o.name = "unused";
				NGUITools.SetActiveSelf(o.gameObject, false);
				_controlsPool.Add(o);

			    LaoyutItemCache value;
			    if (!_widgetSubscribers.TryGetValue(o, out value))
			    {
			        return;
			    }

			    value.Disable();
			}
		}

		/// <summary>
		/// Disables every cache's size listener before forgetting them. Only pooled widgets are
		/// destroyed here.
		/// </summary>
		private void PurgePool()
		{
            foreach (var widgetInfo in _widgetSubscribers)
            {
                widgetInfo.Value.Disable();
            }

            _widgetSubscribers.Clear();
			foreach (var control in _controlsPool)
			{
				if (control.gameObject)
				{
					Destroy(control.gameObject);
				}
			}
			_controlsPool.Clear();
		}

		private LayoutBase<UIWidget> InitLayout()
		{
			LayoutBase<UIWidget> layout;
			switch (LayoutType)
			{
				case ControlsLayoutType.Vertical:
					layout = new VerticalVirtualLayout<UIWidget>();
					break;
				default:
					return null;
			}

			// The layout gets this controller as its provider, so all its row operations come back
			// through the IControlProvider methods above.
			layout.Provider = this;
			return layout;
		}

		/// <summary>
		/// Anchors the left and right edges to the container with zero offsets, so each row
		/// stretches to the container's width. UpdateAnchors is only reached for FitToParent.
		/// </summary>
		private void SetControlAnchors(UIWidget widget)
		{
			widget.updateAnchors = AnchorUpdate;

            widget.leftAnchor.target = transform;
			widget.leftAnchor.rect = _container;

			widget.rightAnchor.target = transform;
			widget.rightAnchor.rect = _container;

			switch (HorizontalAnchors)
			{
				case ControlsHorizontalAnchors.FitToParent:
					widget.rightAnchor.absolute = 0;
					widget.leftAnchor.absolute = 0;
					break;
				default:
					return;
			}

            widget.UpdateAnchors();
		}

		/// <summary>
		/// IsOffsetFromStartToEnd picks which edge to test. If it returns true, the result is true
		/// when the first visible index is 0; otherwise it is true when the last visible index is
		/// _count-1. For example, with _count 10 and IndexEnd 9, a move toward the end returns
		/// true.
		/// </summary>
		private bool GetIsLastIndex(Vector3 offset)
		{
            if (_layout == null)
            {
                return false;
            }

            var offsetStartFromMin = _layout.IsOffsetFromStartToEnd(offset);
            return offsetStartFromMin  ? _layout.IndexStart == 0 : _layout.IndexEnd == _count-1;
		}

        /// <summary>
        /// Per-widget record holding its data context and a size-change listener that reports
        /// growth or shrinkage to the layout. Enable and Disable check _enabled, so repeated calls
        /// never subscribe or unsubscribe twice.
        /// </summary>
        public class LaoyutItemCache
        {
            private readonly LayoutBase<UIWidget> _layout;

            private readonly UIWidget _widget;

            private Vector2 _prevSize;
            public VirtualLayoutController Controller;
            public ItemDataContext Context;
            public LaoyutItemCache(UIWidget target, LayoutBase<UIWidget> layout)
            {
                _layout = layout;
                _widget = target;
                _prevSize = target.localSize;
                Enable();
            }

            public Vector3 GetItemSize
            {
                get { return _widget.localSize; }
            }

            public void Enable()
            {
                if (_enabled)
                {
                    return;
                }

                _enabled = true;
                _widget.OnSizeChanged += OnSizeChanged;
            }

            private bool _enabled;

            public void Disable()
            {
                if (!_enabled || _widget == null)
                {
                    return;
                }

                _widget.OnSizeChanged -= OnSizeChanged;
                _enabled = false;
            }

            /// <summary>
            /// Sends the size delta to the layout, so a row growing from 40 to 60 high sends
            /// (0,20), and then resizes the container. With a Bottom pivot the returned vertical
            /// shift is zeroed; otherwise the controller is moved by minus that shift.
            /// </summary>
            private void OnSizeChanged()
            {
                var currSize = _widget.localSize;
                var shift = _layout.OnItemSizeChanged(_widget, currSize - _prevSize);
                _prevSize = currSize;
                if (Controller == null)
                {
                    return;
                }
                Controller.UpdateContainerSize();

                shift.y *= Controller.LayoutPivot == ControlsLayoutPivot.Bottom ? 0 : 1;
                switch (Controller.LayoutType)
                {
                    case ControlsLayoutType.Vertical:
                    {
                        Controller.transform.localPosition += new Vector3(0, -shift.y, 0);
                        break;
                    }
                }
            }
        }
	}
}
