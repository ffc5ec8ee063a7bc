/*
 * Runs the hospital building's form with two tabs, Hospital and BuildingInfo, of which only one
 * child context is active at a time. The building is found once in Initialize. A change of
 * TabIndex calls SetTab, which disables the previous tab's context and then fills and enables the
 * new one. Each Refresh returns the form to the Hospital tab.
 */
using System.ComponentModel;
using System.Linq;

using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.BlackMarket.Hospital;
using Assets.ViewModel.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.ViewModel.Forms.HospitalForm
{
	public class HospitalFormContext : FormContext<HospitalFormContext>
	{
		/// <summary>
		/// The hospital's level bonus: the share of losses raised for free after an attack and
		/// after a defence.
		/// </summary>
		public static class HospitalBonusContext
		{
			/// <summary>
			/// Writes both shares, e.g. "10% / 15%", into value; extraText names the bonus unless
			/// shortFormat is set.
			/// </summary>
			public static void SetBonus(BuildingLevelInfo levelInfo, StringProperty value, StringProperty extraText, bool shortFormat)
			{
				value.Set(string.Format("{0}% / {1}%", levelInfo.FreeLossesResurrectionPercentAttack ?? 0, levelInfo.FreeLossesResurrectionPercentDefence ?? 0));
				extraText.Set(shortFormat ? string.Empty : Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-freeResurrectionInfo"));
			}
		}

		/// <summary>
		/// The active tab's context; EnableChildren and DisableChildren act only on it, and it is
		/// null before the first SetTab.
		/// </summary>
		private IContext _context;

		private UserRef<Model.Gameplay.Common.SceneObjects.SceneObject> _buildingRef;

		public readonly IntProperty TabIndex = new IntProperty();

		public readonly HospitalTabContext Hospital = new HospitalTabContext();
		public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext();

		protected override void Initialize(UserReadContext user)
		{
			// Takes the first sector building whose type id is 152; when none exists the reference
			// is null and the title is left unset.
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
			// Setting a different index is expected to raise OnChange and so run SetTab; when the
			// index is already Hospital no change fires, so SetTab is called directly.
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
			// Disabling the old context first keeps a single tab active after the switch.
			if (_context != null)
			{
				_context.Disable();
			}

			Tab tab = (Tab)TabIndex.Value;

			switch (tab)
			{
				case Tab.BuildingInfo:
					// The building tab gets the building reference and the form's title property.
					BuildingInfo.Set(_buildingRef, TitleText);
					_context = BuildingInfo;
					break;
				case Tab.Hospital:
					Hospital.Set(true);
					_context = Hospital;
					break;
				default:
					// An index matching neither tab throws instead of leaving a tab active.
					throw new InvalidEnumArgumentException("Invalid tab index in Hospital form context");
			}

			if (_context != null)
			{
				_context.Enable();
			}
		}
	}
}
