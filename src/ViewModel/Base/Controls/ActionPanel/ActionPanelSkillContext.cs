/*
 * Action-panel context for the skill currently being researched, filling the
 * ActionPanelBaseHeroContext hooks from user.Skills.ResearchingSkill. It refreshes on skill
 * changes and normalized ticks. The boost price is the InstantSkill instant price for the skill's
 * type id. Boost actions go through BuySkillBoostCmd or the boost form, both given CurrentItem.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Gameplay.Shop.Commands;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Forms.Boost;
using Assets.ViewModel.Base.Forms.UserInfo;
using Assets.ViewModel.Forms.UserInfo;
using Assets.Model.Common.Misc;

namespace Assets.ViewModel.Base.Controls.ActionPanel
{
	public class ActionPanelSkillContext : ActionPanelBaseHeroContext<Skill>
	{
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable<Skill>(user.Skills.OnChanged);
            Subscriber.EnableOnNormalized();
        }

		protected override UserRef<Skill> GetCurrentItem(UserReadContext user)
		{
            // Wraps null when no skill is being researched.
            return new UserRef<Skill>(user, user.Skills.ResearchingSkill);
		}

		protected override ConstructionObjInfo GetItem(UserReadContext user)
		{
		    // Reads ResearchingSkill directly rather than through CurrentItem. Returns null when
		    // no skill is in research.
		    Skill item = user.Skills.ResearchingSkill;
            return item == null ? null : item.ConstructionInfo;
		}

        protected override Resources GetBoostCost(UserReadContext user)
        {
            // Dereferences ResearchingSkill, so it needs a skill to be in research.
            return user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, user.Skills.ResearchingSkill.TypeId);
        }

        public override void OpenForm()
        {
            AppViewModel.Forms.Open(FormType.CurrentUserInfoForm, new UserInfoContext.State { TabToOpen = UserInfoContext.Tab.Skills });
        }

        protected override void ExecuteBoostCmd()
        {
            new BuySkillBoostCmd(CurrentItem).Execute();
        }

        protected override BoostContext.State GetBoostContex()
        {
            return new BoostContext.State(CurrentItem);
        }

        protected override void SetProperty(UserReadContext user)
        {
            Skill item = user.Skills.ResearchingSkill;
            // The panel icon index is derived from the skill type by SkillsHelper rather than
            // taken from an item id.
            InventoryItem.Set(SkillsHelper.GetSkillIconIndex(item.SkillType));
            Name.Set(item.SkillType.Name);
        }
    }
}
