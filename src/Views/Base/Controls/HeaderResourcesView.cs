/*
 * Each time it is enabled, sets or clears a number formatter on six header resource contexts,
 * depending on AdditionalResourcesContraction. With the flag on, each resource gets FormatNumber,
 * which shortens counts above 1000. With the flag off, the formatter is set to null.
 */
using System;
using System.Globalization;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base.Controls;
using Assets.Views.Base.Common;
using Assets.Views.Common;

namespace Assets.Views.Base.Controls
{
	public class HeaderResourcesView : BaseView<HeaderResourcesContext>
	{
		public bool AdditionalResourcesContraction;

		protected override void OnEnabled()
		{
			base.OnEnabled();
			SetNumberProcessing(Context.Resources.ProtoCrystals, AdditionalResourcesContraction);
			SetNumberProcessing(Context.Resources.Biochips, AdditionalResourcesContraction);
			SetNumberProcessing(Context.Resources.SkillPoints, AdditionalResourcesContraction);
			SetNumberProcessing(Context.Resources.UpgradeBuilding, AdditionalResourcesContraction);
			SetNumberProcessing(Context.Resources.UpgradeTechnology1, AdditionalResourcesContraction);
			SetNumberProcessing(Context.Resources.UpgradeTechnology2, AdditionalResourcesContraction);
		}
		private static void SetNumberProcessing(ResourceContext resource, bool enable)
		{
			resource.NumbersProcessing = enable 
				? FormatNumber
				: default(Func<int, string>);
		}
		private static string FormatNumber(int count)
		{
			// For example, 1500 gives 1.5 plus the localized thousand suffix, 2000 gives 2 plus
			// the suffix because # drops the zero, and 1000 itself prints as 1000. The shortened
			// branch uses the current culture's decimal separator, while the other branch uses the
			// invariant culture.
			return count > 1000
					   ? string.Format("{0:#.#}{1}", count/1000f, Localizer.Instance.Localize("command-shortening-thousand"))
					   : count.ToString(CultureInfo.InvariantCulture);
		}
	}
}
