/*
 * Shows one skill's details: icon, name, level out of max, current and next bonus, research time,
 * unmet requirements and whether research can start. Set reads the user and the static skill type
 * and stores the skill id in _skllId, which Subscribe, RefreshOnNormalized and OnClick read. While
 * the skill is in research, Subscribe enables normalized refreshes, and RefreshOnNormalized
 * updates the countdown until research ends, then calls MarkAsDirtyAndResubscribe. OnClick starts
 * the improvement command and closes the popup when it starts. When a wizard is active, Set
 * refreshes it and ClosePopup disables it.
 */
using System;
using System.Linq;

using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Skills.Commands;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Popups
{
    internal class SkillInfoPopupContext : PopupContextRefreshable<SkillInfoPopupContext.State>
    {
        public class State
        {
            public TreeElement Skill;
        }

        /// <summary>
        /// The skill type id written in Set and read by the refresh, subscribe and click handlers.
        /// </summary>
        private int _skllId;

        public readonly IntProperty SkillIconIndex = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly BoolProperty IsMovementSpeed = new BoolProperty();
        public readonly BoolProperty IsAvailable = new BoolProperty();
        public readonly StringProperty Level = new StringProperty();
        public readonly BoolProperty IsDeveloped = new BoolProperty();

        public readonly BoolProperty ShowCurrentLevelInfo = new BoolProperty();
        public readonly BoolProperty ShowNextLevelInfo = new BoolProperty();
        public readonly BoolProperty ShowDuration = new BoolProperty();

        public readonly StringProperty CurrentBonus = new StringProperty();
        public readonly StringProperty NextLevelBonus = new StringProperty();
        public readonly StringProperty NextBonusText = new StringProperty();
        public readonly StringProperty Time = new StringProperty();

        public readonly StringProperty TimeLabelText = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();

        public readonly BoolProperty ShowButton = new BoolProperty();

        public readonly StringProperty Required = new StringProperty();
        public readonly BoolProperty ShowRequired = new BoolProperty();

        public readonly BoolProperty IsEchelon = new BoolProperty();
        public readonly BoolProperty IsMaxLevel = new BoolProperty();

        protected override void Subscribe(UserReadContext user)
        {
            Skill skill = user.Skills[_skllId];

            // Refreshes are turned on only while the skill is in research; otherwise no countdown
            // runs.
            if (skill != null && skill.ConstructionInfo.IsInProgress)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            Skill skill = user.Skills[_skllId];

            // A countdown also needs LeftTime to have a value; without one the view is rebuilt.
            bool isInProgress = skill != null && skill.ConstructionInfo.IsInProgress && skill.ConstructionInfo.LeftTime.HasValue;
            if (isInProgress)
            {
                Time.Set(DateFormatHelper.GetDateTimeString(skill.ConstructionInfo.LeftTime.Value, DateFormatModes.Short, false));
            }
            else
            {
                MarkAsDirtyAndResubscribe();
            }
        }

        protected override void Set()
        {

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                _skllId = CurrentState.Skill.TypeId;

                Skill skill = user.Skills[_skllId];
                SkillType skillType = StaticData.Current.SkillData.GetSkillType(_skllId);

                IsDeveloped.Set(skill != null);

                int skillKind;
                // IconUrl holds an icon index as text; a value that does not parse leaves
                // SkillIconIndex unchanged.
                if (int.TryParse(skillType.IconUrl, out skillKind))
                {
                    SkillIconIndex.Set(skillKind);
                }

                Name.Set(skillType.Name);

                // A skill the user lacks counts as level 0. Max is the number of level infos: with
                // 3 of them and the skill at 2, the popup shows 2 of 3, next level 3, not max.
                int currLvl = skill != null ? skill.ConstructionInfo.Level : 0;
                int nextLvl = currLvl + 1;
                int maxLvl = skillType.LevelInfos.Length;

                Level.Set(Localizer.Instance.Localize("forms-techInfo-level",
                                                      currLvl,
                                                      maxLvl)
                                   .ToString());

                IsMaxLevel.Set(currLvl == maxLvl);
                bool showCurrentLevelParams = currLvl > 0;

                IsEchelon.Set(CurrentState.Skill.Echelon != null);
                // Echelon skills hide both bonus blocks, but the duration is still shown until the
                // max level.
                ShowCurrentLevelInfo.Set(showCurrentLevelParams && !IsEchelon);
                ShowNextLevelInfo.Set(!IsMaxLevel && !IsEchelon);
                ShowDuration.Set(!IsMaxLevel);

                if (showCurrentLevelParams)
                {
                    // The bonus is rounded to three places and given a percent sign: 12.34567
                    // becomes "12.346%".
                    CurrentBonus.Set(string.Format("{0}%", Math.Round(skillType.GetLevelInfo(currLvl).EffectValue, 3)));
                }

                if (!IsMaxLevel)
                {
                    bool isInProgress = skill != null && skill.ConstructionInfo.IsInProgress && skill.ConstructionInfo.LeftTime.HasValue;
                    NextLevelBonus.Set(string.Format("{0}%", Math.Round(skillType.GetLevelInfo(nextLvl).EffectValue, 3)));

                    // During research the remaining time is shown; otherwise the full time for the
                    // next level, from the static seconds.
                    TimeSpan skillTime = isInProgress
                                             ? skill.ConstructionInfo.LeftTime.Value
                                             : TimeSpan.FromSeconds(skillType.GetLevelInfo(nextLvl).ImprovementSeconds);
                    Time.Set(DateFormatHelper.GetDateTimeString(skillTime, DateFormatModes.Short, false));

                    // At level 0 the first-bonus text is used, otherwise the next-bonus text; the
                    // time label and button below switch the same way.
                    NextBonusText.SetLocalizedValue(showCurrentLevelParams ? "popup-skillInfo-nextBonus" : "popup-skillInfo-firstBonus");
                }

                SetRequirmentsData(user, skillType);

                TimeLabelText.SetLocalizedValue(showCurrentLevelParams
                    ? "popup-skillInfo-upgradeTime"
                    : "popup-skillInfo-researchTime");
                ButtonText.SetLocalizedValue(showCurrentLevelParams
                    ? "popup-skillInfo-upgrade"
                    : "popup-skillInfo-research");

                // The button needs the skill to be available, this skill not in research, and no
                // skill of the user in research.
                bool isActive = skill == null || !skill.ConstructionInfo.IsInProgress;
                var skills = user.Skills.Get();
                // A null skill list counts as no research running.
                bool isNoResearch = skills == null || !AotFixes.AotAny(skills.Where(s => s.ConstructionInfo.IsInProgress));

                ShowButton.Set(SkillsHelper.IsAvailable(user, skillType, skill) && isActive && isNoResearch);
                IsMovementSpeed.Set(skillType.EffectTypeId == SkillEffectTypeId.TroopsMovementSpeed);
                // At max level the skill counts as available whatever SkillsHelper returns.
                IsAvailable.Set(SkillsHelper.IsAvailable(user, skillType, skill) || currLvl == maxLvl);
            }

            if (AppViewModel.MainScene.Context.Wizard.HasAnActiveWizard)
                AppViewModel.MainScene.Context.Wizard.RefreshPopup();
        }

        private void SetRequirmentsData(UserReadContext user, SkillType skillType)
        {
            if (skillType.RequiredSkills != null)
            {
                var lz = Localizer.Instance;

                var orangeColor = "FFEEAA";

                // A requirement is unmet when the user lacks the skill or has it below the
                // required level.
                var notConstructedRequirments =
                    skillType.RequiredSkills.Where(req =>
                                                       {
                                                           Skill skill = user.Skills[req.SkillTypeId];
                                                           return skill == null ||
                                                                  skill.ConstructionInfo.Level < req.RequiredLevel;
                                                       })
                             .ToArray();

                ShowRequired.Set(notConstructedRequirments.Length > 0);

                if (!ShowRequired)
                {
                    return;
                }

                StaticSkillData skillData = StaticData.Current.SkillData;
                string[] requirmentNames =
                    notConstructedRequirments.Select(
                        req =>
                        string.Format("{0} {1}", skillData.GetSkillType(req.SkillTypeId)
                                                          .Name, lz.Localize("popup-skillInfo-shortLevel", req.RequiredLevel)))
                                             .ToArray();

                // The localized label is wrapped in a color tag using the hex value above,
                // followed by each "name level" entry joined by commas with no space.
                string requiredValue = string.Format("[{0}]{1}[-] {2}", orangeColor, lz.Localize("popup-skillInfo-required"),
                                                     string.Join(",", requirmentNames));
                Required.Set(requiredValue);
            }
            else
            {
                // With no requirement list the block is hidden; Required keeps its old text in
                // both hidden cases.
                ShowRequired.Set(false);
            }
        }

        public void OnClick()
        {
            // The popup is closed through the popup manager as the command starts; nothing is done
            // when it finishes.
            new ImproveSkillCmd(_skllId).IfStarting(cmd => AppViewModel.Popups.Close(PopupType.SkillInfoPopup))
                                        .Execute();

        }

        public void ClosePopup()
        {
            // Closing also ends an active wizard before the popup closes.
            if (AppViewModel.MainScene.Context.Wizard.HasAnActiveWizard)
                AppViewModel.MainScene.Context.Wizard.DisableCurrentWizard();

            Close();
        }

    }
}
