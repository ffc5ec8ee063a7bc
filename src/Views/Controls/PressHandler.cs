/*
 * Turns NGUI press events into click and long-press events. OnPress(true) starts a timer that
 * Update advances by frame time. When the timer reaches LongPressDelay, either in Update or on
 * release, LongPressed fires and the press is marked as long. OnClick raises Clicked only when no
 * press is being timed and no long press happened, so a long press does not also click. Dragging
 * cancels the timer. With LongPressDisabled set, the timing is skipped and every OnClick is passed
 * through.
 */
using System;
using Assets.Views.Controls.Helpers;
using UnityEngine;

namespace Assets.Views.Controls
{
    [RequireComponent(typeof(UIWidget))]
    public class PressHandler : MonoBehaviour, IPressHandler
    {
        public bool LongPressDisabled;
        public UIPlaySoundExtended SoundClipScript;
        public UIWidget Widget;

        /// <summary>
        /// Seconds held so far; null when no press is being timed.
        /// </summary>
        private float? _pressedTime;
        /// <summary>
        /// Set when a long press fires and cleared on the next press; it blocks the click of that
        /// press.
        /// </summary>
        private bool _longPressedOccured;

        public float LongPressDelay = 1.00f;

        public event Action Clicked;
        public event Action LongPressed;

        public AudioClip ClickSound
        {
            get
            {
                return SoundClipScript != null ? SoundClipScript.audioClip : null;
            }
            set
            {
                if (SoundClipScript != null)
                {
                    SoundClipScript.audioClip = value;
                }
            }
        }

        public AudioClip LongPressSound { get; set; }

        /// <summary>
        /// Turns the component and its widget on or off together; RaiseOnClick also checks it.
        /// </summary>
        public bool ClickEnabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;

                if (Widget)
                {
                    Widget.enabled = value;
                }
            }
        }

        public bool LongPressEnabled
        {
            get { return !LongPressDisabled; }
            set { LongPressDisabled = !value; }
        }

        public void SetDimensions(int width, int height)
        {
            if (Widget != null)
            {
                Widget.SetDimensions(width, height);
            }
        }

        protected virtual void Update()
        {
            if (LongPressDisabled)
            {
                return;
            }

            if (_pressedTime != null)
            {
                // The check runs before the increment, so the event fires on the first frame after
                // the delay is reached. With a delay of 1.0, reaching 1.02 fires on the next
                // Update.
                if (_pressedTime >= LongPressDelay)
                {
                    _longPressedOccured = true;
                    _pressedTime = null;
                    RaiseOnLongPress();
                }
                else
                {
                    _pressedTime += Time.deltaTime;
                }
            }
        }

        protected virtual void OnDrag(Vector2 delta)
        {
            if (LongPressDisabled)
            {
                return;
            }

            // A drag ends the timing, so moving the finger does not give a long press.
            CancelLongPress();
        }

        protected void OnClick()
        {
            // A press still being timed or an occurred long press suppresses the click; when long
            // press is disabled, clicks always pass.
            if (!LongPressDisabled && (_pressedTime != null || _longPressedOccured))
            {
                return;
            }

            RaiseOnClick();
        }

        protected virtual void OnPress(bool isDown)
        {
            if (LongPressDisabled)
            {
                return;
            }

            if (isDown)
            {
                _longPressedOccured = false;
                _pressedTime = 0;
            }
            else if (_pressedTime != null)
            {
                // On release the timer is cleared, which lets the following OnClick through unless
                // the hold reached the delay.
                var time = _pressedTime.Value;
                _pressedTime = null;
                if (time >= LongPressDelay)
                {
                    _longPressedOccured = true;
                    RaiseOnLongPress();
                }
            }
        }

        protected void CancelLongPress()
        {
            _pressedTime = null;
        }

        private void RaiseOnClick()
        {
            if (ClickEnabled && Clicked != null)
            {
                Clicked();
            }
        }

        private void RaiseOnLongPress()
        {
            if (!LongPressDisabled && LongPressed != null)
            {
                LongPressed();
            }
        }
    }
}
