/*
 * Shows a button that points back toward the user's position on the map and fades it in and out
 * through an alpha tween. Each update recomputes the direction from the current position to the
 * user's position. It then either rotates a single arrow (UpdateStaticButton), slides the control
 * along the container's border (UpdateButton), or places the control inside a radius-reduced,
 * clamped area (UpdateButtonForInner). Every update also resets the timer of the DelayedHide
 * coroutine. Show and Hide share the Visible flag, so the tween only plays when the state actually
 * changes. When an inner update arrives while the object is inactive, it is remembered in _dirty
 * and replayed on OnEnable.
 */
using Assets.Views.Base.Common;
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Views.Base.Controls.MainScene.Map.Controls
{
    public class GlobalMapGoHomeButton : MonoBehaviour
    {
        /// <summary>
        /// Names the side of the current view on which the user lies, in 45-degree sectors
        /// counter-clockwise from Left; the int values 0..7 are produced directly by
        /// CalculateAngle, so the order must not change.
        /// </summary>
        public enum CurrentArrowState
        {
            Left,
            BottomLeft,
            Bottom,
            RightBottom,
            Right,
            TopRight,
            Top,
            LeftTop
        }

        public UIWidget Container;
        public Transform Arrow;

        public UIWidget Icon;
        public UIWidget Control;

        public UILabel Label;
        /// <summary>
        /// Width of one sector; 360 / 45 gives the eight enum values.
        /// </summary>
        private const float SectorAngle = 45f;

        public TweenAlpha Tween;

        public float HideDelay = 2f;

        public bool Visible { get; private set; }

        /// <summary>
        /// Set when an inner update hits an inactive object, because coroutines cannot be started
        /// then; OnEnable shows the button and starts the hide timer once.
        /// </summary>
        private bool _dirty;

        protected void Start()
        {
            // Starts hidden and fully transparent, so the first Show always plays the fade-in.
            Visible = false;
            Container.alpha = 0;
        }

        protected void OnEnable()
        {
            if (!_dirty)
            {
                return;
            }

            _dirty = false;
            Show();
            StartCoroutine("DelayedHide");
        }

        public void UpdateStaticButton(Vector3 userPosition, Vector3 currentPosition, string text)
        {
            // Bails out while inactive, since StartCoroutine on an inactive object fails in Unity;
            // unlike the inner variant, nothing is remembered for later.
            if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
            {
                return;
            }

            // Show stops any running DelayedHide first, so each update restarts the full HideDelay
            // countdown.
            Show();

            if (gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                StartCoroutine("DelayedHide");
            }

            // Points from the current position toward the user; only the arrow rotation is updated
            // and Control keeps its place.
            Vector3 delta = userPosition - currentPosition;
            UpdateArrow(delta);

            Label.text = text;
        }

        public void UpdateButtonForInner(Vector3 userPosition, Vector3 currentPosition, float areaSize, float scale, string text)
        {
            Vector3 delta = userPosition - currentPosition;

            // Hides the button when the user lies within areaSize of the current position;
            // otherwise delta is shortened by areaSize, e.g. (300,400) with areaSize 100 becomes
            // (240,320).
            if (!ConstrainWithRadius(ref delta, areaSize))
            {
                Hide();
                return;
            }

            if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
            {
                _dirty = true;
            }
            else
            {
                _dirty = false;
                Show();
                StartCoroutine("DelayedHide");
            }

            Label.text = text;

            CurrentArrowState arrowSide;
            float offset;
            CalculateAngle(userPosition, currentPosition, out arrowSide, out offset);

            
            // Converts world distance into container units; z is left untouched.
            delta.x /= scale;
            delta.y /= scale;

            // Clamps each axis separately so the control stays inside the container while keeping
            // the sign, e.g. width 400, control 100 gives a limit of 150, so x = -230 becomes
            // -150.
            delta.x = Mathf.Sign(delta.x) * Mathf.Min(Mathf.Abs(delta.x), Container.width / 2f - Control.width / 2f);
            delta.y = Mathf.Sign(delta.y) * Mathf.Min(Mathf.Abs(delta.y), Container.height / 2f - Control.height / 2f);
            Control.transform.localPosition = delta;
            UpdateArrow(arrowSide, offset);
        }

        public void UpdateButton(Vector3 userPosition, Vector3 currentPosition, string text)
        {
            if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
            {
                return;
            }

            Show();

            if (gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                StartCoroutine("DelayedHide");
            }


            Label.text = text;

            CurrentArrowState arrowSide;
            float offset;
            // The side picks the edge and the offset picks the spot along it, so arrow and control
            // are driven by the same two values.
            CalculateAngle(userPosition, currentPosition, out arrowSide, out offset);
            

            UpdateArrow(arrowSide, offset);
            UpdateControl(arrowSide, offset);
        }

        private void UpdateArrow(Vector3 position)
        {
            // Atan2 gives the delta's angle from +x in degrees, so the arrow, assumed to point
            // along +x at rest, turns toward the user.
            float angle = Mathf.Atan2(position.y, position.x) * Mathf.Rad2Deg;
            Vector3 rotationAngle = Vector3.zero;
            rotationAngle.z = angle;
            Arrow.transform.localEulerAngles = rotationAngle;
        }

        private void UpdateArrow(CurrentArrowState side, float offset)
        {
            // The icon is laid out around the control grown by half an icon on each axis;
            // arrowSize keeps edge-sliding icons off the corners.
            var controlSize = new Vector2(Control.width + Icon.width / 2f, Control.height + Icon.height / 2f);

            int arrowSize = Icon.width;

            // Maps offset 0..45 to -0.5..0.5, where 0 means the direction hits the sector's centre
            // line.
            var progressStepValue = offset / SectorAngle - 0.5f;

            var angle = Vector3.zero;
            var controlLocalPos = Vector2.zero;

            // Right pivot for all sides except Top and Bottom, which switch to Center.
            var pivot = UIWidget.Pivot.Right;
            switch (side)
            {
                case CurrentArrowState.Right:
                    {
                        controlLocalPos.x = controlSize.x / 2 + arrowSize / 2f;
                        // On the Right edge the icon slides vertically, e.g. offset 33.75 gives
                        // progress 0.25 and y = (height - arrowSize) * 0.25 above centre.
                        controlLocalPos.y = (controlSize.y - arrowSize) * progressStepValue;
                        break;
                    }
                case CurrentArrowState.RightBottom:
                    {
                        controlLocalPos.x = controlSize.x / 2;
                        controlLocalPos.y = -controlSize.y / 2;
                        angle.z = -SectorAngle;
                        break;
                    }
                case CurrentArrowState.Bottom:
                    {
                        controlLocalPos.y = -controlSize.y / 2;
                        controlLocalPos.x = (controlSize.x - arrowSize) * progressStepValue;
                        angle.z = -SectorAngle * 2;
                        pivot = UIWidget.Pivot.Center;
                        break;
                    }
                case CurrentArrowState.BottomLeft:
                    {
                        controlLocalPos.x = -controlSize.x / 2;
                        controlLocalPos.y = -controlSize.y / 2;
                        angle.z = -SectorAngle * 3;
                        break;
                    }
                case CurrentArrowState.Left:
                    {
                        controlLocalPos.x = -controlSize.x / 2 - arrowSize / 2f;
                        angle.z = -SectorAngle * 4;
                        // Left and Top negate progress because, measured counter-clockwise, their
                        // offset runs in the opposite screen direction from Right and Bottom.
                        controlLocalPos.y = -(controlSize.y - arrowSize) * progressStepValue;
                        break;
                    }
                case CurrentArrowState.LeftTop:
                    {
                        controlLocalPos.x = -controlSize.x / 2;
                        controlLocalPos.y = controlSize.y / 2;
                        angle.z = SectorAngle * 3;
                        break;
                    }
                case CurrentArrowState.Top:
                    {
                        controlLocalPos.y = controlSize.y / 2;
                        controlLocalPos.x = -(controlSize.x - arrowSize) * progressStepValue;
                        angle.z = SectorAngle * 2;
                        pivot = UIWidget.Pivot.Center;
                        break;
                    }
                case CurrentArrowState.TopRight:
                    {
                        controlLocalPos.x = controlSize.x / 2;
                        controlLocalPos.y = controlSize.y / 2;
                        angle.z = SectorAngle;
                        break;
                    }
            }

            Icon.pivot = pivot;
            Icon.transform.localPosition = controlLocalPos;
            Icon.transform.localEulerAngles = angle;
        }

        private void UpdateControl(CurrentArrowState side, float offsetAngle)
        {
            var containerSize = new Vector2(Container.width, Container.height);
            var controlSize = new Vector2(Control.width, Control.height);

            // Same -0.5..0.5 progress as the arrow, so the control and its arrow slide together
            // along one edge.
            var progressStepValue = offsetAngle / SectorAngle - 0.5f;
            var controlLocalPos = Vector2.zero;
            switch (side)
            {
                case CurrentArrowState.Right:
                    {
                        controlLocalPos.x = containerSize.x / 2 - controlSize.x / 2;
                        // E.g. container 400x300, control 100x50, offset 33.75: x = 150, y = 250 *
                        // 0.25 = 62.5; corner sides ignore progress and sit at fixed corners.
                        controlLocalPos.y = (containerSize.y - controlSize.y) * progressStepValue;
                        break;
                    }
                case CurrentArrowState.RightBottom:
                    {
                        controlLocalPos.x = containerSize.x / 2 - controlSize.x / 2;
                        controlLocalPos.y = -containerSize.y / 2 + controlSize.y / 2;
                        break;
                    }
                case CurrentArrowState.Bottom:
                    {
                        controlLocalPos.x = (containerSize.x - controlSize.x) * progressStepValue;
                        controlLocalPos.y = -containerSize.y / 2 + controlSize.y / 2;
                        break;
                    }
                case CurrentArrowState.BottomLeft:
                    {
                        controlLocalPos.x = -containerSize.x / 2 + controlSize.x / 2;
                        controlLocalPos.y = -containerSize.y / 2 + controlSize.y / 2;
                        break;
                    }
                case CurrentArrowState.Left:
                    {
                        controlLocalPos.x = -containerSize.x / 2 + controlSize.x / 2;
                        controlLocalPos.y = -(containerSize.y - controlSize.y) * progressStepValue;
                        break;
                    }
                case CurrentArrowState.LeftTop:
                    {
                        controlLocalPos.x = -containerSize.x / 2 + controlSize.x / 2;
                        controlLocalPos.y = containerSize.y / 2 - controlSize.y / 2;
                        break;
                    }
                case CurrentArrowState.Top:
                    {
                        controlLocalPos.x = -(containerSize.x - controlSize.x) * progressStepValue;
                        controlLocalPos.y = containerSize.y / 2 - controlSize.y / 2;
                        break;
                    }
                case CurrentArrowState.TopRight:
                    {
                        controlLocalPos.x = containerSize.x / 2 - controlSize.x / 2;
                        controlLocalPos.y = containerSize.y / 2 - controlSize.y / 2;
                        break;
                    }
            }

            Control.transform.localPosition = controlLocalPos;
        }

        private static void CalculateAngle(Vector3 usersPosition, Vector3 currentPosition, out CurrentArrowState arrowSide, out float offset)
        {
            // Angle of current minus user in degrees, in -180..180; a user to the west of current
            // gives 0.
            double sectorAngle = Math.Atan2(currentPosition.y - usersPosition.y, currentPosition.x - usersPosition.x) * 180 / Math.PI;

            // Shifts by half a sector so each side's sector is centred on its direction rather
            // than starting at it; the negative wrap and the modulo keep the result in 0..360.
            sectorAngle += SectorAngle / 2f;

            if (sectorAngle < 0)
            {
                sectorAngle += 360;
            }

            sectorAngle = sectorAngle % 360;

            double angle = sectorAngle / SectorAngle;
            offset = (float)(sectorAngle % SectorAngle);
            // E.g. current - user = (1,1): 45 + 22.5 = 67.5, giving index 1 (BottomLeft) and
            // offset 22.5 (centred).
            arrowSide = (CurrentArrowState)((int)angle);
        }

        public void Show()
        {
            // Stopped even when already visible, which is what restarts the hide timer on every
            // update.
            StopCoroutine("DelayedHide");
                        
            if (Visible) { return; }

            Tween.PlayForward();

            Visible = true;
        }

        public void Hide()
        {
            // StopCoroutine is only called while active; the Visible flag still guards against
            // replaying the reverse tween.
            if (gameObject.activeSelf)
            {
                StopCoroutine("DelayedHide");
            }

            if (!Visible) { return; }
            
            Tween.PlayReverse();
            Visible = false;
        }

        private IEnumerator DelayedHide()
        {
            // Runs only after the last Show; any Show before the delay elapses cancels it.
            yield return new WaitForSeconds(HideDelay);
            Hide();
        }

        /// <summary>
        /// Returns the opposite side by moving four sectors, e.g. Left (0) gives Right (4) and
        /// TopRight (5) gives BottomLeft (1).
        /// </summary>
        private static CurrentArrowState InverseArrowState(CurrentArrowState state)
        {
            int index = (int)state;
            if (index < 4)
            {
                index += 4;
            }
            else
            {
                index -= 4;
            }

            return (CurrentArrowState)index;
        }

        private bool ConstrainWithRadius(ref Vector3 pos, float raidusDelta)
        {
            var magnitude = pos.magnitude;

            // At or inside the radius, false is returned and pos is left unchanged.
            if (magnitude <= raidusDelta)
            {
                return false;
            }

            // Scaling by 1 - r/m shortens the xy vector by exactly r along its own direction.
            pos.x *= 1 - raidusDelta / magnitude;
            pos.y *= 1 - raidusDelta / magnitude;

            return true;
        }
    }
}
