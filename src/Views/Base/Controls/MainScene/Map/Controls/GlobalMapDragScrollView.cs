/*
 * After each camera drag finishes, pulls the drag camera back inside a square of MaxMapPosition
 * cells around the origin. The cell size depends on the global map mode, so the limit in world
 * units changes with the mode. The drag-finished handler is attached in OnEnable and detached in
 * OnDisable.
 */
using System;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;
using Assets.Views.Controls;
using Assets.ViewModel;
using Assets.Views.NGUI.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;

namespace Assets.Views.Base.Controls.MainScene.Map.Controls
{
	public class GlobalMapDragScrollView : DragHandler
	{
		public int MaxMapPosition = 100000;

		protected void OnEnable()
		{
			if (DragCamera)
			{
				DragCamera.OnCameraDragFinished += CameraDragFinished;
			}
		}

		protected void OnDisable()
		{
			if (DragCamera)
			{
				DragCamera.OnCameraDragFinished -= CameraDragFinished;
			}
		}

		public void CameraDragFinished()
		{
			var globalMapMode = (GlobalMapContext.GlobalMapStates) AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode;
			var cellSize = globalMapMode == GlobalMapContext.GlobalMapStates.Resources
						   ? GlobalMapUtils.CellSize
						   : GlobalMapUtils.MapTowerCellSize;
			// For example, with the default of 100000 and a cell size of 2, the limit is 200000 on
			// both axes.
			var maxPosition = MaxMapPosition * cellSize;
			var curPosition = DragCamera.transform.localPosition;
			// A camera already inside the limit is not moved at all.
			if (Math.Abs(curPosition.x) > maxPosition || Math.Abs(curPosition.y) > maxPosition)
			{
				ConstrainToMaxPos(maxPosition, curPosition);
			}
		}

		public void ConstrainToMaxPos(float maxPosition, Vector3 curPosition)
		{
			if (!DragCamera) return;

			// Each axis is clamped on its own and keeps its sign, so (-250000, 10, z) with a limit
			// of 200000 becomes (-200000, 10, z). Mathf.Sign returns 1 for zero, which has no
			// effect because zero is never clamped.
			var signZeroX = Mathf.Sign(curPosition.x);
			var signZeroY = Mathf.Sign(curPosition.y);
			var resultPosition = new Vector3(Mathf.Min(Mathf.Abs(curPosition.x), maxPosition)*signZeroX,
				Mathf.Min(Mathf.Abs(curPosition.y), maxPosition)*signZeroY, curPosition.z);
			DragCamera.MoveCameraWithTweener(resultPosition, null, false);
		}
	}
}
