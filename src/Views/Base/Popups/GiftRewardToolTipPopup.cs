/*
 * Tooltip popup for a quest gift reward that closes at a deadline or when pressed. TryOpen stores
 * the anchor widget, arrow offset and camera offset in static fields and then opens the popup.
 * Start reads those fields to size and place the container under that widget, so TryOpen must run
 * first.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;
using UnityEngine;
using Assets.Model.Gameplay.Quests.Data;
using Assets.ViewModel;
using Assets.Model;

namespace Assets.Views.Base.Popups
{
	public class GiftRewardToolTipPopup : Common.CloseByTimerPopup<GiftRewardToolTipPopupContext>
	{
		public UIWidget Container;
		public UIWidget Arrow;
		public int MinWidth = 400;
		
		public override PopupType Type
		{
			get { return PopupType.GiftRewardToolTipPopup; }
		}

		static UIWidget _widget;
		static int _offset;
		static Vector3 _cameraOffset;

		public static void TryOpen(float lifeTime, UIWidget widget, int offset, QuestState state, Vector2 cameraOffset)
		{
			_widget = widget;
			_offset = offset;
			_cameraOffset = cameraOffset;
			var deadline = AppModel.ServerTime.UtcNow + TimeSpan.FromSeconds(lifeTime);
			AppViewModel.Popups.Open(PopupType.GiftRewardToolTipPopup, new GiftRewardToolTipPopupContext.State
			{
				Quest = state,
				Deadline = deadline
			});
		}

		public static void TryClose()
		{
			AppViewModel.Popups.Close(PopupType.GiftRewardToolTipPopup);
		}

		public void Start()
		{
			if (Container == null)
				return ;
			// Width covers the offset on both sides of the widget: offset -50 with a 200-wide
			// widget gives 300, which is raised to MinWidth 400.
			var newWidth = Math.Abs(_offset) * 2 + _widget.width ;
			if (newWidth < MinWidth)
				newWidth = MinWidth;
			Container.width = newWidth;

			var passedWidgetCorners = _widget.worldCorners;
			// Half the vertical distance between the first two world corners; the container is
			// moved to x = 0 and lowered by that amount.
			var normalY = Math.Abs(passedWidgetCorners[1].y - passedWidgetCorners[0].y) / 2f;
			var newPos = _widget.transform.position + _cameraOffset;
			newPos.x = 0f;
			newPos.y = newPos.y - normalY;

			Container.transform.position = newPos;
			if (Arrow != null)
				Arrow.transform.localPosition = new Vector3(_offset, 0f, 0f); 
		}

		public void OnPress(bool isPressed)
		{
			// Closes on press down only, not on release.
			if(isPressed)
				Context.OnClose();
		}
	}
}
