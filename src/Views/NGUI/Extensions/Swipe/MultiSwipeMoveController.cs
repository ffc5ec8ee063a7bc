/*
 * Scrolls a container so that one of several laid-out widgets sits at the origin. The item list is
 * rebuilt from the LineLayout's children each time the layout repositions. A left swipe moves to
 * the next item, a right swipe to the previous one, and SetActiveElement jumps straight to an
 * index. Every item is shown while dragging; once the move finishes, only the selected item stays
 * enabled, through a UIWidgetGentlyDisabler added on demand.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Misc.Managing;
using UnityEngine;
using Assets.Views.Controls.Layouts;
using Assets.Views.Common.Utils;

namespace Assets.Views.NGUI.Extensions.Swipe
{
    public class MultiSwipeMoveController : SwipeMoveController
    {
        public LineLayout Layout;

        private int _selectedItem;
        private readonly List<UIWidget> _items = new List<UIWidget>();
        private bool _visibleUpdated;

        /// <summary>
        /// Reads are clamped into the list range without changing the stored value: with 3 items a
        /// stored 5 reads as 2 and -1 reads as 0. With an empty list, a stored value of 0 or more
        /// reads as -1, so callers check the count first.
        /// </summary>
        private int SelectedItem
        {
            get
            {
                return _selectedItem >= _items.Count ? _items.Count - 1 : (_selectedItem >= 0 ? _selectedItem : 0);
            }
            set { _selectedItem = value; }
        }

        protected override Vector3 DestinationPosition
        {
            get
            {
                // Negates the item's x so that moving the container there brings the selected item
                // to x = 0; an item at local x 400 gives the destination (-400, 0).
                return _items.Count == 0 ? Vector3.zero : new Vector3(-_items[SelectedItem].transform.localPosition.x, 0);
            }
        }

        protected override void OnStarting()
        {
            if (Layout == null)
            {
                throw new NullReferenceException("LineLayout not found");
            }

            // Items are known only after the layout raises this event; until then the list is
            // empty and UpdatePosition does nothing.
            Layout.OnRepostion += OnLineLayoutRepostion;
        }

        private void OnLineLayoutRepostion()
        {
            _items.Clear();
            _items.AddRange(Layout.GetChildren());
            UpdatePosition();
        }

        public override void OnDrag(Vector2 delta)
        {
            // The flag is cleared so that every drag makes all items visible again, even after
            // OnFinishUpdatePosition left only the selected one enabled.
            if (_visibleUpdated)
            {
                _visibleUpdated = false;
            }

            UpdateVisibility();
            base.OnDrag(delta);
        }

        public void SetActiveElement(int index)
        {
            SelectedItem = index;
            UpdatePosition();
        }

        public override void UpdatePosition()
        {
            // With no items the base call is skipped, and so is OnFinishUpdatePosition, which
            // leaves visibility unchanged.
            if (_items.Count > 0)
            {
                base.UpdatePosition();
            }
        }

        public override void OnSwiped(SwipeController.Directions direction)
        {
            switch (direction)
            {
                case Directions.Left:
                    // Left and Right follow SwipeController's sign rule: a drag toward negative x
                    // reports Left and advances the index.
                    SelectedItem += 1;
                    break;
                case Directions.Right:
                    SelectedItem -= 1;
                    break;
            }

            UpdatePosition();
        }

        protected override void OnFinishUpdatePosition()
        {
            // Resetting the guard makes sure the final pass runs after each move, hiding all but
            // the selected item.
            _visibleUpdated = false;
            UpdateVisibility(true);
        }

        private void UpdateVisibility(bool showOnlySelectedItem = false)
        {
            // Only the first call after a reset does any work.
            if (_visibleUpdated)
            {
                return;
            }

            var itemIndex = 0;
            foreach (var item in _items)
            {
                var disabler = item.gameObject.GetOrAddComponent<UIWidgetGentlyDisabler>();

                if (!showOnlySelectedItem || itemIndex == SelectedItem)
                {
                    disabler.EnableGently();
                }
                else
                {
                    disabler.DisableGently();
                }

                itemIndex++;
            }

            _visibleUpdated = true;
        }
    }
}
