/*
 * Tooltip popup for an incorrect gift-code use that closes at a deadline. TryOpen stores the
 * anchor widget and camera offset in static fields before opening, so Start must run after it.
 * Start places an arrow just above the anchor's top center and the container above the arrow. Both
 * are kept inside a band centered on x = 0, and the layout is repeated whenever the container is
 * resized.
 */
using System;
using Assets.Model.Base;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;
using UnityEngine;
using Assets.ViewModel;
using Assets.Model;

namespace Assets.Views.Base.Popups
{
	public class IncorrectUsageGiftCodePopup : Common.CloseByTimerPopup<IncorrectUsageGiftCodePopupContext>
	{
		public UIWidget Container;
		public UIWidget Arrow;
		public float PercentFromAppWidth;
		public int BorderPadding;
        public int MinWidth = 400;
        public int OffsetYDivider = 1;

		Vector4 TargetWorldPosition
		{
			get {
				if(_worldPos.HasValue)
					return _worldPos.Value;

				// Computed once and cached in _worldPos: the anchor's position plus the camera
				// offset, multiplied by its parent's world-to-local matrix; later moves of the
				// anchor are not picked up.
				return (_worldPos = (_widget.transform.parent.worldToLocalMatrix * (_widget.transform.position + _cameraOffset))).Value;
			}
		}

		public override PopupType Type
		{
			get { return PopupType.IncorrectUsageGiftCodePopup; }
		}

		private Vector4? _worldPos;
		private static UIWidget _widget;
		private static Vector3 _cameraOffset;

		public static void TryOpen(float lifeTime, UIWidget widget, Vector2 cameraOffset)
		{
			_widget = widget;
			_cameraOffset = cameraOffset;
			var deadline = AppModel.ServerTime.UtcNow + TimeSpan.FromSeconds(lifeTime);
			AppViewModel.Popups.Open(PopupType.IncorrectUsageGiftCodePopup, new IncorrectUsageGiftCodePopupContext.State
			{
				Deadline = deadline
			});
		}

		public static void TryClose()
		{
			AppViewModel.Popups.Close(PopupType.IncorrectUsageGiftCodePopup);
		}

		public void Start()
		{
			Preparation();
			// Layout runs again on every container size change, since the width limit and the
			// clamping depend on the container's size.
			Container.OnSizeChanged += Preparation;
		}

		private void Preparation()
		{
			if (Arrow == null || Container == null)
				return ;

			var w = GetComponent<UIWidget>().width;
			// Band width is this widget's width times the clamped percentage: 1000 × 0.8 = 800,
			// giving a band from -400 to 400 around x = 0.
			var borderWidth = w * Mathf.Clamp01(PercentFromAppWidth);

			//calculation so that container fit under widget completely
			if (Container.width > borderWidth)
				Container.width = (int) borderWidth;

			//set container and arrow pivot offset
			var pos = new Vector2(TargetWorldPosition.x, TargetWorldPosition.y);
			var widgetPivotOffset = new Vector2(0.5f, 1f);

			//calculation pivot position of Arrow
			pos = CalculateNewPivotPosition(pos, _widget, widgetPivotOffset);
			pos.y += Arrow.localSize.y / 2;//normalize arrow height position
			var arrowPivotOffset = new Vector2(0.5f, 0.5f);
			// The arrow center sits half its height above that point and is converted back to the
			// arrow's own pivot for localPosition.
			var newArrowPos = CalculateOriginalPivotPosition(pos, arrowPivotOffset, Arrow);

			var arrowLeftPivotOffset = new Vector2(0f, 0.5f);
			var arrowRightPivotOffset = new Vector2(1f, 0.5f);
			var arrowLeftPos = CalculateNewPivotPosition(newArrowPos, Arrow, arrowLeftPivotOffset);
			var arrowRightPos = CalculateNewPivotPosition(newArrowPos, Arrow, arrowRightPivotOffset);

			// Shifts the arrow back inside the band: with a band of 800, a left edge at -420 moves
			// the arrow right by 20.
			if (arrowLeftPos.x < -borderWidth/2)
				newArrowPos.x -= arrowLeftPos.x + borderWidth/2;
			if (arrowRightPos.x > borderWidth/2)
				newArrowPos.x -= arrowRightPos.x - borderWidth/2;  

			//calculation pivot position of Container
			pos.y += Arrow.localSize.y / 2;//normalize container height position
			var containerPivotOffset = new Vector2(0.5f, 0f);
			var newContainerPos = CalculateOriginalPivotPosition(pos, containerPivotOffset, Container);


			// Container edges are clamped the same way, using the left-middle and right-middle
			// pivots.
			var containerLeftPos = CalculateNewPivotPosition(newContainerPos, Container, arrowLeftPivotOffset);
			var containerRightPos = CalculateNewPivotPosition(newContainerPos, Container, arrowRightPivotOffset);

			if (containerLeftPos.x < -borderWidth/2)
				newContainerPos.x -= containerLeftPos.x + borderWidth/2;
			if (containerRightPos.x > borderWidth/2)
				newContainerPos.x -= containerRightPos.x - borderWidth/2;  


			//set position in local coordinates
			Arrow.transform.localPosition = newArrowPos;
			Container.transform.localPosition = newContainerPos;
		}

		Vector2 CalculateNewPivotPosition (Vector2 pivotPosition, UIWidget widget, Vector2 newPivotOffset)
		{
			return CalculatePivotPosition (pivotPosition, widget.pivotOffset, newPivotOffset, widget.localSize);
		}

		Vector2 CalculateOriginalPivotPosition (Vector2 pivotPosition, Vector2 pivotOffset, UIWidget widget)
		{
			return CalculatePivotPosition(pivotPosition, pivotOffset, widget.pivotOffset, widget.localSize);
		}

		/// <summary>
		/// Moves a position between two pivots of a box: size (100, 40) going from (0.5, 0.5) to
		/// (0, 0.5) shifts it by (-50, 0). CalculateNewPivotPosition goes from the widget's pivot
		/// to a given one, and CalculateOriginalPivotPosition does the reverse.
		/// </summary>
		Vector2 CalculatePivotPosition(Vector2 currentPivotPosition, Vector2 currentPivotOffset, Vector2 newPivotOffset, Vector2 size)
		{
			var pivotOffset = newPivotOffset - currentPivotOffset;
			var offset = new Vector2(size.x * pivotOffset.x, size.y * pivotOffset.y);
			return currentPivotPosition + offset;
		}
	}
}
