/*
 * Shows notification popups from the main scene's shared notification context. Each OnRefresh
 * grows the popup with a height tween, shows the content, waits DisplayDuration seconds, then
 * shrinks it and, once hidden, asks the context for the next notification unless refresh was
 * rejected. SubscribeView and UnSubscribeView attach and detach the view; Close cuts a popup
 * short, and a downward swipe does the same with faster timing. _isOpening and _isClosing tell the
 * shared finish callback which phase ended, and the context is marked unavailable while a popup is
 * shown.
 */
using System;
using System.Collections;
using Assets.ViewModel.Controls.NotificationPopup;
using Assets.Views.Common;
using UnityEngine;
using Assets.ViewModel;

namespace Assets.Views.Controls.MainScene.Notification
{
	public class NotificationBaseView : BaseView
	{
		/// <summary>
		/// Seconds SubscribeView waits before asking for the first notification.
		/// </summary>
		private const Int32 WaitTimeout = 1;
		
		public GameObject Popup;
		public GameObject Content;
		public SwipeControl SwipeControl;

		public Single AnimationDuration = .4f;
		public Single SwipeTweenerDuraion = .1f;

		public Int32 StartHeight;
		/// <summary>
		/// Also used as the full height in the wait time after closing.
		/// </summary>
		public Int32 TargetHeight = 155;
		public Int32 DisplayDuration = 4;

		[NonSerialized]
		private Boolean _isInited;

		[NonSerialized]
		private UIWidget _widget;

		[NonSerialized]
		protected TweenHeight Tween;

		[NonSerialized]
		private AudioSource _audioSource;

		private Boolean _isOpening;
		private Boolean _isClosing;
		private Boolean _isSwipe;
		private Boolean _isRefreshRejected;

		/// <summary>
		/// Hides the base Context with the typed one; Awake assigns both.
		/// </summary>
		public new NotificationsContext Context { get; private set; }

		public sealed override Boolean HoldsContext
		{
			get { return false; }
		}

		protected sealed override void Awake()
		{
			// Assigned before base.Awake so the base view already sees it; subclasses hook in
			// through OnAwake.
			base.Context = Context = AppViewModel.MainScene.Context.Notifications;

			base.Awake();

			OnAwake();
		}

		protected sealed override void OnEnabled()
		{
			Bind();
		}

		protected sealed override void OnDisabled()
		{
			Unbind();
		}

		protected virtual void Bind()
		{

		}

		protected virtual void Unbind()
		{

		}

		protected virtual void OnAwake()
		{
		}

		protected virtual void Start()
		{
			// Until Init runs, Tween is null and StartAppearAnimation ignores refreshes.
			if (!_isInited)
			{
				Init();
			}
		}

		/// <summary>
		/// Each required part is checked and a missing one throws; _isInited is set only after
		/// every check passes, then the tween is set to grow from StartHeight to TargetHeight.
		/// </summary>
		private void Init()
		{
			if(_isInited)
			{
				return;
			}

			if (SwipeControl != null)
			{
				SwipeControl.OnVertiacalSwipe += OnSwipe;
				SwipeControl.MinResponceValue = 10;
			}

			if (Popup == null)
			{
				throw new NullReferenceException("Game object for NotificationPopup is not set");
			}

			if (Content == null)
			{
				throw new NullReferenceException("Game object for NotificationPopup content is not set");
			}

			_widget = Popup.GetComponent<UIWidget>();
			if (_widget == null)
			{
				throw new NullReferenceException("Game object for NotificationPopup must containe UIWidget");
			}

			Tween = Popup.GetComponent<TweenHeight>();			
			if (Tween == null)
			{
				throw new NullReferenceException("Game object for NotificationPopup must containe TweenHeight");
			}

			_audioSource = Popup.GetComponent<AudioSource>();
			if (_audioSource == null)
			{
				throw new NullReferenceException("Game object for NotificationPopup must containe AudioSource");
			}

			_isInited = true;

			Tween.from = StartHeight;
			Tween.to = TargetHeight;
			Tween.duration = AnimationDuration;
		}

