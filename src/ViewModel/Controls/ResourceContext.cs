using System;
using System.Globalization;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Controls
{
	/// <summary>
	/// One resource amount as a view shows it: the text, whether the user has enough of it, and
	/// whether it is shown at all (an empty amount is hidden when IsHideEmpty is set).
	/// </summary>
	public class ResourceContext : SimpleContext
	{
		public readonly StringProperty Value = new StringProperty();
		public readonly BoolProperty IsEnough = new BoolProperty(true);
		public readonly BoolProperty Visible = new BoolProperty();

		/// <summary>
		/// Formats the rounded amount; null shows it in full.
		/// </summary>
		public Func<int, string> NumbersProcessing;

		public bool IsHideEmpty;

		public ResourceContext()
		{
		}

		public ResourceContext(bool isHideEmpty)
		{
			IsHideEmpty = isHideEmpty;
		}

		public bool IsVisible
		{
			get { return Visible.Value; }
		}

		public void SetValue(double value, string postValue, bool isEnough)
		{
			var count = (int)Math.Round(value, MidpointRounding.AwayFromZero);
			var text = NumbersProcessing != null ? NumbersProcessing(count) : count.ToString(CultureInfo.InvariantCulture);
			Value.Set(text + postValue);
			IsEnough.Set(isEnough);
			Visible.Set(!IsHideEmpty || count != 0);
		}
	}
}
