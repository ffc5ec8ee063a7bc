/*
 * Keeps a TabManager's selected index and a view-model int property in step in both directions.
 * Awake hooks the tab manager's change event, and Bind finds the property at Path and subscribes
 * to it. After that, a change on either side writes its index to the other.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core;
using UnityEngine;
using Assets.Views.Controls;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.NGUI.Controls.Bindings
{
    [RequireComponent(typeof(TabManager))]
    [AddComponentMenu("Braredex/Binding/Tab Manager Binding")]
    public class TabManagerBinding : NguiBinding
    {
        private Property<int> _tabIndex;

        private TabManager _tabManager;

        /// <summary>
        /// The tab manager hook is made once here, so tab selections made before Bind finds the
        /// property are not written back.
        /// </summary>
        protected override void OnAwake()
        {
            _tabManager = gameObject.GetComponent<TabManager>();
            if (_tabManager != null)
            {
                _tabManager.OnSelectedIndexChanged += TabManagerOnSelectedIndexChanged;
            }
        }

        protected override void Bind()
        {
            _tabIndex = FindProperty<int>(Path);

            if (_tabIndex != null)
            {
                _tabIndex.OnChange += OnChange;
            }
        }

        protected override void Unbind()
        {
            this.Unsubscribe(ref _tabIndex);
        }

        /// <summary>
        /// Property to view: the tab manager takes the property's value, and then the base change
        /// handling runs.
        /// </summary>
        protected override void OnChange()
        {
            if (_tabManager != null && _tabIndex != null)
            {
                _tabManager.SelectedIndex = _tabIndex.Value;
            }
            base.OnChange();
        }

        /// <summary>
        /// View to property: a user's tab choice is pushed into the view model.
        /// </summary>
        private void TabManagerOnSelectedIndexChanged()
        {
            if (_tabManager != null && _tabIndex != null)
            {
                _tabIndex.Set(_tabManager.SelectedIndex);
            }
        }
    }
}
