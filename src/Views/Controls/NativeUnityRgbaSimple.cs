/*
 * Tints a renderer's material color property according to button states. NGUI input callbacks map
 * input to Normal, Hover or Pressed and call SetState, which writes the hover, pressed or default
 * color into the material. OnInit picks the target and reads the starting color from the shared
 * material, and the other entry points retry it lazily until the property is found. Channels whose
 * Update flag is off are copied from the current material color into all three colors, so only the
 * flagged channels differ between states.
 */
using UnityEngine;

namespace Assets.Views.Controls
{
    #pragma warning disable 108
    [ExecuteInEditMode]
    [AddComponentMenu("Braredex/Buttons/Native Unity RGBA Simple")]
    public class NativeUnityRgbaSimple : MonoBehaviour
    {
        public GameObject tweenTarget;
        /// <summary>
        /// Only UpdateA is on by default, so out of the box the states differ only in alpha: 0 for
        /// hover and 0.3 for pressed.
        /// </summary>
        public Vector4 hover = new Vector4(1f, 1f, 1f, 0f);
        public Vector4 pressed = new Vector4(1f, 1f, 1f, 0.3f);

        public bool UpdateR;
        public bool UpdateG;
        public bool UpdateB;
        public bool UpdateA = true;

        public string ColorPropertyName = "_TintColor";

        /// <summary>
        /// mStartingRgba keeps the color read at init so ResetDefaultColor can restore it.
        /// mDefaultRgba is the Normal color and can be replaced through defaultRgba.
        /// </summary>
        protected Vector4 mStartingRgba;
        protected Vector4 mDefaultRgba;
        protected bool mInitDone;
        protected State mState;

        public State state
        {
            get
            {
                return mState;
            }
            set
            {
                SetState(value, false);
            }
        }

        public Vector4 defaultRgba
        {
            get
            {
                if (!mInitDone)
                {
                    OnInit();
                }
                return mDefaultRgba;
            }
            set
            {
                if (!mInitDone)
                {
                    OnInit();
                }
                mDefaultRgba = value;
                State current = mState;
                // Moving mState to Disabled makes SetState see a change and apply the new default
                // at once. If the current state is already Disabled, SetState sees no change, and
                // the new color waits for the next state change.
                mState = State.Disabled;
                SetState(current, false);
            }
        }

        public void ResetDefaultColor()
        {
            defaultRgba = mStartingRgba;
        }

        private void Awake()
        {
            if (!mInitDone)
            {
                OnInit();
            }
        }

        private void Start()
        {
            // mState starts as Normal, so this call changes nothing unless the state was set
            // before Start.
            SetState(State.Normal, true);
        }

        public virtual void SetState(State newState, bool instant)
        {
            if (!mInitDone)
            {
                OnInit();
            }

            if (mState != newState)
            {
                mState = newState;

                // A -1 in x means the property is missing, and the method returns before touching
                // the material. mState has already been updated by that point.
                Vector4 rgba = new Vector4(-1, -1, -1, -1);

                // renderer.material is the renderer's own material instance, not the shared
                // material read in OnInit.
                if (tweenTarget.renderer.material.HasProperty(ColorPropertyName))
                {
                    rgba = tweenTarget.renderer.material.GetVector(ColorPropertyName);
                }

                if (rgba.x < 0f)
                {
                    return;
                }

                // For example, with only UpdateA on and a current color of (0.2, 0.4, 0.6, 1),
                // hover becomes (0.2, 0.4, 0.6, 0) and pressed becomes (0.2, 0.4, 0.6, 0.3). These
                // writes change the public hover and pressed fields permanently.
                if (!UpdateR)
                {
                    mDefaultRgba.x = pressed.x = hover.x = rgba.x;
                }
                if (!UpdateG)
                {
                    mDefaultRgba.y = pressed.y = hover.y = rgba.y;
                }
                if (!UpdateB)
                {
                    mDefaultRgba.z = pressed.z = hover.z = rgba.z;
                }
                if (!UpdateA)
                {
                    mDefaultRgba.w = pressed.w = hover.w = rgba.w;
                }

                // Normal and Disabled both fall through to the default color.
                switch (mState)
                {
                    case State.Hover:
                        tweenTarget.renderer.material.SetColor(ColorPropertyName, hover);
                        break;
                    case State.Pressed:
                        tweenTarget.renderer.material.SetColor(ColorPropertyName, pressed);
                        break;
                    default:
                        tweenTarget.renderer.material.SetColor(ColorPropertyName, mDefaultRgba);
                        break;
                }
            }
        }



