/*
 * Supplies Stormfall values to the action panel from a research entry and a dragon-abilities
 * entry, whose construction infos feed one shared progress bar and timer. Refresh decides whether
 * the dragon ability is available and, from that, the research badge tail. RefreshOnNormalized
 * then fills the progress properties from whichever entry applies.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Controls.ActionPanel;
namespace Assets.ViewModel.Stormfall.Controls.MainScene
{
	public class StormfallActionPanelContext : ActionPanelContext
	{
		public readonly ActionPanelResearchContext Research = new ActionPanelResearchContext(1);
		public readonly ActionPanelDragonAbilitiesContext DragonAbilities = new ActionPanelDragonAbilitiesContext(2);
		public readonly BoolProperty IsDragonAbilityExists = new BoolProperty();

		public readonly FloatProperty ResearchProgress = new FloatProperty();
		public readonly StringProperty ResearchTimeLeft = new StringProperty();
		public readonly BoolProperty ResearchInProgress = new BoolProperty();

		/// <summary>
		/// Badge tail for research; Refresh switches it between "/1" and "/2" and BageTailReserch
		/// returns it.
		/// </summary>
		private string _bageTailResearch = "/1";

		public StormfallActionPanelContext()
		{
		}

		public override string BageTailHero
		{
			get { return "/2"; }
		}

		public override string BageTailReserch
		{
			get { return _bageTailResearch; }
		}

		public override bool GetSkillInProgress
		{
			get { return false; }
		}

		public override bool GetSkillFreeBoost
		{
			get { return false; }
		}

		protected override void Subscribe(UserReadContext user)
		{
			base.Subscribe(user);
			Subscriber.Enable(user.Sector.OnBuildingFinished);
		}

		protected override void Refresh(UserReadContext user)
		{
			// Requires both the dragon feature flag and an active type 1000 building; if either is
			// missing the tail stays "/1".
			IsDragonAbilityExists.Set(Assets.Model.AppModel.Settings.Features.Dragon.Enabled && user.Sector.HasActiveBuilding(1000, 1, 1));
			_bageTailResearch = IsDragonAbilityExists ? "/2" : "/1";
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			base.RefreshOnNormalized(user);

			SetPropertiesResearch(user);
		}

		private void SetPropertiesResearch(UserReadContext user)
		{
			ConstructionObjInfo researchInfo = Research.GetConstructionInfo(user);
			ConstructionObjInfo dragonUpgradeInfo = DragonAbilities.GetConstructionInfo(user);
			// With neither entry under construction the bar is reset: not in progress, zero
			// progress and an empty time.
			if (researchInfo == null && dragonUpgradeInfo == null)
			{
				ResearchInProgress.Set(false);
				ResearchProgress.Set(0);
				ResearchTimeLeft.Set(string.Empty);
				return;
			}
			ConstructionObjInfo targetInfo = null;
			if (researchInfo != null && dragonUpgradeInfo != null)
			{
				// When both are present, CompareLeftTime picks which one the shared bar shows.
				targetInfo = CompareLeftTime(researchInfo, dragonUpgradeInfo);
			}
			else if (researchInfo != null)
			{
				targetInfo = researchInfo;
			}
			else
			{
				targetInfo = dragonUpgradeInfo;
			}
			ResearchInProgress.Set(targetInfo.IsInProgress);
			// Progress is a percentage scaled to 0..1, e.g. 45 becomes 0.45; a missing value shows
			// 0, and a missing LeftTime is formatted as a zero TimeSpan.
			ResearchProgress.Set(!targetInfo.Progress.HasValue ? 0 : ((float)targetInfo.Progress.Value / 100));
			ResearchTimeLeft.Set(FormatHelper.GetDateTimeString(targetInfo.LeftTime ?? default(System.TimeSpan), DateFormatModes.ThreeValues, true, false, false));
		}

		protected override int DragonAbilityInProgress()
		{
			return !DragonAbilities.InProgress ? 0 : 1;
		}
	}
}
