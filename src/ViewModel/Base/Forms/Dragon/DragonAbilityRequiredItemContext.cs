/*
 * Fills one prerequisite row of the dragon ability info form with the required ability's id, name
 * and level, read from static data. Clicking the row opens that ability's info form. Closing that
 * form returns to this one.
 */
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Dragon
{
	public class DragonAbilityRequiredItemContext : SimpleContext, ISettableContext<RequiredAbility>
	{
		public readonly IntProperty AbilityId = new IntProperty();
		
		public readonly IntProperty Level = new IntProperty();
		public readonly StringProperty Name = new StringProperty();

		public void Set(RequiredAbility requiredAbility)
		{
			var abilityType = StaticData.Current.DragonAbilitiesData.GetAbilityType(requiredAbility.AbilityTypeId);
			// For an unknown ability type the row is left as it was.
			if (abilityType == null)
				return;

			AbilityId.Set(requiredAbility.AbilityTypeId);
			Name.Set(abilityType.Name);
			Level.Set(requiredAbility.RequiredLevel);
		}

		public void OnOpenRequired()
		{
			// Opens the prerequisite's own info form, flagged to return to the previous form when
			// it closes.
			AppViewModel.Forms.Open(FormType.DragonAbilityInfoForm, new DragonAbilityInfoContext.State
				{
					TypeId = AbilityId.Value,
					OpenPreviousAfterResearch = true,
				});
		}
	}
}
