/*
 * Tweens a target widget's HSV on hover, press and drag like the sprite-swapping button, but with
 * no sprites, no collider checks and no disabled handling. Every input message changes state
 * whatever the enabled state. Flags can lock each channel: before a tween starts, a locked channel
 * is copied from the widget into the default, hover and pressed targets, so the tween leaves it
 * unchanged. Hue shift is locked by default. OnInit finds the widget and captures its HSV. Until
 * it has run, SetState does nothing.
 */
using System;
using UnityEngine;

namespace Assets.Views.Controls
{
    /// <summary>
    /// Attach this script as a parent of some UI element and hook the messages to it.
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("Braredex/Buttons/Button HSV Simple")]
    public class ButtonHsvSimple : UIWidgetContainer
    {
        public string DisabledButtonSprite;
        /// <summary>
        /// Widget binded to a button
        /// </summary>
        public GameObject tweenTarget;
        /// <summary>
        /// HueShift set in ResetDefaultColor method
        /// </summary>
        protected Vector3 mStartingHsv;
        /// <summary>
        /// Hsv (hue shift, saturation, brightness) when button enabled
        /// </summary>
        protected Vector3 mDefaultHsv;
        /// <summary>
        /// defaultHsv was initialized
        /// </summary>
        protected bool mInitDone;
        /// <summary>
        /// tweenTarget, but UIWidget type
        /// </summary>
        protected UIWidget mWidget;
        /// <summary>
        /// Button state
        /// </summary>
        protected State mState;
        /// <summary>
        /// Update hue shift
        /// </summary>
        public bool UpdateHueShift = false;
        protected UISprite _currentSprite;
        /// <summary>
        /// Apply pixel perfection checks for UISprites
        /// </summary>
        public bool pixelSnap;
        [NonSerialized] private UISprite mSprite;
        /// <summary>
        /// HSV (hue shift, saturation, brightness) for hover animation
        /// </summary>
        public Vector3 hover = new Vector3(0f, 1.2f, 1.2f);
        /// <summary>
        /// HSV for pressed animation
        /// </summary>
        public Vector3 pressed = new Vector3(0f, 1.5f, 1.5f);
        /// <summary>
        /// Speed of HSV animation
        /// </summary>
        public float duration = 0.1f;
        /// <summary>
        /// Update saturation
        /// </summary>
        public bool UpdateSaturation = true;
        /// <summary>
        /// Update brightness
        /// </summary>
        public bool UpdateBrightness = true;

        public enum State
        {
            Normal,
            Hover,
            Pressed,
            Disabled,
        }

        /// <summary>
        /// Button's current state.
        /// </summary>
        public State state
        {
            get { return mState; }
            set { SetState(value, false); }
        }

        /// <summary>
        /// Initial Hsv, always call in order to avoid null reference-exception
        /// </summary>
        public Vector3 defaultHsv
        {
            get
            {
                if (!mInitDone)
                    OnInit();
                return mDefaultHsv;
            }
            set
            {
                if (!mInitDone)
                    OnInit();
                mDefaultHsv = value;
                // Setting mState to Disabled first makes the following SetState see a change, so
                // the current state's tween restarts with the new default. In the Disabled state
                // nothing is tweened.
                var st = mState;
                mState = State.Disabled;
                SetState(st, false);
            }
        }

        /// <summary>
        /// Set initial state
        /// </summary>
        public void ResetDefaultColor()
        {
            defaultHsv = mStartingHsv;
        }

        private void Awake()
        {
            if (!mInitDone)
                OnInit();
        }

        private void Start()
        {
            // The state already starts as Normal, so this call starts no tween unless the state
            // changed before Start.
            SetState(State.Normal, true);
        }

        public virtual void SetState(State newState, bool instant)
        {
            // Nothing happens until OnInit has found the widget (any UIWidget, not only a sprite).
            if (mWidget == null)
            {
                return;
            }

            if (!mInitDone)
            {
                mInitDone = true;
                OnInit();
            }

            if (mState != newState)
            {
                mState = newState;

                // Each locked channel copies the widget's live value into the same channel of the
                // default, pressed and hover vectors. For example, with saturation locked and the
                // widget at 0.8, hover (0, 1.2, 1.2) becomes (x, 0.8, 1.2). The public fields keep
                // the copied values.
                if (!UpdateHueShift && mWidget != null)
                    mDefaultHsv.x = pressed.x = hover.x = mWidget.HueShift;
                if (!UpdateSaturation && mWidget != null)
                    mDefaultHsv.y = pressed.y = hover.y = mWidget.Saturation;
                if (!UpdateBrightness && mWidget != null)
                    mDefaultHsv.z = pressed.z = hover.z = mWidget.Brightness;

                TweenHsv tc;

                switch (mState)
                {
                    case State.Hover:
                        tc = TweenHsv.Begin(tweenTarget, duration, hover);
                        break;
                    case State.Pressed:
                        tc = TweenHsv.Begin(tweenTarget, duration, pressed);
                        break;
                    // Both Normal and Disabled tween back to the default HSV.
                    default:
                        tc = TweenHsv.Begin(tweenTarget, duration, mDefaultHsv);
                        break;
                }

                // An instant change jumps the tween to its end value and stops it.
                if (instant && tc != null)
                {
                    tc.value = tc.to;
                    tc.enabled = false;
                }
            }
        }

        public virtual void OnInit()
        {
            mInitDone = true;

            // Without an explicit target, the button's own GameObject is tweened.
            if (tweenTarget == null)
                tweenTarget = this.gameObject;

            mWidget = tweenTarget.GetComponent<UIWidget>();
            if (mWidget != null)
            {
                mDefaultHsv = mWidget.Hsv;
                mStartingHsv = mDefaultHsv;
            }
            else
            {
                throw new NullReferenceException("Button must containe UIWidget");
            }
            mSprite = mWidget as UISprite;
        }

        protected virtual void OnEnable()
        {
            if (mInitDone)
            {
                // On re-enable, hover is restored from the selected object for controllers or the
                // hovered object for mouse; any other scheme returns to Normal.
                if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
                {
                    OnHover(UICamera.selectedObject == gameObject);
                }
                else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse)
                {
                    OnHover(UICamera.hoveredObject == gameObject);
                }
                else SetState(State.Normal, false);
            }
        }

        protected virtual void OnHover(bool isOver)
        {
            if (!mInitDone)
                OnInit();

            if (tweenTarget != null)
                SetState(isOver ? State.Hover : State.Normal, false);
        }

        protected virtual void OnPress(bool isPressed)
        {
            if (UICamera.currentTouch != null)
            {
                if (!mInitDone)
                    OnInit();

                if (tweenTarget != null)
                {
                    if (isPressed)
                    {
                        SetState(State.Pressed, false);
                    }
                    else if (UICamera.currentTouch.current == gameObject)
                    {
                        // Button was pressed and now is released
                        if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
                        {
                            SetState(State.Hover, false);
                        }
                        else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse)
                        {
                            if (UICamera.hoveredObject == gameObject) SetState(State.Hover, false);
                            else SetState(State.Normal, false);
                        }
                        else SetState(State.Normal, false);
                    }
                    else SetState(State.Normal, false);
                }
            }
        }

        protected virtual void OnDragOver()
        {
            // Only the touch that pressed this button moves it back into Pressed when dragged over
            // again.
            if (UICamera.currentTouch.pressed == gameObject)
            {
                if (!mInitDone)
                    OnInit();

                if (tweenTarget != null)
                    SetState(State.Pressed, false);
            }
        }

        protected virtual void OnDragOut()
        {
            if (UICamera.currentTouch.pressed != gameObject) return;

            if (!mInitDone)
                OnInit();

            if (tweenTarget != null)
                SetState(State.Normal, false);
        }

        protected virtual void OnSelect(bool isSelected)
        {
            // Selection drives hover only for controllers, but losing selection clears hover under
            // any scheme.
            if (!isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller)
            {
                if (tweenTarget != null) OnHover(isSelected);
            }
        }
    }
}
