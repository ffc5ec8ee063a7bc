/*
 * Timed popup for a black-market item reward, positioned relative to a widget the caller supplies.
 * TryOpen stores the anchor widget and lifetime in static fields before opening the popup with the
 * item id, so Start and Update read whatever the latest TryOpen call left there. Start places the
 * container and arrow once; Update counts the lifetime down and closes through the context.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;
using UnityEngine;
using Assets.ViewModel;

namespace Assets.Views.Base.Popups
{
	public class BluelightChestRewardPopup : Popup<BluelightChestRewardPopupContext>
	{
		public UIWidget Container;
		public UIWidget Arrow;

		private static UIWidget _widget;
		private static float _lifeTime;

		public override Assets.ViewModel.Base.PopupType Type
		{
			get
			{
				return Assets.ViewModel.Base.PopupType.BluelightChestRewardPopup;
			}
		}

		public static void TryOpen(UIWidget widget, int blackMarketItemId, float lifeTime)
		{
			_widget = widget;
			_lifeTime = lifeTime;
			AppViewModel.Popups.Open(Assets.ViewModel.Base.PopupType.BluelightChestRewardPopup, new BluelightChestRewardPopupContext.State{ BlackMarketItemId = blackMarketItemId });
		}
		
		public static void TryClose()
		{
			AppViewModel.Popups.Close(Assets.ViewModel.Base.PopupType.BluelightChestRewardPopup);
		}
		
		public void Start()
		{
			if (_widget == null || Container == null)
				return;

			var widgetWorldCorners = _widget.worldCorners;

			var containerPosition = Container.transform.position;
			var widgetCenter = (widgetWorldCorners[0].x + widgetWorldCorners[3].x) / 2f;
			// Corners run bottom-left, top-left, top-right, bottom-right. So for a bottom at y 100
			// and a top at 180 the container goes to 100 - 80/4 = 80, a quarter height below the
			// anchor.
			var y = widgetWorldCorners[0].y - ((widgetWorldCorners[1].y - widgetWorldCorners[0].y) / 4f);

			var containerOffset = new Vector3(containerPosition.x, y, containerPosition.z);

			if (Arrow != null)
			{
				var arrowPosition = Arrow.transform.position;
				// Only x changes, centring the arrow on the anchor's bottom edge.
				var arrowNewPosition = new Vector3(widgetCenter, arrowPosition.y, arrowPosition.z);
				Arrow.transform.position = arrowNewPosition;
			}

			Container.transform.position = containerOffset;
		}
		
		public void Update()
		{
			// For example, a lifetime of 3 seconds at 60 frames per second runs out after about
			// 180 frames.
			_lifeTime -= Time.deltaTime;
			
			if (_lifeTime <= 0f)
				Context.OnClose();
		}
	}
}
