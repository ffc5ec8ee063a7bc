using System;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Swipe
{
    /// <summary>
    /// Determines the direction and length of swiping
    /// </summary>
    public class SwipeHandler : MonoBehaviour
    {
        /// <summary>
        /// Minimum magnitude min(x & y coords)
        /// </summary>
        public float MinMagnitude;

        /// <summary>
        /// Min x & y coords
        /// </summary>
        public Vector2 Min;

        /// <summary>
        /// If it's true then Min values will be in proportions: <c>[0..1]</c>
        /// </summary>
        public bool InProportion;
        /// <summary>
        /// Scales the absolute x and y distances before they are compared with the thresholds.
        /// </summary>
        public Vector2 Multiplier = new Vector2( 1, 1 );

        /// <summary>
        /// if the delta of Atan2 angle bigger then this value the current swipe will break and renew to determine a direction
        /// </summary>
        public float DragAngleMaxDelta = 180;

        /// <summary>
        /// If it's true then every new direction section will start a new swipe
        /// </summary>
        public bool MultiSwipe = true;

        /// <summary>
        /// Up fires
        /// </summary>
        public Action Swiped;

        #region Internal

        private float _angle;

        public Vector2 DownPosition { get; private set; }
        public Vector2 UpPosition { get; private set; }
        /// <summary>
        /// Direction of the whole last swipe in degrees, in the range -180 to 180; 0 means right
        /// and 90 means up.
        /// </summary>
        public float Angle { get
        {
            Vector2 d = UpPosition - DownPosition;
            return Mathf.Atan2( d.y, d.x ) * Mathf.Rad2Deg;
        } }

        #endregion

        protected void OnPress( bool down )
        {
            if ( down )
            {
                StartSwipe();
            }
            else
            {
                BreakSwipe();
            }
        }

        protected void OnDrag( Vector2 delta )
        {
            if ( !MultiSwipe && _swipeDone )
            {
                return;
            }
            float current = Mathf.Atan2( delta.y, delta.x ) * Mathf.Rad2Deg;

            // A turn sharper than DragAngleMaxDelta, or a zero-length drag, closes the current
            // segment. At the default of 180 no turn can exceed it, so only zero-length drags
            // break.
            if ( Mathf.Abs( Mathf.DeltaAngle( current, _angle ) ) > DragAngleMaxDelta ||
                 delta.magnitude < Mathf.Epsilon )
            {
                _angle = current;
                BreakSwipe();

                if ( MultiSwipe )
                {
                    // The next segment starts from the current pointer position.
                    StartSwipe();
                }
            }
        }

        private bool _swipeDone;
        
        public void StartSwipe()
        {
            _swipeDone = false;
            DownPosition = Input.mousePosition;
        }

        public void BreakSwipe()
        {
            // Guards against firing twice, since release also calls this after a drag may already
            // have swiped.
            if ( _swipeDone )
            {
                return;
            }
            UpPosition = Input.mousePosition;

            Vector2 delta = UpPosition - DownPosition;
            delta.x = Math.Abs( delta.x );
            delta.y = Math.Abs( delta.y );
            var cam = UICamera.currentCamera;
            delta.x *= Multiplier.x;
            delta.y *= Multiplier.y;

            // With InProportion, a Min.x of 0.1 on a 1080-pixel-wide camera needs more than 108
            // pixels.
            float minX = InProportion ? cam.pixelWidth * Min.x : Min.x;
            float minY = InProportion ? cam.pixelHeight * Min.y : Min.y;
            // The proportional magnitude uses the screen diagonal: 0.2 of a 1920x1080 diagonal
            // (about 2203) is about 441 pixels.
            float minMag = InProportion ? ( new Vector2( cam.pixelWidth, cam.pixelHeight ) ).magnitude * MinMagnitude : MinMagnitude;

            // The axis tests are strict, so a purely horizontal swipe fails while Min.y is 0 or
            // more.
            if ( delta.magnitude >= minMag && delta.x > minX && delta.y > minY )
            {
                Swipe();
            }
        }

        private void Swipe()
        {
            _swipeDone = true;

            if ( Swiped != null )
            {
                Swiped();
            }
        }
    }
}
