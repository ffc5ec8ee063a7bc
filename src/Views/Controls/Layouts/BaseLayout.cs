/*
 * Base for layouts that arrange the UIWidget children of their own transform. Awake caches the
 * layout's UIWidget and an optional LayoutSort. Update subscribes once to the owning panel's
 * widget added and removed events, and those events, along with child size and position changes,
 * set dirty flags. LateUpdate recollects the children when they are dirty or when there is no
 * subscription yet. When positions are dirty it calls RepositionChildren, which subclasses
 * override to place the widgets and then raise OnRepostion. Execute runs a full pass on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Assets.Views.Controls.Layouts
{
    public abstract class BaseLayout : MonoBehaviour
    {
        public Vector2 Gap;

        /// <summary>
        /// Current direct child widgets, put in order by SortChilds. Each one has OnChildChange
        /// attached to its size and position events until it is removed or cleared.
        /// </summary>
        protected List<UIWidget> Widgets = new List<UIWidget>();
        protected UIWidget LayoutWidget;
        /// <summary>
        /// Frame of the last reposition pass. OnChildChange ignores changes from that frame, so
        /// later changes in the same frame do not queue another pass.
        /// </summary>
        protected int UpdateFrameNumber = -1;
        protected bool IsPositionsDirty = true;
        protected bool IsSortDirty = true;
        protected bool IsChildsDirty = true;
        protected LayoutSort LayoutSort;

        private Transform _cachedTransform;
        private UIPanel _cachedPanel;
        private bool _isInited;
        private bool _isSubscribed;

        public event Action OnRepostion;

        [ContextMenu("Reposition")]
        public void Execute()
        {
            // Execute may run before Awake, for example from the context menu, so it initializes
            // first; Awake throws if there is no UIWidget.
            if (!_isInited)
            {
                Awake();
            }
            ClearChilds();
            CollectChilds();
            RepositionChildren();
        }

        protected virtual void CallOnRepostion()
        {
            if (OnRepostion != null)
            {
                OnRepostion();
            }
        }

        protected virtual void RepositionChildren()
        {
            // Overrides that do not call this base method skip sorting entirely.
            if(IsSortDirty)
            {
                SortChilds();
                IsSortDirty = false;
            }
        }

        #region Class override

        protected virtual void Awake()
        {
            _cachedTransform = transform;
            
            LayoutSort = GetComponent<LayoutSort>();
            LayoutWidget = GetComponent<UIWidget>();

            if (LayoutWidget == null)
            {
                throw new InvalidOperationException("Layout must have UIWidget");
            }

            IsSortDirty = true;
            IsPositionsDirty = true;
            IsChildsDirty = true;
            _isInited = true;
        }

        protected virtual void OnDisable()
        {
            Unsubscribe();
            IsChildsDirty = true;
        }

        protected virtual void OnDestroy()
        {
            Unsubscribe();
            ClearChilds();
        }

        protected virtual void Update()
        {
            LazySubscribe();
        }

        protected virtual void LateUpdate()
        {
            if (!_isInited)
            {
                return;
            }


            // Without panel events, added or removed children go unseen, so children are
            // recollected every frame until the subscription exists.
            if (!_isSubscribed)
            {
                IsChildsDirty = true;
            }
            if (IsChildsDirty)
            {
                ClearChilds();
                CollectChilds();
            }

            if (IsPositionsDirty)
            {
                // The flag is cleared before the call, so child changes raised while repositioning
                // set it again, unless a pass already ran this frame. UpdateFrameNumber is updated
                // only after the call.
                IsPositionsDirty = false;
                RepositionChildren();
                UpdateFrameNumber = Time.frameCount;
                // Need to do this since we're changing the widget list
                LayoutWidget.Invalidate(true);
            }
        }

        private void LazySubscribe()
        {
            // Waits until the widget belongs to a panel, which may not yet be true in Awake.
            if (!_isSubscribed && LayoutWidget != null && LayoutWidget.panel != null)
            {
                _cachedPanel = LayoutWidget.panel;
                _cachedPanel.OnWidgetAdded += OnPanelWidgetAdd;
                _cachedPanel.OnWidgetRemoved += OnPanelWidgetRemoved;
                _isSubscribed = true;
            }
        }

        private void Unsubscribe()
        {
            if (_cachedPanel != null && _isSubscribed)
            {
                _cachedPanel.OnWidgetAdded -= OnPanelWidgetAdd;
                _cachedPanel.OnWidgetRemoved -= OnPanelWidgetRemoved;
                _isSubscribed = false;
                _cachedPanel = null;
            }
        }

        private void OnPanelWidgetAdd(UIWidget uiWidget)
        {
            // Accepts only direct children of this object that are not yet listed and carry no
            // SkipLayout.
            if (uiWidget == null || uiWidget.parent.gameObject != gameObject || Widgets.Contains(uiWidget))
            {
                return;
            }

            if (uiWidget.gameObject.GetComponent<SkipLayout>() != null)
            {
                return;
            }

            Widgets.Add(uiWidget);
            uiWidget.OnSizeChanged += OnChildChange;
            uiWidget.OnPositionChanged += OnChildChange;
            IsSortDirty = true;
            IsPositionsDirty = true;
        }

        private void OnPanelWidgetRemoved(UIWidget uiWidget)
        {
            if (uiWidget == null || !Widgets.Contains(uiWidget))
            {
                return;
            }

            uiWidget.OnSizeChanged -= OnChildChange;
            uiWidget.OnPositionChanged -= OnChildChange;
            Widgets.Remove(uiWidget);
            IsPositionsDirty = true;
        }

        #endregion

        protected virtual void OnChildChange()
        {
            if(UpdateFrameNumber != Time.frameCount)
            { 
                IsPositionsDirty = true;
            }
        }

       
        protected virtual void CollectChilds()
        {
            if (!_isInited)
            {
                return;
            }

            IsChildsDirty = false;

            // A fresh collection always forces both a sort and a reposition.
            IsSortDirty = true;
            IsPositionsDirty = true;

            foreach (Transform child in _cachedTransform)
            {
                var widget = child.gameObject.GetComponent<UIWidget>();
                var skip = child.gameObject.GetComponent<SkipLayout>();

                if (widget != null && skip == null)
                {
                    // Layouts on and below each child run first, so the child's size is current
                    // before this layout measures it.
                    var childLayouts = widget.GetComponentsInChildren<BaseLayout>();
                    foreach (var childLayout in childLayouts)
                    {
                        childLayout.LateUpdate();
                    }
                    Widgets.Add(widget);
                    widget.OnSizeChanged += OnChildChange;
                    widget.OnPositionChanged += OnChildChange;
                }
            }
        }

        protected virtual void SortChilds()
        {
            if (LayoutSort != null)
                Widgets.Sort(LayoutSort.SortFunction);
            else
            {
                // Without a LayoutSort, widgets are ordered by ascending depth.
                Widgets.Sort((left, right) =>
                             {
                                 return left.depth - right.depth;
                             });
            }
            
        }
    
        protected virtual void ClearChilds()
        {
            // Handlers are detached before clearing, so dropped widgets no longer mark this layout
            // dirty.
            foreach (var widget in Widgets)
            {
                widget.OnSizeChanged -= OnChildChange;
                widget.OnPositionChanged -= OnChildChange;
            }

            Widgets.Clear();
        }

        

    }
}
