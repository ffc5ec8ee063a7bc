using System;
using System.Collections;
using Assets.Views.Common.Utils;
using Assets.Views.Controls.Layouts;
using UnityEngine;

namespace Assets.Views.Controls
{
	/// <summary>
	/// Extends the NGUI scroll view: ignores input while two or more touches are down, can glide to
	/// a point with a tween, and can take its bounds from a widget instead of its content.
	/// </summary>
	[AddComponentMenu("Braredex/Scroll View Extended")]
	public class ScrollView : UIScrollView, IInstantiateInitable
	{
		#region Fields

		private IEnumerator _dirtyPositionEnumerator;

		public delegate void MoveRelativeHandler(Vector3 offset);

		public event MoveRelativeHandler OnRelativeMove;

		/// <summary>
		/// Number of frames ResetOnNextFrame waits before recalculating the position.
		/// </summary>
		public int FrameDelay = 3;

		public bool NeedResetOnLoad = true;

		/// <summary>
		/// Альтернативные границы - используются если задано значение 
		/// </summary>
		public UIWidget Bounds;

		private bool _moving;

		private Vector3 _offset;

		private TweenPosition _runningTween;

		/// <summary>
		/// Признак того, что нужно сделать пересчет позиции, после того, как префаб заинстанцировался
		/// </summary>
		private bool _isNeedLateReset;

		/// <summary>
		/// Флаг, что пользователь попытался проскролить при ограниченном перетаскивании
		/// </summary>
		private bool _draggingWhileConstraint;

		/// <summary>
		/// Признак мультитача на экране
		///, тогда панель перестает реагировать на любые прикосновения
		/// </summary>
		private bool _multiTouchEnabled;

		#endregion

		#region Properties

		public Vector3 ExtraOffset
		{
			get { return _offset; }
		}

		/// <summary>
		/// Является ли скролл-панель продолжительной после прекращения перетаскивания
		/// </summary>
		public bool IsRunningByMomentum
		{
			get { return !mPressed && mMomentum.magnitude > 0.0001f; }
		}

		/// <summary>
		/// Скролл-панель подтягивается с помощью SpringPanel
		/// </summary>
		public bool IsSpringing
		{
			get { return GetComponent<SpringPanel>() != null; }
		}

		/// <summary>
		/// Перетаскивание выводит содержимое за границы панели
		/// </summary>
		public bool IsConstraintDrag
		{
			// Only true while pressed; any constrain offset above one unit counts as dragging past
			// the edges.
			get { return mPressed && (mPanel.CalculateConstrainOffset(bounds.min, bounds.max).magnitude > 1f); }
		}

		/// <summary>
		/// Признак, что скролл-панель были прокручена после мнговенного перетаскивания после которого был пущен импульс
		/// </summary>
		public bool OnMomentumAfterConstraintDrag { get; protected set; }

		/// <summary>
		/// Bounds используемые при перетаскивании панели 
		/// </summary>
		/// <remarks>Если ссылки на Bounds нету, то стандартные Bounds будут вызваны</remarks>
		public override Bounds bounds
		{
			get
			{
				// With a Bounds widget the area is centred on the origin and sized to that widget,
				// so its position plays no part.
				return Bounds == null
						? base.bounds
						: new Bounds(new Vector3(0f, 0f), new Vector3(Bounds.width, Bounds.height));
			}
		}

		public override void Drag()
		{
			if (_multiTouchEnabled)
			{
				return;
			}

			base.Drag();

			// Remembered so that Press on release can tell whether the momentum started from a
			// drag past the edges.
			_draggingWhileConstraint = IsConstraintDrag;
		}

		public override void Press(bool pressed)
		{
			// Multi-touch mode starts once two fingers are down and ends only on a single-finger
			// press or when every finger is lifted.
			if (Input.touchCount == 1 && pressed)
			{
				_multiTouchEnabled = false;
			}
			else if (Input.touchCount >= 2)
			{
				_multiTouchEnabled = true;
			}
			else if (!pressed && Input.touchCount == 0)
			{
				_multiTouchEnabled = false;
			}

			if (_multiTouchEnabled)
			{
				// Мультитач! Защита от глюков при вылезании за гараци и спавнинге
				return;
			}

			base.Press(pressed);

			// Read after base.Press, so on release the momentum left by the drag is already known.
			OnMomentumAfterConstraintDrag = IsRunningByMomentum && _draggingWhileConstraint;
		}

		#endregion

		/// <summary>
		/// Кастомный скролл-метод, где проверяется ещё и multitouch
		/// </summary>
		/// <param name="relative">Offset</param>
		public override void MoveRelative(Vector3 relative)
		{
			if (_multiTouchEnabled)
			{
				// Мультитач! Защита от глюков при вылезании за гараци и спавнинге
				return;
			}

			// A manual drag cancels any glide in progress so the tween and the drag do not fight.
			StopSmoothMove();
			base.MoveRelative(relative);
			RaiseOnRelativeMove(relative);
		}

		/// <summary>
		/// Сброс дополнительного смещения
		/// </summary>
		public void ResetObjectsOffset()
		{
			_offset = Vector3.zero;
		}

