/*
 * Switches a chat view between a global panel and an alliance panel by horizontal swipe.
 * ChatEnable runs on Start and on every enable. It reads whether the user is in an alliance, sizes
 * both panels to the collider width, and places the alliance panel one width plus a gap to the
 * right. It then subscribes to SwipeControl and tweens the container to the current tab. While
 * pressed, Update makes the container follow the pointer. When a swipe ends, OnSwipe changes the
 * shared CurrentChatTab if the pointer moved at least 40 px, then tweens to that tab.
 */
using Assets.Model;
using Assets.ViewModel;
using Assets.ViewModel.Forms.Chat;
using UnityEngine;

namespace Assets.Views.Controls
{
    public class ChatSwipe : MonoBehaviour
    {
        public GameObject AllianceChat;
        public GameObject GlobalChat;
        public GameObject Container;
        public TweenPosition Tweener;

        [System.NonSerialized]
        private const float MinSwipeResponceValue = 40f;

        [System.NonSerialized]
        private int _containerWidth;

        [System.NonSerialized]
        private SwipeControl.SwipeDirection _swipeDirection;

        [System.NonSerialized]
        private bool _isTouched;

        [System.NonSerialized]
        private Vector3 _startPos;

        [System.NonSerialized]
        private bool _isShowAllianceChat;

        [System.NonSerialized]
        private float _gap = 100;

        protected virtual void Start()
        {
            ChatEnable();
        }

        protected virtual void OnDisable()
        {
            var swipeControl = gameObject.GetComponent<SwipeControl>();
            if (swipeControl != null)
            {
                swipeControl.OnHorisontalSwipe -= OnSwipe;
            }
        }

        protected virtual void ChatEnable()
        {
            // Nothing is set up while the app model is inactive.
            if (!AppModel.IsActive) return;

            _swipeDirection = SwipeControl.SwipeDirection.None;

            using (var model = AppModel.ReadUserOrUseCurrent())
            {
                var alliance = model.Alliance;
                // Users outside an alliance can neither drag the panels nor swipe to the alliance
                // tab.
                _isShowAllianceChat = alliance.UserInAlliance;
            }

            var collider = GetComponent<BoxCollider>();
            if (collider != null)
            {
                _containerWidth = (int)collider.size.x;
                // The gap is half the width. For example, a width of 600 gives a gap of 300, so
                // the alliance panel sits at x = 900 and the container moves to -900 to show it.
                _gap = _containerWidth / 2f;
            }

            var globalChatWidget = GlobalChat.GetComponent<UIWidget>();
            if (globalChatWidget != null)
            {
                globalChatWidget.width = _containerWidth;
                GlobalChat.transform.localPosition = Vector3.zero;
            }

            var allianceChatWidget = AllianceChat.GetComponent<UIWidget>();
            if (allianceChatWidget != null)
            {
                allianceChatWidget.width = _containerWidth;
                AllianceChat.transform.localPosition = new Vector3(_containerWidth + _gap, 0, 0);
            }

            var swipeControl = gameObject.GetComponent<SwipeControl>();
            if (swipeControl != null)
            {
                // Removing the handler before adding it keeps a single subscription, because
                // ChatEnable runs on both Start and OnEnable.
                swipeControl.OnHorisontalSwipe -= OnSwipe;
                swipeControl.OnHorisontalSwipe += OnSwipe;
            }

            PositionUpdating();
        }

        protected virtual void OnEnable()
        {
            ChatEnable();
        }

        protected virtual void OnPress(bool isDown)
        {
            _isTouched = isDown;
            if (_isTouched)
                _startPos = Input.mousePosition;
        }

        protected virtual void Update()
        {
            if (!_isTouched || !_isShowAllianceChat) return;

            // Moving the pointer 50 px left gives cur = 50, which shifts the container 50 px left
            // of the current tab's resting position.
            float cur = System.Math.Abs(_startPos.x) - System.Math.Abs(Input.mousePosition.x);
            Container.transform.localPosition = new Vector3((AppViewModel.MainScene.CurrentChatTab == ChatTab.Global
                                 ? 0
                                 : (- _containerWidth - _gap)) - cur, 0, 0);
        }

        protected virtual void PositionUpdating()
        {
            // Tweener serves only as a source of duration and curve; a new TweenPosition runs on
            // Container.
            TweenPosition.Begin(Container, Tweener.duration,
                AppViewModel.MainScene.CurrentChatTab == ChatTab.Global
                    ? Vector3.zero
                    : new Vector3( - _containerWidth - _gap, 0, 0), Tweener.animationCurve);
        }

        private void OnSwipe(SwipeControl.SwipeDirection swipeDirection, bool isOver)
        {
            if (isOver)
            {
                // Swipes under 40 px change nothing, and the tween below snaps the container back
                // to the current tab.
                if (System.Math.Abs(System.Math.Abs(_startPos.x) - System.Math.Abs(Input.mousePosition.x)) >= MinSwipeResponceValue)
                {
                    // This uses the direction recorded while the swipe was in progress, not the
                    // argument of this final call.
                    switch (_swipeDirection)
                    {
                        case SwipeControl.SwipeDirection.Left:
                            if (_isShowAllianceChat)
                            {
                                AppViewModel.MainScene.CurrentChatTab = ChatTab.Alliance;
                            }
                            break;

                        case SwipeControl.SwipeDirection.Right:
                            AppViewModel.MainScene.CurrentChatTab = ChatTab.Global;
                            break;
                    }
                }

                PositionUpdating();
                return;
            }

            // Calls made during the swipe only record the direction; any other value keeps the
            // previous one.
            switch (swipeDirection)
            {
                case SwipeControl.SwipeDirection.Left:
                    _swipeDirection = SwipeControl.SwipeDirection.Left;
                    break;

                case SwipeControl.SwipeDirection.Right:
                    _swipeDirection = SwipeControl.SwipeDirection.Right;
                    break;
            }
        }
    }
}