		protected void StartAppearAnimation()
		{
			if (Tween == null)
			{
			    return;
			}

			// Content stays hidden while the popup grows and is shown only when the growth
			// finishes.
			HideContent();

			_isOpening = true;
			_isClosing = false;			

			// Marks the context unavailable until OnReverseTweenFinished sets it back.
			Context.SetAvailability(false);
			Popup.SetActive(true);

			if ((AppViewModel.MainScene != null) && AppViewModel.MainScene.Context.IsSoundEnabled)
			{
				_audioSource.Play();
			}

			Tween.PlayForward();
			Tween.AddOnFinished(OnAnimationFinished);
		}

		/// <summary>
		/// Shared finish callback for both tween directions; _isClosing tells which one ended.
		/// </summary>
		public void OnAnimationFinished()
		{
			if (_isClosing)
			{
				OnCloseAnimationFinished();
			}
			else
			{
				OnOpenAnimationFinished();
			}
		}

		public void OnOpenAnimationFinished()
		{
			ShowContent();

			_isOpening = false;
			StartCoroutine(StartDiappearAnimation());
		}

		public void OnCloseAnimationFinished()
		{
			// The wait scales with the current height: at 155 high with TargetHeight 155 and
			// AnimationDuration 0.4 it is 0.4 seconds, after a swipe 0.1, and a popup 77 high
			// closing normally waits about 0.2.
			Single time = _widget.localSize.y * (_isSwipe ? SwipeTweenerDuraion : AnimationDuration) / TargetHeight;

			// A coroutine cannot start on an inactive object, so the popup is hidden at once
			// without a further refresh.
			if(gameObject.activeInHierarchy && gameObject.activeSelf)
			{
				StartCoroutine(RefreshContext(time));
			}
			else
			{
				OnReverseTweenFinished();
			}
		}

		private IEnumerator StartDiappearAnimation()
		{
			yield return new WaitForSeconds(DisplayDuration);

			Disappear();
		}

		private IEnumerator RefreshContext(Single waitTime)
		{
			yield return new WaitForSeconds(waitTime);

			OnReverseTweenFinished();

			// Set by UnSubscribeView so a detached view asks for no more notifications.
			if (!_isRefreshRejected)
			{
				Context.CallRefresh();
			}
		}

		private void Disappear()
		{
			_isClosing = true;
			_isSwipe = false;

			// Plays the shrink and reuses the shared finish callback, which now sees _isClosing.
			Tween.PlayReverse();
			Tween.AddOnFinished(OnAnimationFinished);

			HideContent();
		}

		protected void RejectFurtherRefresh(Boolean val)
		{
			_isRefreshRejected = val;
		}

		private void HideContent()
		{
			if(Content != null)
			{
				Content.SetActive(false);
			}
		}

		private void ShowContent()
		{
			if (Content != null)
			{
				Content.SetActive(true);
			}
		}

		private void OnReverseTweenFinished()
		{
			Popup.SetActive(false);
			Context.SetAvailability(true);

			_isClosing = false;
		}

		/// <summary>
		/// Used by SubscribeView to ask for the first notification after WaitTimeout seconds.
		/// </summary>
		protected IEnumerator RefreshContext()
		{
			yield return new WaitForSeconds(WaitTimeout);
			Context.CallRefresh();
		}

		protected void SubscribeView()
		{
			// Calling this twice without UnSubscribeView adds each handler twice.
			Context.OnRefresh += StartAppearAnimation;
			Context.OnClose += Close;
			Context.SetAvailability(true);

			RejectFurtherRefresh(false);

			StartCoroutine(RefreshContext());
		}

		protected void UnSubscribeView()
		{
			Context.OnRefresh -= StartAppearAnimation;
			Context.OnClose -= Close;

			RejectFurtherRefresh(true);
		}

		private void OnSwipe(SwipeControl.SwipeDirection swipeDirection, Boolean isOver)
		{
			// Only downward swipes close; the isOver flag is ignored.
			if(swipeDirection != SwipeControl.SwipeDirection.Down)
			{
				return;
			}

			_isSwipe = true;
			Close();
		}

		protected void Close()
		{
			// A popup still growing has its tween stopped before the shrink starts.
			if(_isOpening)
			{
				Tween.Stop();
				_isOpening = false;
			}

			// Already closing: the running shrink and its pending refresh are left alone.
			if(_isClosing)
			{
				return;
			}

			// Cancels the display timer and any pending first refresh request before shrinking.
			StopAllCoroutines();
			Disappear();
		}
	}
}
