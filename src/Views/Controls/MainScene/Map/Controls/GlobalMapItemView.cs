/*
 * Base views for global map items. They handle a fade-in of Image, binding tied to enable state
 * and smooth show or hide, placement on the map grid, and title alpha driven by camera zoom.
 * _binded makes Bind and Unbind run once per transition, and only while Context is set. The
 * generic subclass adds a typed context whose change unbinds, swaps and rebinds. OnIntialized and
 * AnimateShow read Controller, so Initialize must have run first.
 */
using System;
using System.Collections;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Views.Controls.MainScene.Map.Controls
{
	public abstract class GlobalMapItemView : GlobalMapItemDataContext, ICameraZoomListener
	{
		public UISprite Image;
		public Transform Main;
		public DragHandler ImageClickHandler;
		public UIWidget TitleWidget;

		public float CurrentScale { get; set; }

		private IEnumerator _runningShowAnimation;

		private bool _binded;

		protected abstract void Bind();
		protected abstract void Unbind();

		/// <summary>
		/// Without an Image, smooth show and hide fall back to activating and deactivating the
		/// whole object.
		/// </summary>
		private bool CanDisableSmooth
		{
			get { return Image != null; }
		}

		protected virtual bool ChangeTitleAlfaByZoom
		{
			get { return true; }
		}

		protected virtual void Start()
		{
			InitClickHandler(ImageClickHandler);
		}

		protected override void OnIntializing()
		{
			if (Image != null)
			{
				StartAnimatedShow();
			}

			OnIntialized();
		}

		/// <summary>
		/// Does nothing while inactive, and restarts the fade only if none is running.
		/// </summary>
		public void EnableSmooth()
		{
			if (!CanDisableSmooth)
			{
				gameObject.SetActive(true);
				return;
			}

			if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
			{
				return;
			}

			if (Image != null && _runningShowAnimation == null)
			{
				StartAnimatedShow();
			}

			BindInternal();
		}

		/// <summary>
		/// Hides by stopping the fade and setting alpha to 0 while the object stays active, then
		/// unbinds.
		/// </summary>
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
			Image.alpha = 0;

			UnbindInternal();
		}

		protected void OnEnable()
		{
			BindInternal();
		}

		protected void OnDisable()
		{
			UnbindInternal();
		}

		public virtual void OnCameraZoomed(CameraZoom zoom)
		{
			if (!ChangeTitleAlfaByZoom || zoom == null)
			{
				return;
			}

			ChangeMenuAlpha(zoom.Zoom);
		}

		/// <summary>
		/// Alpha is 2 minus zoom: zoom 1 gives 1, zoom 1.5 gives 0.5, zoom 2 gives 0.
		/// </summary>
		protected void ChangeMenuAlpha(float zoom)
		{
			if (TitleWidget != null)
			{
				TitleWidget.alpha = 2 - zoom;
			}
		}

		/// <summary>
		/// Uses 300-unit cells plus a per-position image offset; tower positions use 10-unit cells
		/// with no offset. For example, (3,4) maps to (900,1200).
		/// </summary>
		protected void UpdatePosition(MapPosStruct pos)
		{
			ApplyOffset(pos);
			UpdatePosition(pos, 300);
		}

		protected void UpdateTowerPosition(MapPosStruct pos)
		{
			UpdatePosition(pos, 10);
		}

		protected void UpdatePosition(MapPosStruct pos, int cellSize)
		{
			Main.localPosition = new Vector3(pos.X * cellSize, pos.Y * cellSize);
		}

		/// <summary>
		/// Offsets the image by values GlobalMapUtils derives from each coordinate and the sprite's
		/// width or height.
		/// </summary>
		private void ApplyOffset(MapPosStruct pos)
		{
			if (Image == null)
			{
				return;
			}

			var atlasSprite = Image.GetAtlasSprite();
			if (atlasSprite == null)
			{
				return;
			}

			var x = GlobalMapUtils.GetOffset(pos.X, atlasSprite.width);
			var y = GlobalMapUtils.GetOffset(pos.Y, atlasSprite.height);

			Image.transform.localPosition = new Vector3(x, y);
		}

		/// <summary>
		/// Editor menu action that previews the offset for random coordinates from 0 to 99.
		/// </summary>
		[ContextMenu("Apply Random offset")]
		public void ApplyRandomOffset()
		{
			var x = (int)(UnityEngine.Random.value * 100);
			var y = (int)(UnityEngine.Random.value * 100);

			ApplyOffset(new MapPosStruct(x, y));
		}

		/// <summary>
		/// Start calls this, so Controller must be set by then for the handler to receive the
		/// controller's DragScrollView.
		/// </summary>
		protected void InitClickHandler(DragHandler handler)
		{
			if (handler == null)
			{
				return;
			}

			handler.Clicked += ImageClickHandlerOnClickEvent;

			if (Controller != null)
			{
				handler.DragScrollView = Controller.DragScrollView;
			}
		}

		protected void OnIntialized()
		{
			if (Controller.CurrentCamera != null)
			{
				Controller.CurrentCamera.SendMessageToRoot(gameObject, true);
			}
		}

		protected virtual void ImageClickHandlerOnClickEvent()
		{
		}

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

		/// <summary>
		/// Marks the view bound even without a Context, then applies the controller camera's
		/// current zoom to the title.
		/// </summary>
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

			_binded = true;

			if (Controller != null)
			{
				OnCameraZoomed(Controller.CurrentCamera);
			}
		}

		private void StartAnimatedShow()
		{
			if (!enabled || !gameObject.activeSelf || !gameObject.activeInHierarchy)
			{
				return;
			}

			Image.alpha = 0;
			_runningShowAnimation = AnimateShow();
			StartCoroutine(_runningShowAnimation);
		}

		/// <summary>
		/// Each frame adds goingTime/duration of the remaining gap to alpha; the first step has
		/// goingTime 0 and changes nothing. The loop ends when alpha reaches 1 or the duration
		/// passes, and alpha is then forced to 1.
		/// </summary>
		private IEnumerator AnimateShow()
		{
			float goingTime = 0;
			var duration = Controller.ItemShowDuration;

			while (Image.alpha < 1f && goingTime < duration)
			{
				Image.alpha = Mathf.Min(1, Image.alpha + (1 - Image.alpha)*goingTime/duration);
				yield return null;
				goingTime += Time.deltaTime;
			}

			Image.alpha = 1;
			_runningShowAnimation = null;
		}
	}

	public abstract class GlobalMapItemView<TContext> : GlobalMapItemView where TContext : class, IContext
	{
		public TContext Context { get; private set; }

		/// <summary>
		/// Setting the same reference is a no-op. The base Context is also assigned, so the base
		/// class's null checks see the new value.
		/// </summary>
		public void SetContext(TContext context)
		{
			if (Context == context)
			{
				return;
			}

			UnbindInternal();

			Context = context;
			base.Context = Context;

			UpdateContext();

			// If disabled, binding waits for OnEnable.
			if (enabled)
			{
				BindInternal();
			}
		}
	}
}
