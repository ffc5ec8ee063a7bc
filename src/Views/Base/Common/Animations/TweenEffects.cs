/*
 * On every tween update, moves the RenderImage brightness, saturation and contrast, and the global
 * time scale, from their from values toward their to values by the tween factor.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
	public class TweenEffects : UITweener
	{
	    public RenderImage RenderImage;

	    public bool Enable = true;

	    public bool EnableColorEffects = true;

	    [Range(0.0f, 1.5f)]
	    public float fromBrightness = 1.0f;
	    [Range(0.0f, 1.5f)]
	    public float toBrightness = 1.0f;

	    [Range(0.0f, 2.0f)]
	    public float fromSaturation = 1.0f;
	    [Range(0.0f, 2.0f)]
	    public float toSaturation = 1.0f;

	    [Range(0.0f, 3.0f)]
	    public float fromContrast = 1.0f;
	    [Range(0.0f, 3.0f)]
	    public float toContrast = 1.0f;

	    [Range(0.0f, 3.0f)]
	    public float fromTimescale = 1.0f;
	    [Range(0.0f, 3.0f)]
	    public float toTimescale = 1.0f;

		protected override void OnUpdate(float factor, bool isFinished)
        {
            // If RenderImage is missing or destroyed, the colour values are skipped, but the time
            // scale is still changed.
            if (RenderImage)
            {
                RenderImage.brightnessAmount = Mathf.Lerp(fromBrightness, toBrightness, factor);
                RenderImage.saturationAmount = Mathf.Lerp(fromSaturation, toSaturation, factor);
                RenderImage.contrastAmount = Mathf.Lerp(fromContrast, toContrast, factor);
            }

            // Time.timeScale is global, so this slows or speeds the whole game and keeps the last
            // value after the tween stops.
            Time.timeScale = Mathf.Lerp(fromTimescale, toTimescale, factor);
		}
	}
}
