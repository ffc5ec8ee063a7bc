/*
 * Routes press and drag input on one object to an optional item-drag event, a DragCamera and a
 * UIDragScrollView. When item drag is on, a drag goes to Draged listeners and stops there unless
 * MoveDragCameraAlways is set. Otherwise the drag is forwarded to the camera and the scroll view,
 * but only while this component is enabled and its object active.
 */
using System;

using UnityEngine;

namespace Assets.Views.Controls
{
	public class DragHandler : PressHandler, IDragHandler, IPressHandler
	{
		public DragCamera DragCamera;
		public UIDragScrollView DragScrollView;
		public event Action<Vector2> Draged;

		[HideInInspector]
		public Action<bool> EnableItemDragCallback;

		/// <summary>
		/// DragEnabled reads and writes this same flag.
		/// </summary>
		public bool EnableItemDrag;
		public bool DragEnabled
		{
			get { return EnableItemDrag; }
			set { EnableItemDrag = value; }
		}

		public bool MoveDragCameraAlways;

		protected override void OnDrag(Vector2 delta)
		{
			base.OnDrag(delta);
			if (EnableItemDrag)
			{
				if (Draged != null)
				{
					Draged(delta);
				}
				else
				{
					Debug.Log("Item drag was enabled, but no event listeners...", gameObject);
				}
				if (!MoveDragCameraAlways)
				{
					return;
				}
			}

			if (enabled && NGUITools.GetActive(gameObject))
			{
				if (DragCamera != null)
				{
					DragCamera.Drag(delta);
				}

				if (DragScrollView != null)
				{
					DragScrollView.OnDrag(delta);
				}
			}
		}

		protected override void OnPress(bool isPressed)
		{
			base.OnPress(isPressed);
			if (enabled && NGUITools.GetActive(gameObject))
			{
				if (DragCamera != null)
				{
					DragCamera.Press(isPressed);
				}

				if (DragScrollView != null)
				{
					DragScrollView.OnPress(isPressed);
				}
			}
		}
	}
}
