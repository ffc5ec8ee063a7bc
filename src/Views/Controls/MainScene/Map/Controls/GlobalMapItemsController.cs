/*
 * Base for components that own global map item views. It holds what the items read: template, drag
 * scroll view, fade duration and current camera. Enabling runs the subclass's smooth activation,
 * and disabling sets ActivationRunning to false. Scroll moves use the Tween's animation curve.
 */
using Assets.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Map.Controls
{
	public abstract class GlobalMapItemsController : MonoBehaviour
	{
		/// <summary>
		/// Kept out of Unity serialization, so it exists only at runtime.
		/// </summary>
		[System.NonSerialized]
		public readonly BoolProperty ActivationRunning = new BoolProperty();
		public GameObject Template;
		public UIDragScrollView DragScrollView;
		public ScrollView ScrollView;
		public float ItemShowDuration = 1;
		public TweenPosition Tween;

		public CameraZoom CurrentCamera;

		public void MoveScrollViewToPos(Vector3 pos, Vector3 offset, System.Action callback)
		{
			ScrollView.MoveSmoothByTweener(pos, offset, Tween.animationCurve, callback);
		}

		public void ResetObjectsOffset()
		{
			ScrollView.ResetObjectsOffset();
		}

		protected abstract void ActivateObjectsSmoothly();

		protected virtual void OnDisable()
		{
			ActivationRunning.Set(false);
		}

		protected virtual void OnEnable()
		{
			ActivateObjectsSmoothly();
		}
	}
}
