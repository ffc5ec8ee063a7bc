/*
 * Scrolls a CameraSlider to its bottom (proportion 1) when enabled and when a form animation ends.
 * It also does so when the bound context list changes, if the camera is already near the bottom
 * and the chat panel is not shown. Without form animation, Start does the first reset itself after
 * three frames. Handling of list changes waits for end of frame, so the camera position reflects
 * the new content before it is tested.
 */
using System.Collections;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Dependencies.Utility;
using Assets.Views;
using Assets.Views.Base.Common.Animations;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.Model.Common.Logging;

namespace Assets.Views.NGUI.Controls
{
	public class CameraDownSlider : MonoBehaviour, IAnimationFormHandler
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public CameraSlider Slider;
		public ContextListBinding ContextListBinding;
		public ChatHeightModifier ChatHeightModifier;

		[Range(0f, 10f)]
		public float ScreensFromBottomToReset;

		public void SetNewSettings(ContextListBinding source, UIWidget widget)
		{
			Slider.ConstraintWidget = widget;
			Slider.DraggableCamera.rootForBounds = widget.transform;

			if (ContextListBinding)
			{
				// Unsubscribes from the old binding first; source and widget must be non-null,
				// since both are used unconditionally.
				ContextListBinding.ListUpdated -= OnItemsChange;
			}
			ContextListBinding = source;
			ContextListBinding.ListUpdated += OnItemsChange;
		}

		protected IEnumerator Start()
		{
			if (!SingletonBehavior<AppViewBase>.Instance.Settings.EnableFormAnimation)
			{
				yield return null;
				yield return null;
				yield return null;
				Exec();
			}
			if (ContextListBinding)
			{
				ContextListBinding.ListUpdated -= OnItemsChange;
				// Removing before adding keeps a single subscription if SetNewSettings already
				// subscribed this binding.
				ContextListBinding.ListUpdated += OnItemsChange;
			}
		}

		protected void OnDestroy()
		{
			if (ContextListBinding)
			{
				ContextListBinding.ListUpdated -= OnItemsChange;
			}
		}

		protected void OnEnable()
		{
			StartCoroutine(SliderCoroutine());
		}

		protected IEnumerator SliderCoroutine()
		{
			yield return new WaitForEndOfFrame();
			Exec();
		}

		private void OnItemsChange(SmartIEnumerable<IContext> changed)
		{
			if (!gameObject.activeInHierarchy)
			{
				return;
			}
			StartCoroutine(OnChangeCoroutine());
		}

		protected IEnumerator OnChangeCoroutine()
		{
			// Waiting of changes was applied to position of camera;
			yield return new WaitForEndOfFrame();

			var camPos = Slider.CameraPosition.y;
			var bottom = Slider.BottomEdgeY;

			if (!ChatHeightModifier)
			{
				Log.Error("CameraDownSlider: ChatHeightModifier isn't set. Do it!");
			}

			var lowerThanBottom = camPos < bottom;
			// Example: bottom 2, camera height 4, ScreensFromBottomToReset 1: camPos 5 gives 1 < 2
			// and resets, while camPos 7 gives 3 and stays.
			var lowEnoughToReset = camPos - Slider.CameraHeight * ScreensFromBottomToReset < bottom;
			// A missing ChatHeightModifier only logs an error and counts as unlocked, so the reset
			// still happens.
			var isLocked = ChatHeightModifier && ChatHeightModifier.IsShown;

			if (lowerThanBottom || lowEnoughToReset)
			{
				if (!isLocked)
				{
					Exec();
				}
			}
		}

		[ContextMenu("Execute")]
		public void Exec()
		{
			if (Slider)
			{
				Slider.MoveProportionally(1f);
			}
		}

		public void StartAnimation() { }

		public void EndAnimation()
		{
			Exec();
		}
	}
}