		public void MoveSmoothByTweener(Vector3 position, Vector3 offset, AnimationCurve curve, Action callback)
		{
			_moving = true;

			// Duration is chosen from the distance to travel, measured from the current local
			// position.
			float duration = GetDuration(transform.localPosition + position + offset);
			// The tween target is the negated point, so the content moves to bring that point into
			// view.
			_runningTween = TweenPosition.Begin(gameObject, duration, -1.0f * (position + offset), curve);
			StartCoroutine(Move(callback));

			// Kept so callers can read the extra offset later through ExtraOffset, until
			// ResetObjectsOffset clears it.
			_offset = offset;
		}

		public void StopSmoothMove()
		{
			if (_moving && _runningTween != null)
			{
				_runningTween.Stop();
				_runningTween = null;
				_moving = false;
			}
		}

		/// <summary>
		/// Polls every frame and raises OnRelativeMove with the absolute local position, not a
		/// delta, whenever it changes.
		/// </summary>
		private IEnumerator Move(Action callback)
		{
			Vector3 startPos = transform.localPosition;

			while (_moving)
			{
				if (transform.localPosition != startPos)
				{
					startPos = transform.localPosition;
					RaiseOnRelativeMove(transform.localPosition);
				}
				if (_runningTween != null && !_runningTween.enabled)
				{
					_moving = false;
					break;
				}
				yield return null;
			}

			// The callback fires only if the tween reference is still set; StopSmoothMove nulls
			// it, so a cancelled glide gets no callback.
			if (_runningTween != null)
			{
				if (callback != null)
					callback();
				_runningTween = null;
			}
		}

		/// <summary>
		/// Only x and y count. Example: a 30-unit move takes 0.1 s, 120 takes 0.4 s and 500 takes
		/// 0.8 s; exactly 50 or 200 keeps 0.1 s.
		/// </summary>
		private float GetDuration(Vector3 delta)
		{
			float res = 0.1f;
			double magnitude = Math.Sqrt(Math.Pow(delta.x, 2) + Math.Pow(delta.y, 2));
			if (magnitude < 50) res = 0.1f;
			if (magnitude > 50 && magnitude < 200) res = 0.4f;
			if (magnitude > 200) res = 0.8f;
			return res;
		}

		private void RaiseOnRelativeMove(Vector3 offset)
		{
			if (OnRelativeMove != null)
				OnRelativeMove(offset);
		}


		/// <summary>
		/// Мануально позиционировать
		/// </summary>
		public void ResetOnNextFrame()
		{
			// Only one delayed reset is pending at a time, and coroutines cannot start on an
			// inactive object.
			if (_dirtyPositionEnumerator != null || !gameObject.activeInHierarchy)
			{
				return;
			}

			_dirtyPositionEnumerator = ResetPositionWithDelay();
			StartCoroutine(_dirtyPositionEnumerator);

		}

		private IEnumerator ResetPositionWithDelay()
		{
			for (int i = 0; i < FrameDelay; i++)
			{
				yield return null;
			}
			// Cleared before the reset so that ResetPosition may schedule another reset.
			_dirtyPositionEnumerator = null;
			ResetPosition();
		}

		/// <summary>
		/// Deactivation stops the delayed reset's coroutine without clearing its reference; the
		/// reset starts again when the view is shown.
		/// </summary>
		private void OnEnable()
		{
			if (_dirtyPositionEnumerator != null)
			{
				_dirtyPositionEnumerator = null;
				ResetOnNextFrame();
			}
		}
		
		/// <summary>
		/// Only sets a flag; the actual reset happens in the next LateUpdate, after NGUI has
		/// recalculated the scroll size.
		/// </summary>
		public void InstantiateInit()
		{
			/*
				При добавлении страницы из файла (когда страница присутствует в сцене при начальной загрузке)
				пересчет размеров происходит для контейнера с объуктами только через его Start.
				Поэтому перед 1м дейтсивем - пересчитывает контейнер, и пересчитывается размер скрола в LateUpdate.
				Отсюда => позиция скрола - некоректная.
				В случае добавления страницы в Init UI-Root'а - вызывается её Awake, Start.
				Дальше пересчитывается контейнер, и вызывается LateUpdate -> setdirty для позиции скрола.
			 */
			_isNeedLateReset = true;
		}

		protected override void Awake()
		{
			base.Awake();

			if (NeedResetOnLoad)
			{
				InstantiateInitController.AddToInit(this);
			}
		}

		/// <summary>
		/// Пересчитать позицию, если заинстанциализиловались
		/// </summary>
		protected override void LateUpdate()
		{
			base.LateUpdate();

			if (_isNeedLateReset)
			{
				// Runs after base.LateUpdate so that it uses the bounds recalculated this frame.
				ResetPosition();
				_isNeedLateReset = false;
			}
		}

		public override void ResetPosition()
		{
			// Child layouts are validated first so that the base reset measures their final sizes.
			BaseLayout2[] layouts = GetComponentsInChildren<BaseLayout2>();
			foreach (BaseLayout2 layout in layouts)
			{
				layout.Validate();
			}

			base.ResetPosition();
		}

	}
}
