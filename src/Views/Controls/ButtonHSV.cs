/*
 * Drives a UI button's look by tweening a target widget's HSV (hue shift, saturation, brightness)
 * and swapping sprite names as its state changes. NGUI input messages (hover, press, drag over or
 * out, select) and enable or disable events all end in SetState. SetState starts a TweenHsv toward
 * the HSV vector for the new state and then applies that state's sprite. OnInit runs lazily from
 * whichever member is used first: it picks the tween target, which must carry a UIWidget, and
 * records that widget's HSV and sprite name as the defaults. Whether the button counts as enabled
 * depends on the component and on its 3D or 2D collider.
 */
using System;
using UnityEngine;

namespace Assets.Views.Controls
{
    /// <summary>
    /// Attach this script as a parent of some UI element and hook the messages to it.
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("Braredex/Buttons/Button HSV")]
    public class ButtonHsv : UIWidgetContainer
    {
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
        /// Current button on which event was executed
        /// </summary>
        public static UIButton current;
        /// <summary>
        /// Sprite when mouse hover button
        /// </summary>
        public string hoverSprite;
        /// <summary>
        /// Sprite when mouse press button
        /// </summary>
        public string pressedSprite;
        /// <summary>
        /// Sprite when button is disabled
        /// </summary>
        public string disabledSprite;
        /// <summary>
        /// Apply pixel perfection checks for UISprites
        /// </summary>
        public bool pixelSnap;
        /// <summary>
        /// Sprite name read from the UISprite in OnInit and shown again whenever the state returns
        /// to Normal.
        /// </summary>
        [NonSerialized] private string mNormalSprite;
        /// <summary>
        /// The widget cast to UISprite; it stays null for non-sprite widgets, and SetSprite then
        /// does nothing.
        /// </summary>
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
        /// HSV for disabled button
        /// </summary>
        public Vector3 disabledHsv = new Vector3(0f, 0f, 1);
        /// <summary>
        /// Speed of HSV animation
        /// </summary>
        public float duration = 0.1f;
        /// <summary>
        /// Update hue shift
        /// </summary>
        public bool UpdateHueShift = true;

        /// <summary>
        /// Normal is the zero value, so a new component already counts as Normal and a first
        /// SetState(Normal) starts no tween.
        /// </summary>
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
            // Assigning the property animates the change, because it passes instant = false.
            set { SetState(value, false); }
        }

        /// <summary>
        /// Initial Hsv, always call in order to avoid null
        /// </summary>
        public Vector3 defaultHsv
        {
            // Reading the default initializes first, so it returns the widget's captured HSV
            // rather than a zero vector.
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
                var st = mState;
                // Setting mState to Disabled first makes SetState see a change, so the current
                // state's tween restarts with the new default. For example, in Normal the widget
                // tweens to the new value. When the button is already Disabled no tween starts,
                // and only the sprite is set.
                mState = State.Disabled;
                SetState(st, false);
            }
        }

        /// <summary>
        /// Whether the collider is currently active.
        /// </summary>
        public virtual bool isEnabled
        {
            // True only if this component is enabled and a 3D collider is enabled; a 2D collider
            // is checked only when the 3D one is missing or off.
            get
            {
                if (!enabled) return false;
                var col = collider;
                if (col && col.enabled) return true;
                var col2D = GetComponent<Collider2D>();
                return col2D && col2D.enabled;
            }
            set
            {
                // The 3D collider is used first, then the 2D one. The component itself is toggled
                // only when it has neither, and that path sets no visual state.
                if (isEnabled != value)
                {
                    var col = collider;

                    if (col != null)
                    {
                        col.enabled = value;
                        SetState(value ? State.Normal : State.Disabled, false);
                    }
                    else
                    {
                        var col2D = GetComponent<Collider2D>();

                        if (col2D != null)
                        {
                            col2D.enabled = value;
                            SetState(value ? State.Normal : State.Disabled, false);
                        }
                        else
                        {
                            enabled = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set initial state
        /// </summary>
        public void ResetDefaultColor()
        {
            // Restores the HSV captured at the first init and reapplies it to the current state
            // through the defaultHsv setter.
            defaultHsv = mStartingHsv;
        }

        private void Awake()
        {
            // Initializing in Awake records the widget's HSV before any state change can tween it
            // away.
            if (!mInitDone)
                OnInit();
        }

        private void Start()
        {
            // A button whose collider is off at start shows the disabled look at once, with no
            // animation.
            if (!isEnabled)
                SetState(State.Disabled, true);
        }

        public virtual void SetState(State state, bool instant)
        {
            if (!mInitDone)
            {
                mInitDone = true;
                OnInit();
            }

            // The tween restarts only on a real state change. The sprite below is set on every
            // call.
            if (mState != state)
            {
                mState = state;

                // With hue updates off, the widget's current hue shift is copied into all four
                // target vectors, so the tweens change only saturation and brightness. These
                // public fields keep the copied value.
                if (!UpdateHueShift && mWidget != null)
                    mDefaultHsv.x = disabledHsv.x = pressed.x = hover.x = mWidget.HueShift;
                TweenHsv tc;

                switch (mState)
                {
                    case State.Hover:
                        tc = TweenHsv.Begin(tweenTarget, duration, hover);
                        break;
                    case State.Pressed:
                        tc = TweenHsv.Begin(tweenTarget, duration, pressed);
                        break;
                    case State.Disabled:
                        tc = TweenHsv.Begin(tweenTarget, duration, disabledHsv);
                        break;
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
            switch (state)
            {
                case State.Normal:
                    SetSprite(mNormalSprite);
                    break;
                case State.Hover:
                    SetSprite(hoverSprite);
                    break;
                case State.Pressed:
                    SetSprite(pressedSprite);
                    break;
                case State.Disabled:
                    SetSprite(disabledSprite);
                    break;
            }
        }

        /// <summary>
        /// NGUI built-in function
        /// </summary>
        public string normalSprite
        {
            get
            {
                if (!mInitDone)
                    OnInit();
                return mNormalSprite;
            }
            set
            {
                // If the sprite is currently showing the normal sprite, the new name is applied at
                // once and the sprite is marked dirty. Otherwise the name is only stored, and it
                // is shown right away only in the Normal state.
                if (mSprite != null && !String.IsNullOrEmpty(mNormalSprite)
                    && mNormalSprite == mSprite.spriteName)
                {
                    mNormalSprite = value;
                    SetSprite(value);
                    NGUITools.SetDirty(mSprite);
                }
                else
                {
                    mNormalSprite = value;
                    if (mState == State.Normal)
                        SetSprite(value);
                }
            }
        }

        protected virtual void OnInit()
        {
            mInitDone = true;

            // Without an explicit target, the button's own GameObject is tweened.
            if (tweenTarget == null)
                tweenTarget = this.gameObject;

            mWidget = tweenTarget.GetComponent<UIWidget>();
            if (mWidget != null)
            {
                // The widget's HSV at init becomes both the default and the value that
                // ResetDefaultColor restores.
                mDefaultHsv = mWidget.Hsv;
                mStartingHsv = mDefaultHsv;
            }
            else
            {
                throw new NullReferenceException("Button must containe UIWidget");
            }
            mSprite = mWidget as UISprite;

            if (mSprite != null)
                mNormalSprite = mSprite.spriteName;
        }

        protected virtual void OnEnable()
        {
            if (isEnabled)
            {
                if (mInitDone)
                {
                    // On re-enable, hover is restored from the current input scheme: the selected
                    // object for controllers, the hovered object for mouse, and plain Normal
                    // otherwise.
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
            else SetState(State.Disabled, true);
        }

        protected virtual void OnDisable()
        {
            if (mInitDone && tweenTarget != null)
            {
                // If the state was already Normal, SetState starts no tween, so a tween still
                // running would be left part-way. The next lines force the default HSV and stop
                // it.
                SetState(State.Normal, true);
                var tc = tweenTarget.GetComponent<TweenHsv>();

                if (tc != null)
                {
                    tc.value = mDefaultHsv;
                    tc.enabled = false;
                }
            }
        }

        protected virtual void OnHover(bool isOver)
        {
            // Input is ignored while disabled, so the Disabled look is not overwritten.
            if (isEnabled)
            {
                if (!mInitDone)
                    OnInit();

                if (tweenTarget != null)
                    SetState(isOver ? State.Hover : State.Normal, false);
            }
        }

        protected virtual void OnPress(bool isPressed)
        {
            if (isEnabled && UICamera.currentTouch != null)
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
            // Only the touch that pressed this button can move it between Pressed, when dragged
            // back over, and Normal, when dragged out.
            if (isEnabled && (UICamera.currentTouch.pressed == gameObject))
            {
                if (!mInitDone)
                    OnInit();

                if (tweenTarget != null)
                    SetState(State.Pressed, false);
            }
        }

        protected virtual void OnDragOut()
        {
            if (isEnabled && (UICamera.currentTouch.pressed == gameObject))
            {
                if (!mInitDone)
                    OnInit();

                if (tweenTarget != null)
                    SetState(State.Normal, false);
            }
        }

        protected virtual void OnSelect(bool isSelected)
        {
            if (isEnabled)
            {
                // Selection drives hover only for controllers, but losing selection clears hover
                // under any scheme.
                if (!isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller)
                {
                    if (tweenTarget != null) OnHover(isSelected);
                }
            }
        }

        protected void SetSprite(string sp)
        {
            if (mSprite == null) return;

            // An empty name or the name already shown changes nothing, so a state with no sprite
            // set keeps whatever sprite is showing.
            if (!string.IsNullOrEmpty(sp) && mSprite.spriteName != sp)
            {
                mSprite.spriteName = sp;
                // With pixelSnap on, the sprite is resized to its new image's pixel size.
                if (pixelSnap) mSprite.MakePixelPerfect();
            }
        }
    }
}
