using System.ComponentModel;
using System.Linq;

using Assets.Model.Gameplay;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.BlackMarket.Hospital;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.ViewModel.Forms.HospitalForm
{
	/// <summary>
	/// Hospital building window with two tabs; only the active tab's child context is enabled.
	/// </summary>
	public class HospitalFormContext : FormContext<HospitalFormContext>
	{
		private IContext _context;

		private UserRef<Model.Gameplay.Common.SceneObjects.SceneObject> _buildingRef;

		public readonly IntProperty TabIndex = new IntProperty();

		public readonly HospitalTabContext Hospital = new HospitalTabContext();
		public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext();

		protected override void Initialize(UserReadContext user)
		{
			// Binds to the first building whose type id is 152; when none exists the title is left
			// unchanged.
			_buildingRef = new UserRef<Model.Gameplay.Common.SceneObjects.SceneObject>(user, user.Sector.Buildings.FirstOrDefault(b => b.TypeId == 152));

			if (!_buildingRef.IsNull)
			{
				TitleText.Set((string)_buildingRef.Get(user).Type.Name);
			}
		}

		protected override void EnableChildren()
		{
			if (_context != null)
			{
				_context.Enable();
			}
		}

		protected override void DisableChildren()
		{
			if (_context != null)
			{
				_context.Disable();
			}
		}

		protected override void OnEnabled()
		{
			TabIndex.OnChange += SetTab;
		}

		protected override void OnDisabled()
		{
			TabIndex.OnChange -= SetTab;
		}

		protected override void Refresh(UserReadContext user)
		{
			// Every refresh returns to the hospital tab; setting the index fires SetTab through
			// OnChange, otherwise it is called directly.
			if (TabIndex.Value != (int)Tab.Hospital)
			{
				TabIndex.Set((int)Tab.Hospital);
			}
			else
			{
				SetTab();
			}
		}

		private void SetTab()
		{
			// The previous tab is disabled first so two tab contexts are never active together.
			if (_context != null)
			{
				_context.Disable();
			}

			Tab tab = (Tab)TabIndex.Value;

			switch (tab)
			{
				case Tab.BuildingInfo:
					BuildingInfo.Set(_buildingRef, TitleText);
					_context = BuildingInfo;
					break;
				case Tab.Hospital:
					Hospital.Set(true);
					_context = Hospital;
					break;
				default:
					// Any index outside the two tabs throws, and the old context stays disabled.
					throw new InvalidEnumArgumentException("Invalid tab index in Hospital form context");
			}

			if (_context != null)
			{
				_context.Enable();
			}
		}
	}
}
