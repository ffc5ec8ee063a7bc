/*
 * Feeds a bound collection into a VirtualLayoutController on the same GameObject, which asks for
 * items by index through DataProvider. Whenever the collection's items change, the layout is
 * rebuilt for the new item count. It scrolls to the index from ScrollPositionIndexPath, or to the
 * DefaultScollPosition index when that path is not bound. While the object is inactive, the
 * rebuild is held until OnEnabled. Optionally, the binding writes LastIndex when the end of the
 * list is reached and, with WorkWithWizards, closes the active wizard after enough scrolling.
 */
using System;

using Assets.ViewModel;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Controls.Layouts.Virtual;

using UnityEngine;

namespace Assets.Views.Controls.Bindings
{
    [AddComponentMenu("Braredex/Binding/Virtual Layout Binding")]
    public class VirtualLayoutBinding : NguiBinding
    {
        public enum ScrollPositions
        {
            Top,
            Center,
            Bottom
        }

        public BindingPath LastIndex;
        public BindingPath ScrollPositionIndexPath;

        public bool WorkWithWizards;

        public ScrollPositions DefaultScollPosition;

        private VirtualLayoutController _controller;
        private Property<int> _selectedIndexProperty;
        private Property<int> _lastIndexProperty;

        /// <summary>
        /// Scroll index waiting for the object to become active; null when nothing is pending.
        /// </summary>
        private int? _indexToScrollDelayed;

        private Collection _collection;

        /// <summary>
        /// Vertical distance scrolled since the last enable or wizard dismissal.
        /// </summary>
        private float _totalOffset;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();

            RegisterNotEmptyPath(LastIndex);
            RegisterNotEmptyPath(ScrollPositionIndexPath);
        }

        protected override void OnAwake()
        {
            _controller = gameObject.GetComponent<VirtualLayoutController>();
            // Returns null for every index while no collection is bound.
            _controller.DataProvider = i =>
            {
                return _collection == null ? null : _collection.GetBaseItem(i);
            };
        }

        protected override void OnEnabled()
        {
            // Resets the scroll distance each time the object becomes active, then applies any
            // rebuild that OnChange held back.
            _totalOffset = 0;

            if (_indexToScrollDelayed != null)
            {
                if (_controller != null && _collection != null)
                {
                    _controller.UpdateLayout(_collection.ItemsCount, _indexToScrollDelayed.Value);
                }

                _indexToScrollDelayed = null;
            }
        }

        protected override void Unbind()
        {
            if (_collection != null)
            {
                _collection.OnItemsChanged -= OnChange;
                _collection.OnSelectionChange -= SetSelectedIndex;

                _collection = null;
            }

            if (_selectedIndexProperty != null)
            {
                _controller.OnFirstIndexChanged -= SetSelectedIndex;
                _selectedIndexProperty.OnChange -= OnSelectedIndexChanged;
                _selectedIndexProperty = null;
            }

            if (_controller != null)
            {
                _controller.OnLastIndexReached -= SetReachedIndex;
            }

            _lastIndexProperty = null;

            if (_controller != null)
            {
                _controller.OnMoved -= LayoutMoving;
            }
        }

        protected override void Bind()
        {
            _collection = FindCollection(Path);

            if (_collection == null)
            {
                return;
            }

            _collection.OnItemsChanged += OnChange;
            _collection.OnSelectionChange += SetSelectedIndex;

            if (!ScrollPositionIndexPath.Empty)
            {
                _selectedIndexProperty = FindProperty<int>(ScrollPositionIndexPath);
            }

            if (_selectedIndexProperty != null)
            {
                _controller.OnFirstIndexChanged += SetSelectedIndex;
                _selectedIndexProperty.OnChange += OnSelectedIndexChanged;
            }

            if (!LastIndex.Empty)
            {
                _lastIndexProperty = FindProperty<int>(LastIndex);
            }

            if (_lastIndexProperty != null)
            {
                _controller.OnLastIndexReached += SetReachedIndex;
            }

            if (WorkWithWizards)
            {
                _controller.OnMoved += LayoutMoving;
            }
        }

        protected override void OnChange()
        {
            if (_collection == null || _controller == null)
            {
                return;
            }

            // Example: with no scroll path bound, Center and 7 items scroll to index 3.
            var index = _selectedIndexProperty != null ? _selectedIndexProperty.Value : GetDefaultIndex();

            // Both flags are checked so that no rebuild runs on an object hidden by itself or by a
            // parent.
            if (gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                _controller.UpdateLayout(_collection.ItemsCount, index);
            }
            else
            {
                _indexToScrollDelayed = index;
            }

            base.OnChange();
        }

        private void LayoutMoving(Vector3 offset)
        {
            // Movements add up by absolute vertical size. For example, moves of 60 and 50 total
            // 110, which exceeds 100 and disables the wizard if one is active. With no active
            // wizard, the total keeps growing until the next enable.
            _totalOffset += Math.Abs(offset.y);

            if (AppViewModel.MainScene.Context.Wizard.HasAnActiveWizard)
            {
                if (_totalOffset > 100)
                {
                    _totalOffset = 0;

                    AppViewModel.MainScene.Context.Wizard.DisableCurrentWizard();
                }
            }
        }

        private int GetDefaultIndex()
        {
            if (_collection != null)
            {
                switch (DefaultScollPosition)
                {
                    case ScrollPositions.Top:
                        return 0;

                    case ScrollPositions.Center:
                        return _collection.ItemsCount / 2;

                    case ScrollPositions.Bottom:
                        // An empty collection gives -1 here.
                        return _collection.ItemsCount - 1;
                }
            }

            return 0;
        }

        void SetReachedIndex(int index)
        {
            // Only reaching the final item counts. The property is then set to the item count,
            // e.g. 20 for items 0 to 19.
            if (index != _collection.ItemsCount - 1)
            {
                return;
            }

            if (_lastIndexProperty != null)
            {
                _lastIndexProperty.Set(_collection.ItemsCount);
            }
        }


        /// <summary>
        /// Scrolls to index from outside the binding; the call is ignored while no collection is
        /// bound.
        /// </summary>
        public void UpdatePositionExternaly(int index)
        {
            if (_collection != null && _controller != null)
                _controller.UpdateLayout(_collection.ItemsCount, index);
        }

        /// <summary>
        /// Scrolls to the property's new value whenever it changes.
        /// </summary>
        private void OnSelectedIndexChanged()
        {
            _controller.UpdateLayout(_collection.ItemsCount, (int) _selectedIndexProperty);
        }

        void SetSelectedIndex()
        {
        }
    }
}
