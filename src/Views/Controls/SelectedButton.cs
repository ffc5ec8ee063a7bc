/*
 * Shows a button's sprite from two inputs: the bound boolean picks the active or normal sprite,
 * and the collider's enabled state overrides both with the disabled sprite. ApplyNewValue and the
 * IsEnabled setter both end in UpdateSprite, so either change redraws it.
 */
using System;
using Assets.Views.Common.Binding.UI;
using UnityEngine;

namespace Assets.Views.Controls
{
	[AddComponentMenu("Braredex/Binding/Selected Button Binding")]
	public class SelectedButton : NguiBooleanBinding
	{
		#region Fields

		public UISprite Target;

		public string
			NormalSprite = "main_button",
			ActiveSprite = "main_button_pressed",
			DisableSprite = "main_button_disabled";

		private String _currentSprite = "main_button";

		#endregion

		#region Properties

		/// <summary>
		/// Reads and writes the collider's enabled flag; with no collider it reads false and
		/// setting it does nothing.
		/// </summary>
		public Boolean IsEnabled
		{
			get
			{
				Collider col = collider;
				return col && col.enabled;
			}
			set
			{
				Collider col = collider;
				if (!col)
				{
					return;
				}
				if (col.enabled != value)
				{
					col.enabled = value;
					UpdateSprite();
				}
			}
		}

		#endregion

		protected override void OnAwake()
		{
			base.OnAwake();


			if (Target == null)
			{
				Target = GetComponentInChildren<UISprite>();
			}

			UpdateSprite();
		}

		private void UpdateSprite()
		{
			if (Target != null)
			{
				Target.spriteName = IsEnabled ? _currentSprite : DisableSprite;
				Target.MakePixelPerfect();
			}
		}

		protected override void ApplyNewValue(Boolean newValue)
		{
			_currentSprite = newValue ? ActiveSprite : NormalSprite;
			UpdateSprite();
		}
	}
}
