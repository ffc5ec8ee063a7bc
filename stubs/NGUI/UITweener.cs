// Stand-in for NGUI's UITweener: advances a factor from 0 to 1 (or back) over duration seconds and calls the finish callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public Style style = Style.Once;
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));

	/// <summary>Unscaled time is used so that a tween of Time.timeScale still ends.</summary>
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1f;

	readonly List<Action> mOnFinished = new List<Action>();
	bool mStarted;
	float mDelayLeft;
	float mDuration;
	float mAmountPerDelta = 1000f;
	float mFactor;
	bool mResetOnEnable;

	/// <summary>When set, every enable starts the tween over from its beginning.</summary>
	public bool ResetOnEnable
	{
		get { return mResetOnEnable; }
		set
		{
			mResetOnEnable = value;
			if (value && enabled) Restart();
		}
	}

	public float amountPerDelta
	{
		get
		{
			if (mDuration != duration)
			{
				mDuration = duration;
				mAmountPerDelta = Mathf.Abs(duration > 0f ? 1f / duration : 1000f) * Mathf.Sign(mAmountPerDelta);
			}
			return mAmountPerDelta;
		}
	}

	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	float DeltaTime { get { return ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime; } }

	protected virtual void OnEnable()
	{
		if (mResetOnEnable) Restart();
	}

	void Restart()
	{
		mStarted = false;
		mFactor = amountPerDelta < 0f ? 1f : 0f;
	}

	void Update()
	{
		if (!mStarted)
		{
			mStarted = true;
			mDelayLeft = delay;
		}
		if (mDelayLeft > 0f)
		{
			mDelayLeft -= DeltaTime;
			return;
		}

		mFactor += amountPerDelta * DeltaTime;
		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f) { mFactor = 1f - (mFactor - Mathf.Floor(mFactor)); mAmountPerDelta = -mAmountPerDelta; }
			else if (mFactor < 0f) { mFactor = -mFactor; mFactor -= Mathf.Floor(mFactor); mAmountPerDelta = -mAmountPerDelta; }
		}

		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			foreach (var callback in mOnFinished.ToArray()) callback();
		}
		else Sample(mFactor, false);
	}

	/// <summary>Replaces the finish callbacks with this one.</summary>
	public void SetOnFinished(Action del)
	{
		mOnFinished.Clear();
		mOnFinished.Add(del);
	}

	/// <summary>Adds a finish callback; the same callback is kept once.</summary>
	public void AddOnFinished(Action del)
	{
		if (!mOnFinished.Contains(del)) mOnFinished.Add(del);
	}

	/// <summary>Stops where it is, without calling the finish callbacks; playing again continues from here.</summary>
	public void Stop()
	{
		enabled = false;
	}

	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(val) : val, isFinished);
	}

	public void PlayForward() { Play(true); }

	public void PlayReverse() { Play(false); }

	public virtual void Play(bool forward)
	{
		mAmountPerDelta = Mathf.Abs(amountPerDelta);
		if (!forward) mAmountPerDelta = -mAmountPerDelta;
		enabled = true;
		Update();
	}

	public void ResetToBeginning()
	{
		Restart();
		Sample(mFactor, false);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	public virtual void SetStartToCurrentValue() { }

	public virtual void SetEndToCurrentValue() { }

	/// <summary>Starts a tween of type T on the object, restarting it if the object has one.</summary>
	public static T Begin<T>(GameObject go, float duration, AnimationCurve curve = null) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mAmountPerDelta = Mathf.Abs(comp.amountPerDelta);
		comp.style = Style.Once;
		if (curve != null) comp.animationCurve = curve;
		comp.enabled = true;
		return comp;
	}
}
