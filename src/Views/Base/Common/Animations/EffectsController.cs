/*
 * Tweens the render image's brightness, saturation and contrast together with Time.timeScale to
 * enter or leave slow motion, and passes the change on to the sound timeline. EffectsEnable and
 * EffectsDisable both take the current colour values and time scale as the tween's start. Enable
 * heads for the configured amounts and the requested scale, Disable for 1 everywhere, both over
 * TweenDuration. Both return without changing anything, sound included, when the render image or
 * tweener is missing or Enable is false. The public slow-motion methods are thin wrappers over
 * these two.
 */
using System;

using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
    /// <summary>
    /// Контроллер для работы с эффектами постобработки и ускорения/замедления времени
    /// </summary>
    public class EffectsController : MonoBehaviour
    {
        /// <summary>
        /// Состояние нормального потока времени
        /// </summary>
        public const float NormalTimescale = 1f;

        /// <summary>
        /// Source of the current colour values, and the object the tweener drives.
        /// </summary>
        public RenderImage RenderImage;
        public TweenEffects EffectsTweener;

        /// <summary>
        /// Включить эффекты
        /// </summary>
        public bool Enable = true;

        /// <summary>
        /// Влючить эффекты цвета
        /// </summary>
        public bool EnableColorEffects = true;

        /// <summary>
        /// Целевой мультипликатор потока времени для slowmotion
        /// </summary>
        [Range(0f,1f)]
        public float SlowTimescale = 0.5f;

        /// <summary>
        /// Slow-motion targets for the render image; EffectsDisable tweens all three back to 1.
        /// </summary>
        [Range(0f, 1.5f)]
        public float BrightnessAmount = 1f;

        [Range(0f, 2f)]
        public float SaturationAmount = 1f;

        [Range(0f, 3f)]
        public float ContrastAmount = 1f;

        /// <summary>
        /// Used both for entering and for leaving slow motion.
        /// </summary>
        [Range(0f, 3f)]
        public float TweenDuration = 0.15f;

        /// <summary>
        /// Текущий и единственный контроллер
        /// </summary>
        public static EffectsController Instance { get; private set; }

        /// <summary>
        /// True while the time scale is within 1e-7 of normal. This tolerance is wider than the one
        /// SlowMotionEnabled uses, so a scale off by between 1e-10 and 1e-7 satisfies both.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return Mathf.Abs(Time.timeScale - NormalTimescale) < 1e-7f;
            }
        }

        /// <summary>
        /// Получает глобальное состояние замедленного/ускоренного фипова
        /// </summary>
        public static bool SlowMotionEnabled
        {
            get
            {
                return Math.Abs(Time.timeScale - NormalTimescale) > 1e-10f;
            }
        }

        /// <summary>
        /// Every construction overwrites Instance, so the most recently constructed controller is
        /// the one other classes reach.
        /// </summary>
        private EffectsController()
        {
            Instance = this;
        }

        /// <summary>
        /// Включает эффект slow motion
        /// </summary>
        public void EnableSlowMotion()
        {
            EnableSlowMotion(SlowTimescale);
        }

        /// <summary>
        /// Включает эффект slow motion
        /// </summary>
        /// <param name="timeScale">Множитель скорости времени</param>
        public void EnableSlowMotion(float timeScale)
        {
            EffectsEnable(timeScale);
        }

        /// <summary>
        /// Выключает эффекты
        /// </summary>
        public void DisableSlowMotion()
        {
            EffectsDisable();
        }

        /// <summary>
        /// Включает эффекты.
        /// </summary>
        /// <param name="timeScale">Множитель скорости времени</param>
        [ContextMenu("TweenEffects")]
        public void EffectsEnable(float timeScale = 0)
        {
            // Near-zero means the default: EffectsEnable(0) tweens toward SlowTimescale, 0.5
            // unless changed, while EffectsEnable(0.2) tweens toward 0.2.
            if (Math.Abs(timeScale) < 1e-6f)
            {
                timeScale = SlowTimescale;
            }

            if (!RenderImage 
                || !Enable
                || !EffectsTweener)
            {
                return;
            }

            EffectsTweener.RenderImage = RenderImage;

            // Starting from the current values lets a call made mid-transition begin from wherever
            // the image and time scale are now, instead of from fixed values.
            EffectsTweener.fromBrightness = RenderImage.brightnessAmount;
            EffectsTweener.fromSaturation = RenderImage.saturationAmount;
            EffectsTweener.fromContrast = RenderImage.contrastAmount;

            EffectsTweener.fromTimescale = Time.timeScale;

            EffectsTweener.toBrightness = BrightnessAmount;
            EffectsTweener.toSaturation = SaturationAmount;
            EffectsTweener.toContrast = ContrastAmount;

            EffectsTweener.toTimescale = timeScale;

            EffectsTweener.duration = TweenDuration;
            // The flags are copied so the tweener applies the same on and off choices as this
            // controller.
            EffectsTweener.Enable = Enable;
            EffectsTweener.EnableColorEffects = EnableColorEffects;
            EffectsTweener.enabled = true;

            // The sound side receives the resolved scale, so a 0 argument arrives as
            // SlowTimescale.
            PlaySoundTimelineAction.EnableSlowMotion( timeScale );
        }

        /// <summary>
        /// Выключает эффекты.
        /// </summary>
        [ContextMenu("DisableEffects")]
        public void EffectsDisable()
        {
            if (!RenderImage 
                || !Enable
                || !EffectsTweener)
            {
                return;
            }

            EffectsTweener.RenderImage = RenderImage;

            EffectsTweener.fromBrightness = RenderImage.brightnessAmount;
            EffectsTweener.fromSaturation = RenderImage.saturationAmount;
            EffectsTweener.fromContrast = RenderImage.contrastAmount;

            EffectsTweener.fromTimescale = Time.timeScale;

            // 1 is the neutral value restored for each colour setting, matching the field
            // defaults.
            EffectsTweener.toBrightness = 1;
            EffectsTweener.toSaturation = 1;
            EffectsTweener.toContrast = 1;

            EffectsTweener.toTimescale = NormalTimescale;
            
            EffectsTweener.duration = TweenDuration;
            EffectsTweener.Enable = Enable;
            EffectsTweener.EnableColorEffects = EnableColorEffects;
            EffectsTweener.enabled = true;

            PlaySoundTimelineAction.DisableSlowMotion();
        }
    }
}
