/*
 * Extends the NGUI draggable camera so it clamps itself to its bounds on start and, when
 * SubscribeToBounds is set, again whenever the bounds root's UIRect moves or resizes. LateUpdate
 * compares the transform position with the previous frame's and raises OnDrag with the difference
 * while the camera is pressed.
 */
using System;
using UnityEngine;

namespace Assets.Views.Controls
{
	public class DraggableCamera : UIDraggableCamera
	{
		public bool SubscribeToBounds;
		public bool ConstraintOnStart = true;

		/// <summary>
		/// Raised each frame the user's drag has moved the camera, with the distance moved.
		/// </summary>
		public event Action<Vector2> OnDrag;

		private Vector3 _lastPosition;

		protected override void Start()
		{
			base.Start();
			if (ConstraintOnStart)
			{
				ConstrainToBounds(true);
			}
		}

		protected void OnEnable()
		{
			if (!SubscribeToBounds)
			{
				return;
			}

			var uiRect = rootForBounds.GetComponent<UIRect>();
			if (uiRect == null)
			{
				return;
			}

			uiRect.OnPositionChanged += OnBoundsChanged;
			uiRect.OnSizeChanged += OnBoundsChanged;
		}

		protected void OnDisable()
		{
			if (!SubscribeToBounds)
			{
				return;
			}

			var uiRect = rootForBounds.GetComponent<UIRect>();
			if (uiRect == null)
			{
				return;
			}

			uiRect.OnPositionChanged -= OnBoundsChanged;
			uiRect.OnSizeChanged -= OnBoundsChanged;
		}

		protected void LateUpdate()
		{
			var position = transform.position;
			// _lastPosition is refreshed every frame even when not pressed, so the first delta
			// after a press covers only the movement since the previous frame.
			if (mPressed && position != _lastPosition && OnDrag != null)
			{
				OnDrag(position - _lastPosition);
			}
			_lastPosition = position;
		}

		private void OnBoundsChanged()
		{
			ConstrainToBounds(true);
		}
	}
}
