/*
 * Keeps a draggable camera's viewport and bounds in step with size changes of this widget and of
 * the resizer's crop rect; with no WidgetResizer, nothing is hooked.
 */
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
	[RequireComponent(typeof (UIWidget))]
	public class CameraScrollController : DepthSetter
	{
		public UIDraggableCamera DraggableCamera;
		public CameraToWidgetResizer WidgetResizer;

		public void Start()
		{
			if (!WidgetResizer)
				return;

			WidgetResizer.CropRect.OnSizeChanged += ResizeCameraRect;
			GetComponent<UIWidget>().OnSizeChanged += ResizeCameraRect;
		}

		private void ResizeCameraRect()
		{
			//Correct land of clicked units (calculates Viewport Rect)
			WidgetResizer.Exec();

			//Correct max_size value
			DraggableCamera.ConstrainToBounds(true);
		}
	}
}
