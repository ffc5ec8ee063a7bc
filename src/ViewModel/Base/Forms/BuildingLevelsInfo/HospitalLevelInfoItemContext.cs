/*
 * Adds the hospital's resurrection bonus text to a level row. After the base bonuses, when the
 * level defines both attack and defence free-loss resurrection percentages, a HospitalFormContext
 * helper writes into ExtraText.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.HospitalForm;

namespace Assets.ViewModel.Base.Forms.BuildingLevelsInfo
{
	public class HospitalLevelInfoItemContext : BuildingLevelInfoItemContext
	{
		public override void SetBonuses(UserReadContext user)
		{
			base.SetBonuses(user);
			SceneObject sceneObject = SceneObjectRef.Get(user);
			BuildingLevelInfo levelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(Level);
			double? freeLossesResurrectionPercentAttack = levelInfo.FreeLossesResurrectionPercentAttack;
			if (freeLossesResurrectionPercentAttack != null)
			{
				double? freeLossesResurrectionPercentDefence = levelInfo.FreeLossesResurrectionPercentDefence;
				if (freeLossesResurrectionPercentDefence != null)
				{
					// Uses the current-level bonus just filled by the base call, so the base call
					// must come first.
					HospitalFormContext.HospitalBonusContext.SetBonus(levelInfo, Bonuses.CurrLevelBonus.Value, ExtraText, false);
				}
			}
		}
	}
}
