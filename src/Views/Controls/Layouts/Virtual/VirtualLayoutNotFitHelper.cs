/*
 * Switches the parent UIScrollView's content pivot whenever this object's widget changes size.
 * Content no taller than the panel gets a TopLeft pivot, and taller content gets BottomLeft. It
 * applies the same rule as VirtualLayoutController.ProcessPivotPosition, but with no option flag
 * and no stop after scrolling. It requires a UIWidget and a Bottom-pivot VirtualLayoutController
 * on the same object.
 */
using System;
using UnityEngine;

namespace Assets.Views.Controls.Layouts.Virtual
{
	public class VirtualLayoutNotFitHelper : MonoBehaviour
	{
		
		private UIScrollView _scrollView;
		private UIWidget _widget;
		private VirtualLayoutController _vlController;

		/// <summary>
		/// Without a parent it returns before subscribing, so no pivot switching happens. A missing
		/// component or a non-Bottom pivot throws.
		/// </summary>
		protected virtual void Awake()
		{
			if (transform.parent == null)
			{
				return;
			}

			_scrollView = transform.parent.GetComponent<UIScrollView>();
			if (_scrollView == null)
			{
				throw new InvalidOperationException("Cant find UIScrollView component on parent");
			}

			_widget = GetComponent<UIWidget>();
			if (_widget == null)
			{
				throw new InvalidOperationException("Cant find UIWidget component");
			}

			_vlController = GetComponent<VirtualLayoutController>();
			if (_vlController == null)
			{
				throw new InvalidOperationException("Cant find VirtualLayoutController component");
			}

			if (_vlController.LayoutPivot != VirtualLayoutController.ControlsLayoutPivot.Bottom)
			{
				throw new InvalidOperationException("Componen requires VirtualLayoutController::LayoutPivot == Bottom");
			}

			_widget.OnSizeChanged += Widget_OnSizeChanged;
		}

		protected virtual void Widget_OnSizeChanged()
		{
			ProcessPivotPosition();
		}
		
		protected virtual void ProcessPivotPosition()
		{
			if (_vlController.LayoutPivot != VirtualLayoutController.ControlsLayoutPivot.Bottom)
			{
				return;
			}

			if (_scrollView.panel == null)
			{
				return;
			}

			// A zero height is ignored; otherwise the view is reset after each pivot change so the
			// content snaps to the new anchor.
			if (_widget.height != 0)
			{
				if (_widget.height <= _scrollView.panel.height)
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

		protected void OnDestroy()
		{
			if (_widget != null)
			{
				_widget.OnSizeChanged -= Widget_OnSizeChanged;
			}
		}
	}
}
