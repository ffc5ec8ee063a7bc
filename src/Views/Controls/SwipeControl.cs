/*
 * Reports swipes while a press is held: each frame Update compares the pointer with the position
 * saved on press and raises a directional event on every frame the distance exceeds
 * MinResponceValue. Release raises None with true on both events to mark the end.
 */
using System;
using UnityEngine;

namespace Assets.Views.Controls
{
	public class SwipeControl : MonoBehaviour
	{
		#region Enums

		public enum SwipeDirection
		{
			Up,
			Down,
			Left,
			Right,
			None
		}

		#endregion

		public event Action<SwipeDirection, Boolean> OnHorisontalSwipe;
		public event Action<SwipeDirection, Boolean> OnVertiacalSwipe;
		public float MinResponceValue = 40f;
		private Boolean _isTouched;
		private Vector2 _startPos;


		protected virtual void Update()
		{
			if (!_isTouched)
				return;

			// Differences of absolute coordinates: starting at x 100 and moving to 160 gives -60,
			// which passes the default 40 and reports Right.
			float valueY = Math.Abs(_startPos.y) - Math.Abs(Input.mousePosition.y);
			float valueX = Math.Abs(_startPos.x) - Math.Abs(Input.mousePosition.x);

			if (OnHorisontalSwipe != null)
			{
				if (Math.Abs(valueX) > MinResponceValue)
				{
					OnHorisontalSwipe(valueX < 0 ? SwipeDirection.Right : SwipeDirection.Left, false);
				}
			}
			if (OnVertiacalSwipe != null)
			{
				if (Math.Abs(valueY) > MinResponceValue)
				{
					OnVertiacalSwipe(valueY > 0 ? SwipeDirection.Down : SwipeDirection.Up, false);
				}
			}
		}

		protected virtual void OnPress(Boolean isDown)
		{
			_isTouched = isDown;
			if (_isTouched)
			{
				_startPos = Input.mousePosition;
			}
			else
			{
				if (OnVertiacalSwipe != null)
				{
					OnVertiacalSwipe(SwipeDirection.None, true);
				}
				if (OnHorisontalSwipe != null)
				{
					OnHorisontalSwipe(SwipeDirection.None, true);
				}
			}
		}
	}
}
