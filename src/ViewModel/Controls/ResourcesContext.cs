using System.Linq;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;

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
		public readonly ResourceContext SkillPoints = new ResourceContext(true);
		public readonly ResourceContext ConstructionBlocks = new ResourceContext(true);
		public readonly ResourceContext UpgradeBuilding = new ResourceContext(true);
		public readonly ResourceContext UpgradeTechnology1 = new ResourceContext(true);
		public readonly ResourceContext UpgradeTechnology2 = new ResourceContext(true);
		public readonly BoolProperty IsFree = new BoolProperty(true);

		/// <summary>
		/// The crystals under their later name.
		/// </summary>
		public ResourceContext ProtoCrystals
		{
			get { return BlackCrystals; }
		}

		/// <summary>
		/// Hides, or shows, the empty amounts of every resource from the next Set on.
		/// </summary>
		public bool IsHideEmpty
		{
			set
			{
				foreach (var resource in All)
					resource.IsHideEmpty = value;
			}
		}

		private ResourceContext[] All
		{
			get { return new[] { GoldMoney, Money, Uranium, Titanite, Biochips, BlackCrystals, SkillPoints, ConstructionBlocks, UpgradeBuilding, UpgradeTechnology1, UpgradeTechnology2 }; }
		}

		private Resources _resources;

		public Resources Resources
		{
			get { return _resources; }
		}

		public bool IsVisible
		{
			get { return All.Any(r => r.IsVisible); }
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

		/// <summary>
		/// Resources with the skill points, construction blocks and upgrade packs beside them; an
		/// extra is short only where missingAdditionalRes says so.
		/// </summary>
		public void Set(UserReadContext user, Resources resources, string postValue = "", Resources missingResources = null, int skillPoints = 0, AdditionalResources additionalRes = null, AdditionalResources missingAdditionalRes = null)
		{
			Set(resources, postValue, missingResources, user);
			var extra = additionalRes ?? new AdditionalResources();
			var missing = missingAdditionalRes ?? new AdditionalResources();
			SkillPoints.SetValue(skillPoints, postValue, true);
			ConstructionBlocks.SetValue(extra.ConstructionBlocks, postValue, missing.ConstructionBlocks <= 0);
			UpgradeBuilding.SetValue(extra.UpgradeBuilding, postValue, missing.UpgradeBuilding <= 0);
			UpgradeTechnology1.SetValue(extra.UpgradeTechnology1, postValue, missing.UpgradeTechnology1 <= 0);
			UpgradeTechnology2.SetValue(extra.UpgradeTechnology2, postValue, missing.UpgradeTechnology2 <= 0);
			IsFree.Set(IsEmpty() && !extra.CheckAdditionalResources());
		}

		public void SetConstructionBlocks(int count, bool isEnough, string postValue)
		{
			ConstructionBlocks.SetValue(count, postValue, isEnough);
		}
	}
}
