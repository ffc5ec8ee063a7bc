/*
 * Sets the number formatting for six header resource counters once, in Awake after base.Awake:
 * with AdditionalResourcesContraction on, each resource gets FormatNumber as its formatter,
 * otherwise its formatter is set to null.
 */
using Assets.ViewModel.Controls;
namespace Assets.Views.NGUI.Controls
{
	#region Usings

	using Assets.Model.Common.Localization;
	using Assets.ViewModel.Base.Controls;
	using Assets.Views.Base.Common;

	using System;
	using System.Globalization;
	using Assets.Views.Common;

	#endregion

	public class HeaderResourcesView : BaseView<HeaderResourcesContext>
	{
		#region Constants and Fields

		public bool AdditionalResourcesContraction;

		#endregion

		#region Public Methods

		public void Awake()
		{
			base.Awake();

			SetNumberProcessing(this.Context.Resources.ProtoCrystals, this.AdditionalResourcesContraction);
			SetNumberProcessing(this.Context.Resources.Biochips, this.AdditionalResourcesContraction);
			SetNumberProcessing(this.Context.Resources.SkillPoints, this.AdditionalResourcesContraction);
			SetNumberProcessing(this.Context.Resources.UpgradeBuilding, this.AdditionalResourcesContraction);
			SetNumberProcessing(this.Context.Resources.UpgradeTechnology1, this.AdditionalResourcesContraction);
			SetNumberProcessing(this.Context.Resources.UpgradeTechnology2, this.AdditionalResourcesContraction);
		}

		#endregion

		#region Private Methods

		private static void SetNumberProcessing(ResourceContext resource, bool enable)
		{
			resource.NumbersProcessing = !enable ? null : new Func<int, string>(FormatNumber);
		}

		/// <summary>
		/// Values up to 1000 print in full; larger ones print in thousands with at most one decimal
		/// plus a localized suffix, so 1000 stays 1000, 1500 becomes 1.5 and 2000 becomes 2, each
		/// with the suffix.
		/// </summary>
		private static string FormatNumber(int count)
		{
			const int DIVIDER = 1000;

			if (count <= DIVIDER)
			{
				return count.ToString(CultureInfo.InvariantCulture);
			}

			return string.Format("{0:#.#}{1}", count / (float)DIVIDER, Localizer.Instance.Localize("command-shortening-thousand"));
		}

		#endregion
	}
}
