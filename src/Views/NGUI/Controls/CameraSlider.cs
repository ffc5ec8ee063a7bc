/*
 * Maps a 0-to-1 proportion onto a vertical camera position inside ConstraintWidget's world
 * corners, keeping the camera's half height inside the widget at both ends.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
	public class CameraSlider : MonoBehaviour
	{
		public UIDraggableCamera DraggableCamera;
		public UIWidget ConstraintWidget;

		private float _cameraHeight;

		public float CameraHeight
		{
			get
			{
				// Height is measured once, from the viewport's bottom and top at the near plane,
				// and then cached; it is not recomputed after the camera changes.
				if (_cameraHeight < float.Epsilon)
				{
					var camera = DraggableCamera.GetComponent<Camera>();
					var bottomLeft = camera.ViewportToWorldPoint(new Vector3(1, 0, camera.nearClipPlane));
					var topLeft = camera.ViewportToWorldPoint(new Vector3(1, 1, camera.nearClipPlane));
					_cameraHeight = topLeft.y - bottomLeft.y;
				}
				return _cameraHeight;
			}
		}

		public float ContainerTopY
		{
			get { return ConstraintWidget.worldCorners[1].y; }
		}

		public float ContainerBottomY
		{
			get { return ConstraintWidget.worldCorners[0].y; }
		}

		public float TopEdgeY
		{
			get { return ContainerTopY - CameraHeight/2f; }
		}

		public float BottomEdgeY
		{
			get { return ContainerBottomY + CameraHeight/2f; }
		}

		public Vector2 CameraPosition
		{
			get { return DraggableCamera.transform.position; }
		}

		public float ConstraintWorldHeight
		{
			get { return TopEdgeY - BottomEdgeY; }
		}

		private float CurrentPosition
		{
			get { return (TopEdgeY - DraggableCamera.transform.position.y)/ConstraintWorldHeight; }
		}

		public void MoveProportionally(float proportion)
		{
			if (!DraggableCamera || !ConstraintWidget)
			{
				return;
			}
			proportion = Mathf.Clamp01(proportion);
			// Example: widget y 0 to 10 and camera height 4 give TopEdgeY 8 and BottomEdgeY 2, so
			// proportion 0.5 gives y 5; proportion 0 is the top.
			var yCorrected = TopEdgeY - ConstraintWorldHeight*proportion;
			DraggableCamera.transform.position = new Vector3(CameraPosition.x, yCorrected);
		}
	}
}
