using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Controls
{
	/// <summary>
	/// A price or an amount of resources, one ResourceContext a resource. An amount counts as
	/// enough when nothing of it is missing: from the missing resources given, else from what the
	/// given user holds.
	/// </summary>
	public class ResourcesContext : SimpleContext
	{
		public readonly ResourceContext GoldMoney = new ResourceContext(true);
		public readonly ResourceContext Money = new ResourceContext(true);
		public readonly ResourceContext Uranium = new ResourceContext(true);
		public readonly ResourceContext Titanite = new ResourceContext(true);
		public readonly ResourceContext Biochips = new ResourceContext(true);
		public readonly ResourceContext BlackCrystals = new ResourceContext(true);
		public readonly BoolProperty IsFree = new BoolProperty(true);

		private Resources _resources;

		public Resources Resources
		{
			get { return _resources; }
		}

		public bool IsVisible
		{
			get { return GoldMoney.IsVisible || Money.IsVisible || Uranium.IsVisible || Titanite.IsVisible || Biochips.IsVisible || BlackCrystals.IsVisible; }
		}

		public bool IsEmpty()
		{
			return _resources == null || _resources.GetAny() == 0;
		}

		public void Set(Resources resources, string postValue = "", Resources missingResources = null, UserReadContext user = null)
		{
			_resources = resources;
			var r = resources ?? Resources.Zero;
			var missing = missingResources;
			if (missing == null && user != null)
				missing = Resources.Substract(r, user.Resources.Raw);

			GoldMoney.SetValue(r.GoldMoney, postValue, missing == null || missing.GoldMoney <= 0);
			Money.SetValue(r.Money, postValue, missing == null || missing.Money <= 0);
			Uranium.SetValue(r.Uranium, postValue, missing == null || missing.Uranium <= 0);
			Titanite.SetValue(r.Titanite, postValue, missing == null || missing.Titanite <= 0);
			Biochips.SetValue(r.Biochips, postValue, missing == null || missing.Biochips <= 0);
			BlackCrystals.SetValue(r.BlackCrystals, postValue, missing == null || missing.BlackCrystals <= 0);
			IsFree.Set(IsEmpty());
		}
	}
}
