/*
 * Tweens the HSV value of the UIWidget on the same object between from and to, driven by the
 * UITweener factor.
 */
using System;
using UnityEngine;

namespace Assets.Views.Controls
{
	[AddComponentMenu("Braredex/Tween/Tween HSV")]
	public class TweenHsv : UITweener
	{
		public Vector3 from = new Vector3(0f, 1f, 1f);
		public Vector3 to = new Vector3(0f, 1f, 1f);
		
		private bool mCached;
		private UIWidget mWidget;

		private void Cache()
		{
			mCached = true;
			mWidget = GetComponent<UIWidget>();
			// mCached is already true when this throws, so later reads of value return HSVzero and
			// writes are ignored instead of throwing again.
			if (mWidget == null)
				throw new NullReferenceException("GameObject must containe UIWidget");
		}

		public Vector3 value
		{
			get
			{
				if (!mCached) Cache();
				if (mWidget != null) return mWidget.Hsv;
				return UIGeometry.HSVzero;
			}
			set
			{
				if (!mCached) Cache();
				if (mWidget != null) mWidget.Hsv = value;
			}
		}

		/// <summary>
		/// Lerps each component, e.g. halfway from (0,1,1) to (0,1.2,1.2) gives (0,1.1,1.1).
		/// </summary>
		protected override void OnUpdate (float factor, bool isFinished) { value = Vector3.Lerp(from, to, factor); }

		static public TweenHsv Begin (GameObject go, float duration, Vector3 hsv)
		{
			TweenHsv comp = UITweener.Begin<TweenHsv>(go, duration);
			comp.from = comp.value;
			comp.to = hsv;

			// A zero or negative duration jumps straight to the target and leaves the tween
			// disabled.
			if (duration <= 0f)
			{
				comp.Sample(1f, true);
				comp.enabled = false;
			}
			return comp;
		}

		[ContextMenu("Set 'From' to current value")]
		public override void SetStartToCurrentValue () { @from = value; }

		[ContextMenu("Set 'To' to current value")]
		public override void SetEndToCurrentValue () { @to = value; }

		[ContextMenu("Assume value of 'From'")]
		void SetCurrentValueToStart () { value = from; }

		[ContextMenu("Assume value of 'To'")]
		void SetCurrentValueToEnd () { value = to; }
	}
}
