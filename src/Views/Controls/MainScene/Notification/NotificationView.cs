/*
 * Shows a notification popup that grows open with a height tween and a sound, stays for
 * DisplayDuration seconds, then shrinks closed. It closes on its own timer, or early when the
 * context raises OnClose or the user swipes down. EnableContext wires the context's OnRefresh to
 * the opening and OnClose to Close. Init, called from Start until it succeeds, fetches the popup's
 * UIWidget, TweenHeight and AudioSource and configures the tween. While the popup is shown the
 * context is marked unavailable. Only after the closing wait ends is the popup hidden, the context
 * made available again and CallRefresh invoked.
 */
using System;
using System.Collections;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay.Static.Data;
using Assets.ViewModel.Controls.NotificationPopup;
using Assets.Views.Common;
using Assets.Views.Controls.Helpers;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Notification
{
    public class NotificationView : BaseView<NotificationsContext>
    {
        public GameObject Popup;
        public SwipeControl SwipeControl;
        public int StartHeight;
        public float AnimationDuration = 0.6f;
        public int TargetHeight = 155;
        public int DisplayDuration = 4;


        [NonSerialized] private bool _isInited;
        [NonSerialized] private UIWidget _widget;
        [NonSerialized] private TweenHeight _tween;
        [NonSerialized] private AudioSource _audioSource;

        private bool _isOpening;
        private bool _isClosing;
        private bool _isSwipe;
        public float _swipeTweenerDuraion = 0.3f;

        
        #region MonoBehaviour logick

        protected virtual void Start()
        {
            if (!_isInited)
            {
                Init();
            }
        }       

        #endregion

        #region BaseView method

        protected override void EnableContext()
        {
            base.EnableContext();

            if (Context == null)
            {
                return;
            }



            // Removing before adding keeps exactly one subscription of each handler even when
            // EnableContext runs more than once on the same context.
            Context.OnRefresh -= StartAppearAnimation;
            Context.OnClose -= Close;
            Context.OnRefresh += StartAppearAnimation;
            Context.OnClose += Close;            
        }        
        
        #endregion


        #region Animations

        private void Init()
        {
            if (_isInited)
            {
                return;
            }

            if (SwipeControl != null)
            {
                SwipeControl.OnVertiacalSwipe += OnSwipe;
                SwipeControl.MinResponceValue = 10;
            }
            
            // A popup missing any of these components stops initialization with an exception,
            // leaving _isInited false so Start would try again on a later run.
            if (Popup == null)
            {
                throw new NullReferenceException("Game object for NotificationPopup is not set");
            }

            _widget = Popup.GetComponent<UIWidget>();

            if (_widget == null)
            {
                throw new NullReferenceException("Game object for NotificationPopup must containe UIWidget");
            }
            
            _tween = Popup.GetComponent<TweenHeight>();
            
            if (_tween == null)
            {
                throw new NullReferenceException("Game object for NotificationPopup must containe TweenHeight");
            }

            _audioSource = Popup.GetComponent<AudioSource>();

            if (_audioSource == null)
            {
                throw new NullReferenceException("Game object for NotificationPopup must containe AudioSource");
            }

            _isInited = true;
            
            _tween.from = StartHeight;
            _tween.to = TargetHeight;
            _tween.duration = AnimationDuration;            
        }

        private void StartAppearAnimation()
        {
            // _tween is set only by Init, so a refresh arriving before Init has succeeded shows
            // nothing.
            if (_tween == null)
            {
                return;
            }

            Context.SetAvailability(false);

            Popup.SetActive(true);

            _isOpening = true;

            _audioSource.Play();

            _tween.PlayForward();

            // The automatic close is scheduled here; Close cancels it with StopAllCoroutines when
            // the popup is dismissed early.
            StartCoroutine(StartDiappearAnimation(DisplayDuration));
        }


        private IEnumerator StartDiappearAnimation(float waitTime)
        {
            _isOpening = false;
            yield return new WaitForSeconds(waitTime);
            Disappear();
        }

        private IEnumerator RefreshContext(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);           

            Popup.SetActive(false);

            Context.SetAvailability(true);

            _isClosing = false;

            Context.CallRefresh();
        }

        private void Disappear()
        {
            _isClosing = true;

            // The wait scales with the height still to collapse. Fully open at 155 with
            // TargetHeight 155 and AnimationDuration 0.6 gives 0.6 seconds, and half open at 77.5
            // gives 0.3. After a swipe the 0.3 swipe duration is used instead, giving 0.15 at half
            // height. The swipe flag is consumed here.
            float waitTime = _widget.localSize.y * ((_isSwipe) ? _swipeTweenerDuraion : AnimationDuration) / TargetHeight;            
            _isSwipe = false;

            _tween.PlayReverse();

            StartCoroutine(RefreshContext(waitTime));
        }

        #endregion

        #region Handlers

        private void OnSwipe(SwipeControl.SwipeDirection swipeDirection, bool isOver)
        {
            if (swipeDirection == SwipeControl.SwipeDirection.Down)
            {
                _isSwipe = true;
                Close();
            } 
        }

        private void Close()
        {
            if (_isOpening)
            {
                _tween.Stop();                
                _isOpening = false;            
            }

            // A close already in progress is left to finish, so repeated OnClose events or swipes
            // don't restart the reverse tween or its refresh timer.
            if (_isClosing)
            {
                return;
            }       
     
            StopAllCoroutines();                     
            Disappear();
        }

        #endregion
    }
}
