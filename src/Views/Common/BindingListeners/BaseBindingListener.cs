/*
 * Start runs OnStart and then subscribes, a later enable subscribes again, and disabling
 * unsubscribes, so handlers stay attached only while the object is enabled. Subscribe first drops
 * the old handlers, then gathers the bindings and layouts under this object, inactive ones
 * included. It remembers each one, so Unsubscribe detaches exactly those. The widget is looked up
 * again on each subscribe.
 */
using System.Collections.Generic;
using Assets.Views.Common.Binding.Core;
using Assets.Views.Common.Binding.UI.Text;
using Assets.Views.Controls.Layouts;
using UnityEngine;

namespace Assets.Views.Common.BindingListeners
{
    /// <summary>
    /// Calls OnChange whenever something below this object may have changed its size: a binding
    /// has applied a value (text bindings count as localizer changes), a layout has repositioned,
    /// or this object's widget has moved or resized. Each source can be switched off.
    /// </summary>
    public abstract class BaseBindingListener : MonoBehaviour
    {
        protected UIWidget Widget;

        private readonly List<NguiBaseBinding> _bindings = new List<NguiBaseBinding>();
        private readonly List<BaseLayout> _layouts = new List<BaseLayout>();
        private bool _started;

        protected virtual bool EnableLayoutProcessing { get { return true; } }
        protected virtual bool EnableLocalizerProcessing { get { return true; } }
        protected virtual bool EnableWidgetProcessing { get { return true; } }

        protected abstract void OnChange();

        protected virtual void OnStart()
        { }

        protected void Start()
        {
            OnStart();
            // _started is set only after Start has subscribed, so the OnEnable that Unity calls
            // before Start does not subscribe before OnStart has run.
            _started = true;
            Subscribe();
        }

        protected void OnEnable()
        {
            if (_started)
                Subscribe();
        }

        protected void OnDisable()
        {
            Unsubscribe();
        }

        /// <summary>
        /// An override may listen to fewer widget events; Unsubscribe still removes both handlers,
        /// and removing one that was never added does nothing.
        /// </summary>
        protected virtual void SubscribeWidget()
        {
            Widget.OnPositionChanged += OnChange;
            Widget.OnSizeChanged += OnChange;
        }

        private void Subscribe()
        {
            // Unsubscribing first keeps a repeated Subscribe from attaching OnChange twice to the
            // same binding, layout or widget.
            Unsubscribe();
            foreach (var binding in GetComponentsInChildren<NguiBaseBinding>(true))
            {
                if (!EnableLocalizerProcessing && binding is NguiTextBinding)
                    continue;
                binding.OnBindingValueProcessed += OnChange;
                _bindings.Add(binding);
            }
            if (EnableLayoutProcessing)
            {
                foreach (var layout in GetComponentsInChildren<BaseLayout>(true))
                {
                    layout.OnRepostion += OnChange;
                    _layouts.Add(layout);
                }
            }
            if (EnableWidgetProcessing)
            {
                Widget = GetComponent<UIWidget>();
                if (Widget != null)
                    SubscribeWidget();
            }
        }

        private void Unsubscribe()
        {
            // The null checks skip bindings or layouts destroyed since they were gathered.
            foreach (var binding in _bindings)
                if (binding != null)
                    binding.OnBindingValueProcessed -= OnChange;
            _bindings.Clear();
            foreach (var layout in _layouts)
                if (layout != null)
                    layout.OnRepostion -= OnChange;
            _layouts.Clear();
            if (Widget != null)
            {
                Widget.OnPositionChanged -= OnChange;
                Widget.OnSizeChanged -= OnChange;
            }
        }
    }

    /// <summary>
    /// A listener acting on a component of type T on the same object.
    /// </summary>
    public abstract class BaseBindingListener<T> : BaseBindingListener where T : Component
    {
        protected T TargetObject;

        protected override void OnStart()
        {
            // TargetObject is found in Start before the first subscribe; it stays null when this
            // object has no T.
            TargetObject = GetComponent<T>();
        }
    }
}
