/*
 * Base of every map item view, binding its context while it is enabled and bound, fading in its
 * widget, and placing itself on the grid. The controller calls Initialize and then SetContext, and
 * it toggles visibility through EnableSmooth and DisableSmooth. Items with a MainWidget stay
 * active and fade in; items without one are simply activated or deactivated. _binded ensures Bind
 * and Unbind alternate, whichever of OnEnable, OnDisable, SetContext or the smooth calls triggers
 * them. A grid cell position is applied in two layers: Main moves to the cell, and Holder gets a
 * per-cell offset.
 */
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using System;
using System.Collections;
using UnityEngine;
using Assets.Views.Controls;
using Assets.Views.Common.Utils;
using Assets.Views.Controls.MainScene.Map.Controls;
using Assets.ViewModel;
using Assets.Views.NGUI.Controls.MainScene.Map;

namespace Assets.Views.Base.Controls.MainScene.Map.Controls
{
	public abstract class GlobalMapItemView : GlobalMapItemDataContext, ICameraZoomListener
	{
		public Transform Main;
		
		public DragHandler ImageClickHandler;
		
		public UIWidget TitleWidget;
		
		/// <summary>
		/// Null here means the item has no widget, which turns off fade-in and makes EnableSmooth
		/// and DisableSmooth toggle the whole object.
		/// </summary>
		public virtual UIWidget MainWidget { get { return null; } }

		/// <summary>
		/// Items drawn with a native sprite instead of a widget return its renderer here.
		/// </summary>
		public virtual SpriteRenderer ImageRenderer { get { return null; } }

		public virtual Vector2 ImageSize
		{
			// Throws when MainWidget is null, so subclasses without a widget must override this.
			get { return new Vector2(MainWidget.width, MainWidget.height); }
		}

		/// <summary>
		/// The object that carries the item's image: its widget, else its sprite renderer.
		/// </summary>
		protected GameObject Holder
		{
			get { return MainWidget != null ? MainWidget.gameObject : ImageRenderer.gameObject; }
		}
		
		public event Action PositionUpdated;
		
		private IEnumerator _runningShowAnimation;
		
		private bool _binded;
		
		public float CurrentScale { get; set; }

		/// <summary>
		/// Only widget items can be hidden by alpha while staying active.
		/// </summary>
		private bool CanDisableSmooth
		{
			get { return MainWidget != null; }
		}

		protected virtual bool ChangeTitleAlfaByZoom
		{
			get { return true; }
		}

		protected virtual void Start()
		{
			InitClickHandler(ImageClickHandler);
		}

		protected abstract void Bind();
		
		protected abstract void Unbind();

		protected override void OnIntializing()
		{
			if (MainWidget != null)
			{
				// Fades in from alpha 0 as soon as the controller attaches, before OnIntialized
				// runs.
				StartAnimatedShow();
			}
			OnIntialized();
		}

		public void EnableSmooth()
		{
			if (!CanDisableSmooth)
			{
				gameObject.SetActive(true);
				return;
			}
			// A disabled object has no running coroutines, so the fade is only restarted while
			// active.
			if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
			{
				return;
			}

			if (MainWidget != null && _runningShowAnimation == null)
			{
				StartAnimatedShow();
			}
			BindInternal();
		}

		public void DisableSmooth()
		{
			if (!CanDisableSmooth)
			{
				gameObject.SetActive(false);
				return;
			}
			if (_runningShowAnimation != null)
			{
				StopCoroutine(_runningShowAnimation);
			}
			_runningShowAnimation = null;
			// Hides instantly by alpha while the object stays active, so the view can be reused
			// from the cache.
			MainWidget.alpha = 0;
			UnbindInternal();
		}

		protected void OnEnable()
		{
			if (MainWidget != null)
			{
				MainWidget.OnSizeChanged += UpdatePositionBySizeOnChange;
			}
			BindInternal();
		}

		protected void OnDisable()
		{
			if (MainWidget != null)
			{
				MainWidget.OnSizeChanged -= UpdatePositionBySizeOnChange;
			}
			// Unity stops coroutines on disable, so the handle is cleared to let EnableSmooth
			// start a new fade.
			_runningShowAnimation = null;
			UnbindInternal();
		}

		public virtual void OnCameraZoomed(CameraZoom zoom)
		{
			if (ChangeTitleAlfaByZoom && zoom != null)
			{
				ChangeMenuAlpha(zoom.Zoom, zoom.MaxZoom);
			}
		}

		protected void ChangeMenuAlpha(float zoom, float maxZoom)
		{
			if (TitleWidget != null)
			{
				// Titles fade as zoom approaches maxZoom, e.g. maxZoom 1.5 and zoom 1 gives alpha
				// 0.5.
				TitleWidget.alpha = maxZoom - zoom;
			}
		}

		protected virtual void UpdatePositionBySizeOnChange() { }

		protected void UpdatePosition(MapPosStruct pos)
		{
			ApplyOffset(pos);
			UpdatePosition(pos, GlobalMapUtils.CellSize);
			if (PositionUpdated != null)
			{
				PositionUpdated();
			}
		}

