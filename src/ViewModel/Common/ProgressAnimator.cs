/*
 * Drives a slider from a bound float value and, when a remaining-time value is also bound, keeps
 * it moving toward 1 between updates. Bind subscribes OnChange to both bound properties and Unbind
 * detaches and clears them. Each change snaps the slider to the current value and works out a
 * speed that would reach 1 as the remaining time runs out. Update then advances the slider by that
 * speed every frame.
 */
namespace Assets.ViewModel.Common
{
	using Assets.ViewModel.Common.Contextes.Core;
	using Assets.Views.Common.Binding.Core;

	public class ProgressAnimator : NguiBinding
	{
		protected UISlider UiSliderReceiver;
		/// <summary>
		/// Second binding path, for the remaining time; registered in RegisterPaths next to the
		/// base Path, which supplies the progress value.
		/// </summary>
		public BindingPath LeftTimePath;
		/// <summary>
		/// The unit's animation that moves along with the progress; null when none is shown.
		/// </summary>
		public UnityEngine.Animation AnimatedObject;
		protected Property<float> LeftTime;
		protected Property<float> CurrentValue;
		protected float NormalizationDeltaTime = 1.0f;
		protected float PastTime = -1.0f;
		/// <summary>
		/// Slider units per unit of LeftTime. It keeps its last value when LeftTime is missing or
		/// not positive.
		/// </summary>
		protected float Speed;
	
		protected override void RegisterPaths()
		{
			base.RegisterPaths();
			this.RegisterPath(ref this.LeftTimePath);
		}

		protected override void OnAwake()
		{
			this.UiSliderReceiver = this.gameObject.GetComponent<UISlider>();
		}

		protected override void Bind()
		{
			this.CurrentValue = this.FindProperty<float>(this.Path);
			if (this.CurrentValue != null)
			{
				// Both properties share one handler, so a change to either one recomputes the
				// slider position and the speed.
				this.CurrentValue.OnChange += this.OnChange;
			}

			this.LeftTime = this.FindProperty<float>(this.LeftTimePath);
			if (this.LeftTime != null)
			{
				this.LeftTime.OnChange += this.OnChange;
			}
		}

		protected override void Unbind()
		{
			if (this.LeftTime != null)
			{
				this.LeftTime.OnChange -= this.OnChange;
				this.LeftTime = null;
			}

			if (this.CurrentValue != null)
			{
				this.CurrentValue.OnChange -= this.OnChange;
				this.CurrentValue = null;
			}
		}

		protected override void OnChange()
		{
			// Without a progress value there is nothing to show, so the speed is not recomputed
			// either.
			if (this.CurrentValue == null)
			{
				return;
			}

			this.UiSliderReceiver.value = this.CurrentValue.Value;
			if (this.LeftTime != null && this.LeftTime.Value > 0)
			{
				// Example: a value of 0.4 and a LeftTime of 30 give (1 - 0.4) / 30 = 0.02, so the
				// slider reaches 1 after 30 more units of time.
				this.Speed = (1 - this.CurrentValue.Value) / this.LeftTime.Value;
			}

			base.OnChange();
		}

		protected void Update()
		{
			// A NaN would turn every later addition into NaN, so the slider restarts from 0.
			if (float.IsNaN(this.UiSliderReceiver.value))
			{
				this.UiSliderReceiver.value = 0;
			}

			this.UiSliderReceiver.value += this.Speed * UnityEngine.Time.deltaTime;
		}
	}
}
