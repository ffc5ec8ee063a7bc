/*
 * Timed reward popup for a chest, laid out around a widget the caller supplies. TryOpen saves the
 * lifetime, anchor widget, arrow offset and camera offset in static fields, then opens the popup
 * with the chest index, so Start must run after TryOpen to see those values. The popup closes
 * through the context when the lifetime expires or on a press.
 */
using System;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;
using UnityEngine;
using Assets.ViewModel;

namespace Assets.Views.Base.Popups
{
	public class ChestRewardPopup : Popup<ChestRewardPopupContext>
	{
		public UIWidget Container;
		public UIWidget Arrow;
		
		public int MinWidth = 400;

		private static float _lifeTime;
		private static UIWidget _widget;
		private static int _offset;
		private static Vector3 _cameraOffset;

		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.ChestRewardPopup;
			}
		}
		
		public static void TryOpen(float lifeTime, UIWidget widget, int offset, int index, Vector2 cameraOffset)
		{
			_lifeTime = lifeTime;
			_widget = widget;
			_offset = offset;
			_cameraOffset = (Vector3)cameraOffset;
			AppViewModel.Popups.Open(Assets.ViewModel.Base.PopupType.ChestRewardPopup, new ChestRewardPopupContext.State { ChestIndex = index });
		}
		
		public static void TryClose()
		{
			AppViewModel.Popups.Close(Assets.ViewModel.Base.PopupType.ChestRewardPopup);
		}
		
		public void Start()
		{
			if (Container == null)
				return;

			// Width covers the arrow offset on both sides of the anchor. Offset -50 with anchor
			// width 120 gives 220, raised to MinWidth 400; offset 200 with width 100 gives 500.
			var width = Math.Abs(_offset) * 2 + _widget.width;

			if (width < MinWidth)
				width = MinWidth;

			Container.width = width;

			var height = Math.Abs(_widget.worldCorners[1].y - _widget.worldCorners[0].y) / 2f;

			var containerOffset = _widget.transform.position + _cameraOffset;

			// x is pinned to 0, and y is raised by half the anchor's world height.
			containerOffset.x = 0f;
			containerOffset.y += height;
			Container.transform.position = containerOffset;
			// The arrow shifts sideways from the container's local origin by the same offset used
			// for the width.
			if (Arrow != null)
				Arrow.transform.localPosition = new Vector3(_offset, 0, 0);
		}
		
		public void Update()
		{
			_lifeTime -= Time.deltaTime;
			
			if (_lifeTime <= 0f)
				Context.OnClose();
		}

		public void OnPress(bool isPressed)
		{
			// Only the press-down event closes the popup; the release is ignored.
			if (isPressed)
				Context.OnClose();
		}
	}
}
