/*
 * Fits an orthographic camera's viewport to the vertical span of CropRect, measured against
 * RootRect, then updates an optional widget's anchors and raises OnExecute. The Execute setting
 * chooses which Unity callback runs it; Custom leaves it to callers, such as the end of a form
 * animation. During a form animation the reset widget is hidden, and it is shown again after Exec.
 */
using System;
using System.Collections;
using Assets.Views.Base.Common.Animations;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
	public class CameraToWidgetResizer : MonoBehaviour, IAnimationFormHandler
	{
		public Camera Camera;
		public UIRect CropRect;
		public UIRect RootRect;
		public UIWidget ResetWidgetAfterExecution;
		public bool CompensateScale = true;

		public ExecuteOn Execute = ExecuteOn.Custom;

		public event Action OnExecute;

		public enum ExecuteOn
		{
			OnAwake,
			OnStart,
			OnEnable,
			OnUpdate,
			OnLateUpdate,
			WaitForEndOfFrameOnStart,
			WaitForEndOfFrameOnEnable,
			Custom
		}

		public bool IsInaccessible;

		[ContextMenu("Execute")]
		public void Exec()
		{
			// RootRect defaults to the UIPanel on CropRect's root and keeps it; without CropRect
			// or a root panel, nothing is changed.
			IsInaccessible = !CropRect || !(RootRect = RootRect ?? CropRect.root.GetComponent<UIPanel>());
			if (IsInaccessible)
			{
				return;
			}

			var uiCam = Camera.GetComponent<UICamera>();
			if (uiCam)
			{
				uiCam.enabled = true;
			}

			// NGUI Space
			var rootMinY = RootRect.worldCorners[0].y;
			var rootMaxY = RootRect.worldCorners[1].y;
			var rootHeight = rootMaxY - rootMinY;

			var cropMinY = CropRect.worldCorners[0].y;
			var cropMaxY = CropRect.worldCorners[1].y;
			var cropHeight = cropMaxY - cropMinY;

			var dMinY = cropMinY - rootMinY;

			// Example: root y -5 to 5 and crop y -3 to 2 give yRatio 0.2 and heightRatio 0.5, so
			// the viewport is (0, 0.2, 1, 0.5).
			var yRatio = dMinY / rootHeight;
			var heightRatio = cropHeight / rootHeight;

			Camera.orthographic = true;
			// Viewport resizing
			Camera.rect = new Rect(0, yRatio, 1, heightRatio);

			if (CompensateScale)
			{
				var rect = Camera.rect;
				// When the viewport spills past the bottom or the top, the overflow is subtracted
				// from the orthographic size: a rect y of -0.1 with height 0.5 gives size 0.4.
				var yOversize = rect.y < 0f;
				var sizeOversize = rect.y + rect.height > 1f;
				var compensateShift = 0f;
				if (yOversize)
				{
					compensateShift = Mathf.Abs(rect.y);
				}
				else if (sizeOversize)
				{
					compensateShift = rect.y + rect.height - 1f;
				}

				// Scale compensation for camera viewport.
				Camera.orthographicSize = heightRatio - compensateShift;
			}

			if (ResetWidgetAfterExecution)
				ResetWidgetAfterExecution.UpdateAnchors();

			if (OnExecute != null)
				OnExecute();
		}

		protected virtual void Awake()
		{
			if (Execute == ExecuteOn.OnAwake)
			{
				Exec();
			}
		}

		protected virtual IEnumerator Start()
		{
			switch (Execute)
			{
				case ExecuteOn.WaitForEndOfFrameOnStart:
					yield return new WaitForEndOfFrame();
					Exec();
					break;
				case ExecuteOn.OnStart:
					Exec();
					break;
			}
		}

		protected virtual void OnEnable()
		{
			switch (Execute)
			{
				case ExecuteOn.OnEnable:
					Exec();
					break;
				case ExecuteOn.WaitForEndOfFrameOnEnable:
					// Started by name, so renaming WaitForEndOfFrameOnEnable breaks this case
					// without a compile error.
					StartCoroutine("WaitForEndOfFrameOnEnable");
					break;
			}
		}

		protected IEnumerator WaitForEndOfFrameOnEnable()
		{
			yield return new WaitForEndOfFrame();
			Exec();
		}

		protected void Update()
		{
			// OnUpdate and OnLateUpdate re-run the full resize every frame.
			if (Execute == ExecuteOn.OnUpdate)
			{
				Exec();
			}
		}

		protected void LateUpdate()
		{
			if (Execute == ExecuteOn.OnLateUpdate)
			{
				Exec();
			}
		}

		public void StartAnimation()
		{
			if (ResetWidgetAfterExecution)
				ResetWidgetAfterExecution.alpha = 0;
		}

		public void EndAnimation()
		{
			Exec();
			if (ResetWidgetAfterExecution)
				ResetWidgetAfterExecution.alpha = 1;
		}
	}
}