        public virtual void OnInit()
        {
            if (tweenTarget == null)
            {
                tweenTarget = gameObject;
            }

            // Init succeeds only if the target has a renderer whose shared material has the
            // property. Otherwise mInitDone stays false and later calls try again.
            if (tweenTarget.GetComponent<Renderer>() &&
                tweenTarget.renderer.sharedMaterial &&
                tweenTarget.renderer.sharedMaterial.HasProperty(ColorPropertyName))
            {
                mInitDone = true;
                mDefaultRgba = tweenTarget.renderer.sharedMaterial.GetColor(ColorPropertyName);
                mStartingRgba = mDefaultRgba;
            }
        }

        protected virtual void OnEnable()
        {
            if (mInitDone)
            {
                // On enable, the state is rebuilt from the current input scheme. Controller input
                // uses the selected object and mouse input uses the hovered object, while any
                // other scheme resets to Normal.
                if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
                {
                    bool isOver = (UICamera.selectedObject == gameObject);
                    OnHover(isOver);
                }
                else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse)
                {
                    bool isOver = (UICamera.hoveredObject == gameObject);
                    OnHover(isOver);
                }
                else
                {
                    SetState(State.Normal, false);
                }
            }
        }

        protected virtual void OnHover(bool isOver)
        {
            if (!mInitDone)
            {
                OnInit();
            }

            if (tweenTarget != null)
            {
                SetState(isOver ? State.Hover : State.Normal, false);
            }
        }

        protected virtual void OnPress(bool isPressed)
        {
            // Without a current touch, the call does nothing.
            if (UICamera.currentTouch != null)
            {
                if (!mInitDone)
                {
                    OnInit();
                }

                if (tweenTarget != null)
                {
                    if (isPressed)
                    {
                        SetState(State.Pressed, false);
                    }
                    else if (UICamera.currentTouch.current == gameObject)
                    {
                        if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
                        {
                            SetState(State.Hover, false);
                        }
                        else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse &&
                                 UICamera.hoveredObject == gameObject)
                        {
                            SetState(State.Hover, false);
                        }
                        else
                        {
                            SetState(State.Normal, false);
                        }
                    }
                    else
                    {
                        SetState(State.Normal, false);
                    }
                }
            }
        }

        protected virtual void OnDragOver()
        {
            // Only the object that received the press reacts when the drag moves back over it.
            if (UICamera.currentTouch.pressed == gameObject)
            {
                if (!mInitDone)
                {
                    OnInit();
                }

                if (tweenTarget != null)
                {
                    SetState(State.Pressed, false);
                }
            }
        }

        protected virtual void OnDragOut()
        {
            // Likewise, only the pressed object drops back to Normal when the drag leaves it.
            if (UICamera.currentTouch.pressed != gameObject)
            {
                return;
            }

            if (!mInitDone)
            {
                OnInit();
            }

            if (tweenTarget != null)
            {
                SetState(State.Normal, false);
            }
        }

        protected virtual void OnSelect(bool isSelected)
        {
            // Deselection always clears hover. Selection shows hover only for controller input,
            // because for mouse and touch the hover comes through OnHover.
            if (!isSelected || UICamera.currentScheme == UICamera.ControlScheme.Controller)
            {
                if (tweenTarget != null)
                {
                    OnHover(isSelected);
                }
            }
        }

        public enum State
        {
            Normal,
            Hover,
            Pressed,
            /// <summary>
            /// Has no color of its own. The defaultRgba setter also uses it to force SetState to
            /// reapply the color.
            /// </summary>
            Disabled,
        }
    }
    #pragma warning restore 108
}
