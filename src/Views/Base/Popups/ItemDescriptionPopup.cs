using Assets.ViewModel;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;
using Assets.Views.NGUI.Controls;
using UnityEngine;

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Description tooltip placed beside the tapped widget on the side its helper asks for; it
	/// closes after its life time (none when 0) or on a press.
	/// </summary>
	public class ItemDescriptionPopup : Popup<ItemDescriptionPopupContext>
	{
		/// <summary>
		/// What the last OpenItemDescriptionPopup asked for; the instance that opens next lays
		/// itself out from it.
		/// </summary>
		public class Request
		{
			public UIWidget Widget;
			public DescriptionPopupHelper.Alignes Aligne;
			public Vector3 CameraOffset;
		}

		public UIWidget Container;
		public UILabel Label;
		public int Margin = 10;

		protected static Request Item;

		private float _closeAt;

		public override PopupType Type
		{
			get { return PopupType.ItemDescriptionPopup; }
		}

		public static void OpenItemDescriptionPopup(UIWidget widget, string description, DescriptionPopupHelper.Alignes aligne, float lifeTime, Vector2 cameraOffset)
		{
			Item = new Request { Widget = widget, Aligne = aligne, CameraOffset = cameraOffset };
			AppViewModel.Popups.Open(PopupType.ItemDescriptionPopup, new ItemDescriptionPopupContext.State
			{
				Description = description,
				Widget = widget,
				LifeTime = lifeTime
			});
		}

		public static void TryClose()
		{
			AppViewModel.Popups.Close(PopupType.ItemDescriptionPopup);
		}

		protected virtual bool IsAvailable
		{
			get { return Item != null && Item.Widget != null && Container != null && Label != null; }
		}

		/// <summary>
		/// The tapped widget's position plus the camera offset, in this popup's local space.
		/// </summary>
		protected Vector4 TargetWorldPosition
		{
			get { return transform.worldToLocalMatrix * (Item.Widget.transform.position + Item.CameraOffset); }
		}

		protected override void OnOpened()
		{
			_closeAt = Time.realtimeSinceStartup + Context.LifeTime;
			if (IsAvailable)
				Preparation();
		}

		/// <summary>
		/// Puts the container next to the target, its near edge one margin past the widget's edge.
		/// </summary>
		protected virtual void Preparation()
		{
			var target = TargetWorldPosition;
			var pos = new Vector3(target.x, target.y, 0f);
			switch (Item.Aligne)
			{
				case DescriptionPopupHelper.Alignes.Top:
					Container.pivot = UIWidget.Pivot.Bottom;
					pos.y += Item.Widget.height / 2f + Margin;
					break;
				case DescriptionPopupHelper.Alignes.Bottom:
					Container.pivot = UIWidget.Pivot.Top;
					pos.y -= Item.Widget.height / 2f + Margin;
					break;
				case DescriptionPopupHelper.Alignes.Left:
					Container.pivot = UIWidget.Pivot.Right;
					pos.x -= Item.Widget.width / 2f + Margin;
					break;
				case DescriptionPopupHelper.Alignes.Right:
					Container.pivot = UIWidget.Pivot.Left;
					pos.x += Item.Widget.width / 2f + Margin;
					break;
			}
			Container.transform.localPosition = pos;
		}

		protected void Update()
		{
			if (IsOpened && Context.LifeTime > 0f && Time.realtimeSinceStartup >= _closeAt)
				RequestClose(true);
		}

		public void OnPress(bool isPressed)
		{
			if (isPressed)
				Context.OnClose();
		}
	}
}