		protected void UpdateTowerPosition(MapPosStruct pos)
		{
			UpdatePosition(pos, GlobalMapUtils.MapTowerCellSize);
		}

		protected virtual void UpdatePosition(MapPosStruct pos, int cellSize)
		{
			// Centres the image in x and vertically centres it in the cell, e.g. cellSize 64,
			// image height 40, pos (3,2) gives (224,140); cellSize / 2 is integer division.
			int containedArealSize = (int)ImageSize.y;
			float freeForOffsetSize = (cellSize - containedArealSize) * 0.5f;
			Vector3 oldPosition = Main.localPosition;
			var newPosition = new Vector3(pos.X * cellSize + cellSize / 2, pos.Y * cellSize + freeForOffsetSize);

			// Skips the write when the move is under 0.001 units, to avoid touching the transform
			// without a real change.
			if (Mathf.Abs(oldPosition.x - newPosition.x) > 0.001f || Mathf.Abs(oldPosition.y - newPosition.y) > 0.001f)
			{
				Main.localPosition = newPosition;
			}
		}

		protected virtual void ApplyOffset(MapPosStruct pos)
		{
			// Needs MainWidget; widgetless subclasses must override this or call SetOffset with
			// their own size.
			SetOffset(pos, MainWidget.width, MainWidget.height);
		}

		protected void SetOffset(MapPosStruct pos, int width, int height)
		{
			// The offset goes on Holder, not Main, so it shifts the image within a cell that
			// UpdatePosition has already placed.
			Vector3 oldPosition = Holder.transform.localPosition;
			int xOffset = GlobalMapUtils.GetOffset(pos.X, width);
			int yOffset = GlobalMapUtils.GetOffset(pos.Y, height);

			if (Mathf.Abs(oldPosition.x - xOffset) > 0.001f || Mathf.Abs(oldPosition.y - yOffset) > 0.001f)
			{
				Holder.transform.localPosition = new Vector3(xOffset, yOffset);
			}
		}

		[ContextMenu("Apply Random offset")]
		public void ApplyRandomOffset()
		{
			int xRandom = (int)(UnityEngine.Random.value * 100);
			int yRandom = (int)(UnityEngine.Random.value * 100);

			ApplyOffset(new MapPosStruct(xRandom, yRandom));
		}

		protected void InitClickHandler(DragHandler handler)
		{
			if (handler == null)
			{
				return;
			}
			handler.Clicked += ImageClickHandlerOnClickEvent;
			// Controller is set in Initialize, which the controller calls before Start, so
			// dragging on the image scrolls the map's scroll view.
			if (Controller != null)
			{
				// The map is dragged through its scroll view rather than a camera.
				handler.DragScrollView = handler.gameObject.GetOrAddComponent<UIDragScrollView>();
				handler.DragScrollView.scrollView = Controller.CurrentScrollView.View;
			}
		}

		protected void OnIntialized()
		{
			// Dereferences Controller, so Initialize must have been given a controller.
			if (Controller.CurrentCameraZoom != null)
			{
				Controller.CurrentCameraZoom.SendMessageToRoot(gameObject, true);
			}
		}

		protected virtual void ImageClickHandlerOnClickEvent()
		{
			AppViewModel.MainScene.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput.Set(false);
		}

		/// <summary>
		/// Unbind is skipped when there is no Context, but the bound flag is still cleared so the
		/// next BindInternal runs.
		/// </summary>
		protected void UnbindInternal()
		{
			if (!_binded)
			{
				return;
			}
			if (Context != null)
			{
				Unbind();
			}
			_binded = false;
		}

		protected void BindInternal()
		{
			if (_binded)
			{
				return;
			}
			if (Context != null)
			{
				Bind();
			}

			// Marked bound even without a Context; SetContext resets this through UnbindInternal
			// before it binds again.
			_binded = true;
			if (Controller != null)
			{
				// Applies the current zoom at once, so title alpha is right without waiting for
				// the next zoom event.
				OnCameraZoomed(Controller.CurrentCameraZoom);
			}
		}

		private void StartAnimatedShow()
		{
			if (!enabled || !gameObject.activeSelf || !gameObject.activeInHierarchy)
			{
				return;
			}

			MainWidget.alpha = 0;
			_runningShowAnimation = AnimateShow();
			StartCoroutine(_runningShowAnimation);
		}

		private IEnumerator AnimateShow()
		{
			float goingTime = 0;
			float duration = Controller.ItemShowDuration;
			while (MainWidget.alpha < 1 && goingTime < duration)
			{
				// Each frame closes the gap to 1 by goingTime / duration; the first pass, at time
				// 0, leaves alpha unchanged.
				MainWidget.alpha = Mathf.Min(1, MainWidget.alpha + (1 - MainWidget.alpha) * goingTime / duration);
				yield return null;
				goingTime += Time.deltaTime;
			}
			// Forces full opacity when the duration runs out before alpha reaches 1.
			MainWidget.alpha = 1;
			_runningShowAnimation = null;
		}
	}
}
