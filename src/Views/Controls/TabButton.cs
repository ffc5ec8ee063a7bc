/*
 * Animates a tab between its normal and selected look: Init records the label colour, icon HSV and
 * each background HSV as the normal values, and SetState tweens those, plus glow alpha, toward
 * either the normal or the configured selected values. Selecting through IsSelected animates over
 * AnimationDuration, while OnEnable reapplies the current state instantly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Controls
{
	[AddComponentMenu("Braredex/UI/Controls/Tab Button Script")]
	public class TabButton : MonoBehaviour
	{
		public UILabel Label;

		public List<UISprite> BackgroundSprites;

		public UISprite IconSprite;

		public UISprite GlowSprite;

		public float AnimationDuration = 0.3f;

		public Color LabelSelectedColor = new Color(1f, 0.674509823322296f, 0.4784314036369324f, 1f);

		public Vector3 IconSelectedHsv = new Vector3(0f, 1.2f, 1.2f);

		public Vector3 BackgroundSelectedHsv = new Vector3(0f, 1.2f, 1.2f);

		[System.NonSerialized]
		private bool _isInited;

		[System.NonSerialized]
		private bool _isSelected;

		[System.NonSerialized]
		private Color _labelNormalColor = Color.white;

		[System.NonSerialized]
		private Vector3 _iconNormalHsv = UIGeometry.HSVzero;

		[System.NonSerialized]
		private List<Vector3> _backgroundNormalHsv = new List<Vector3>();

		/// <summary>
		/// Only an actual change triggers SetState, so assigning the same value starts no tween.
		/// </summary>
		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				if (_isSelected != value)
				{
					_isSelected = value;
					SetState(_isSelected);
				}
			}
		}

		protected virtual void Awake()
		{
			if (!_isInited)
			{
				Init();
			}
		}

		protected virtual void OnEnable()
		{
			if (_isInited)
				SetState(IsSelected, true);
		}

		private void Init()
		{
			// Hides the glow at once so an unselected tab starts without it.
			RunAlpha(GlowSprite, false, 0f, 0f, true);

			if (Label != null)
				_labelNormalColor = Label.color;

			if (IconSprite != null)
				_iconNormalHsv = IconSprite.Hsv;

			// Adds an entry for every slot, a null sprite included, so _backgroundNormalHsv stays
			// index-aligned with BackgroundSprites for SetState.
			foreach (UISprite backgroundSprite in BackgroundSprites)
			{
				_backgroundNormalHsv.Add(backgroundSprite != null ? backgroundSprite.Hsv : UIGeometry.HSVzero);
			}

			_isInited = true;
		}

		private void SetState(bool state, bool instant = false)
		{
			// IsSelected can be assigned before Awake runs, so the normal values are captured on
			// first use.
			if (!_isInited)
				Init();

			// A tab whose collider is disabled keeps its current look; neither selection nor
			// deselection changes it.
			if (collider != null && !collider.enabled)
			{
				// вырубленые вкладки подсвечивать не нужно
				return;
			}

			RunColor(Label, state, LabelSelectedColor, _labelNormalColor, instant);
			RunHsv(IconSprite, state, IconSelectedHsv, _iconNormalHsv, instant);
			for (int i = 0; i < BackgroundSprites.Count; i++)
			{
				RunHsv(BackgroundSprites[i], state, BackgroundSelectedHsv, _backgroundNormalHsv[i], instant);
			}
			RunAlpha(GlowSprite, state, 1f, 0f, instant);
		}

		private void RunHsv(UISprite sprite, bool state, Vector3 selected, Vector3 defaultValue, bool instant)
		{
			if (sprite != null)
			{
				Vector3 to = state ? selected : defaultValue;
				TweenHsv tween = TweenHsv.Begin(sprite.gameObject, AnimationDuration, to);
				// Begin always starts a tween; for an instant change the end value is applied and
				// the tween disabled so it never animates.
				if (instant)
				{
					tween.value = tween.to;
					tween.enabled = false;
				}
			}
		}

		private void RunColor(UIWidget widget, bool state, Color selected, Color def, bool instant)
		{
			if (widget != null)
			{
				Color to = state ? selected : def;
				TweenColor tween = TweenColor.Begin(widget.gameObject, AnimationDuration, to);
				if (instant)
				{
					tween.value = tween.to;
					tween.enabled = false;
				}
			}
		}

		private void RunAlpha(UIWidget widget, bool state, float selected, float def, bool instant)
		{
			if (widget != null)
			{
				float to = state ? selected : def;
				TweenAlpha tween = TweenAlpha.Begin(widget.gameObject, AnimationDuration, to);
				if (instant)
				{
					tween.value = tween.to;
					tween.enabled = false;
				}
			}
		}
	}
}
