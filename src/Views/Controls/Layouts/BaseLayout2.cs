/*
 * Arranges the UI widgets directly under this object and leaves their placement to subclasses
 * through RepositionChildren. Validate runs from Update, from LateUpdate when flagged and from
 * Execute. It first tries to hook the parent panel's widget added and removed events. Then, if the
 * layout is invalid, it rebuilds and sorts the child list and repositions. ResetValidated
 * invalidates this layout and any nested layouts it holds. A child's size change repositions at
 * once without rebuilding the list.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model;
using Assets.Views.Common.Utils;
using UnityEngine;

#endregion

namespace Assets.Views.Controls.Layouts
{
	public abstract class BaseLayout2 : InstantiateInitBehaviour
	{
		/// <summary>
		/// Children in sorted order, each with its nested layout if any; rebuilt whenever
		/// _childrenValidated is false.
		/// </summary>
		private readonly List<LayoutTarget> _children = new List<LayoutTarget>();

		public bool Log;
		public Vector2 Gap;

		protected UIWidget LayoutWidget;
		protected LayoutSort LayoutSort;

		private UIPanel _panel;
		/// <summary>
		/// True while RepositionChildren runs, so size changes caused by the layout's own moves do
		/// not start a second pass.
		/// </summary>
		private bool _repositioning;
		private bool _validated;
		private bool _subscribed;
		/// <summary>
		/// Requests one more Validate in LateUpdate, after this frame's Update has already run.
		/// </summary>
		private bool _needValidateOnLateUpdate;

		/// <summary>
		/// Reasons gathered since the last reposition; only printed by TryLog and reset to None
		/// when a reposition starts.
		/// </summary>
		private UpdateType _validateReason;
		private bool _childrenValidated;

		public event Action OnRepostion;

		/// <summary>
		/// Recounted as active children before each reposition; subclasses compare EnumerationIndex
		/// with ChildrenCount - 1 to spot the last child.
		/// </summary>
		public int ChildrenCount { get; private set; }
		/// <summary>
		/// Index in the full child list, disabled entries included, of the child GetChildren last
		/// reached.
		/// </summary>
		protected int EnumerationIndex { get; private set; }
		protected bool Enumerating
		{
			get
			{
				return EnumerationIndex >= 0;
			}
		}

		#region Life Cycle
		#region Called by Unity

		protected override void OnStarting()
		{
			_needValidateOnLateUpdate = true;
		}

		protected void Update()
		{
			Validate();
		}

		protected void LateUpdate()
		{
			if (!_needValidateOnLateUpdate)
			{
				return;
			}

			Validate();
			_needValidateOnLateUpdate = false;
		}

		protected sealed override void OnEnabling()
		{
			ResetValidated(true, UpdateType.OnEnable);
		}

		protected void OnDisable()
		{
			// Drops size and panel handlers so a disabled layout receives no events.
			ClearChildren();
			Unsubscribe();
		}

		#endregion

		#region Called by others

		[ContextMenu("Execute Reposition")]
		public void Execute()
		{
			ResetValidated(true, UpdateType.Force);
			Validate();
		}

		public void Validate()
		{
			LazySubscribe();
			if (_validated)
			{
				return;
			}

			// The list is rebuilt before the flag is set, so a reposition always sees current
			// children.
			CollectChildren();
			_validated = true;
			RepositionChildrenImpl();
		}
		#endregion
		#endregion

		/// <summary>
		/// Return children and global index of the children
		/// in array of all parent's children on all layouts levels.
		/// </summary>
		public IEnumerable<UIWidget> GetChildren()
		{
			if (!_childrenValidated)
			{
				CollectChildren();
			}

			EnumerationIndex = 0;
			for (var i = 0; i < _children.Count; i++)
			{
				EnumerationIndex = i;
				var target = _children[i];
				if (!target.Enabled)
				{
					continue;
				}

				// Nested layouts are validated first so their size is final before this layout
				// reads it.
				target.Validate();
				yield return target.Widget;
			}

			// Enumeration finished.
			EnumerationIndex = -1;
		}

		/// <summary>
		/// Only direct children count; those without a UIWidget, inactive ones and ones with
		/// SkipLayout are left out.
		/// </summary>
		private void CollectChildren()
		{
			if (_childrenValidated)
			{
				return;
			}

			// Clearing first removes old size handlers, so no widget is subscribed twice.
			ClearChildren();
			foreach (Component t in transform)
			{
				var widget = t.GetComponent<UIWidget>();
				if (!widget)
				{
					// UIWidget can be null if someone "forgot" to attach it to child.
					continue;
				}

				var target = new LayoutTarget { Widget = widget };
				if (!target.Enabled)
				{
					continue;
				}

				var dontUseLayouting = t.GetComponent<SkipLayout>();
				if (dontUseLayouting)
				{
					continue;
				}
				widget.OnSizeChanged += OnChildChanged;
				target.Layout = t.GetComponent<BaseLayout2>();
				_children.Add(target);
			}

			_children.Sort(SortImpl);
			ChildrenCount = _children.Count;

			TryLog("BaseLayout COLLECT, count = " + ChildrenCount);
			_childrenValidated = true;
		}

		private void ClearChildren()
		{
			foreach (var target in _children)
			{
				if (!target.Widget)
				{
					continue;
				}

				target.Widget.OnSizeChanged -= OnChildChanged;
			}

			_children.Clear();
			_childrenValidated = false;
		}

		/// <summary>
		/// Propagation reaches only nested layouts still held in _children.
		/// </summary>
		private void ResetValidated(bool resetChildren, UpdateType reason)
		{
			if (resetChildren)
			{
				_childrenValidated = false;
			}

			_validated = false;
			_validateReason |= reason;

			foreach (var target in _children)
			{
				if (!target.Layout)
				{
					continue;
				}

				target.Layout.ResetValidated(resetChildren, reason | UpdateType.ResetFromParent);
			}
		}

		private void LazySubscribe()
		{
			if (_subscribed)
			{
				return;
			}

			LayoutWidget = GetComponent<UIWidget>();
			LayoutSort = GetComponent<LayoutSort>();

			// _subscribed stays false, so the next Validate tries again.
			if (!LayoutWidget || !LayoutWidget.panel)
			{
				// Widget or panel can be null if it didn't initialized yet, for example when it waiting fro images loading.
				// We will try subscribe to panel on next check
				return;
			}
			_panel = LayoutWidget.panel;

			_panel.OnWidgetAdded += PanelWidgetsChanged;
			_panel.OnWidgetRemoved += PanelWidgetsChanged;
			_subscribed = true;

			ResetValidated(true, UpdateType.AfterSubscribe);
		}

		private void Unsubscribe()
		{
			if (!_subscribed || !_panel)
			{
				return;
			}

			_panel.OnWidgetAdded -= PanelWidgetsChanged;
			_panel.OnWidgetRemoved -= PanelWidgetsChanged;
			_subscribed = false;
		}

		private void OnChildChanged()
		{
			if (Enumerating || _repositioning)
			{
				// We should do nothing when
				// 1) we are enumerating children
				// 2) we reentered into repositioning
				return;
			}

			// Repositions with the current list; the list is not rebuilt here.
			_validateReason |= UpdateType.ForcedAfterFrame;
			RepositionChildrenImpl();
		}

		private void PanelWidgetsChanged(UIWidget uiWidget)
		{
			// Unity's bool test is false for a destroyed object, which the panel can still call.
			if (!this || !transform)
			{
				return;
			}

			if (!uiWidget || uiWidget.transform.parent != transform)
			{
				return;
			}

			ResetValidated(true, UpdateType.OnWidgetsChanged);
			// Also validate in LateUpdate, after the panel finishes its change.
			_needValidateOnLateUpdate = true;
		}

		protected void CallOnRepostion()
		{
			if (OnRepostion != null)
			{
				OnRepostion();
			}
		}

		private void RepositionChildrenImpl()
		{
			_repositioning = true;

			ChildrenCount = _children.Count(t => t.Widget && t.Widget.gameObject.activeSelf && t.Widget.gameObject.activeInHierarchy);

			TryLog("BaseLayout REPOSITION, count = " + ChildrenCount);
			_validateReason = UpdateType.None;

			RepositionChildren();
			_repositioning = false;
		}

		protected abstract void RepositionChildren();

		protected void SetPosition(UIWidget w, float x, float y)
		{
			// Positions are floored to whole units, e.g. 10.7 becomes 10 and -3.2 becomes -4.
			w.transform.localPosition = new Vector3(Mathf.Floor(x), Mathf.Floor(y));
			w.Invalidate(true);
		}

		private int SortImpl(LayoutTarget a, LayoutTarget b)
		{
			return SortWidgets(a.Widget, b.Widget);
		}

		protected virtual int SortWidgets(UIWidget w1, UIWidget w2)
		{
			// LayoutSort is read from this object in LazySubscribe and replaces the depth order.
			if (LayoutSort != null)
			{
				return LayoutSort.SortFunction(w1, w2);
			}

			return SortWidgtesByDepth(w1, w2);
		}

		protected static int SortWidgtesByDepth(UIWidget w1, UIWidget w2)
		{
			return w1.depth - w2.depth;
		}

		protected static int SortWidgetsByDepthReverse(UIWidget w1, UIWidget w2)
		{
			return w2.depth - w1.depth;
		}

		#region Logging
		private void TryLog(string message)
		{
			if (!Log)
			{
				return;
			}

			Debug.LogWarning(
				string.Format("{0} [{1}]: {2}", Time.frameCount, _validateReason, message),
				gameObject);
		}
		#endregion

		#region Subclasses
		[Flags]
		private enum UpdateType
		{
			None = 0,
			OnEnable = 1,
			Force = 2,
			AfterSubscribe = 4,
			OnChildWidgetChanged = 8,
			OnWidgetsChanged = 16,
			ForcedAfterFrame = 32,
			ResetFromParent = 64,
		}

		/// <summary>
		/// Holds really importaint info about children.
		/// Note - MonoBehaviour is bad data holder, because it hard to cleanup properly.
		/// All info that required to exists between component's Unity life cycle belongs to classes like this one.
		/// </summary>
		private class LayoutTarget
		{
			public UIWidget Widget;
			public BaseLayout2 Layout;

			public bool Enabled
			{
				get
				{
					return Widget && Widget.gameObject.activeSelf && Widget.gameObject.activeInHierarchy;
				}
			}

			public void Validate()
			{
				if (Layout)
				{
					Layout.Validate();
				}

				Widget.UpdateAnchors();
			}
		}
		#endregion
	}
}
