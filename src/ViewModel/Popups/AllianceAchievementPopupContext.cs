/*
 * Drives the popup that shows one alliance achievement: its level, goal text, progress bar and the
 * alliance and personal rewards. Refresh finds the achievement's static definition by the type id
 * in State, reads the user's own record of that achievement, and works out which blocks are
 * visible; the two private helpers then build the localized reward texts. GetReward sends the
 * apply-bonus command, covers the popup with an overlay while it runs, and on success runs the
 * caller's callback and marks the context dirty.
 */
using System;
using System.Linq;
using System.Text;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Embassy.EmbassyItems;
using UnityEngine;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay; 

namespace Assets.ViewModel.Popups
{
    public class AllianceAchievementPopupContext : PopupContextRefreshable<AllianceAchievementPopupContext.State>
    {
        public readonly BoolProperty ShowRewardButton = new BoolProperty();
        public readonly BoolProperty AchivementFullyCompleted = new BoolProperty();
        public readonly BoolProperty ShowProgress = new BoolProperty();
        public readonly BoolProperty ShowCurrentReward = new BoolProperty();
        public readonly BoolProperty ShowPersonalReward = new BoolProperty();
        public readonly BoolProperty ShowOverlay = new BoolProperty(false); 
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty DescriptionText = new StringProperty();
        public readonly StringProperty LevelText = new StringProperty();
        public readonly StringProperty CommonRewardCurrent = new StringProperty();
        public readonly StringProperty CommonRewardNext = new StringProperty();
        public readonly StringProperty PersonalReward = new StringProperty();
        public readonly StringProperty ProgressTitle = new StringProperty();
        public readonly StringProperty ProgressText = new StringProperty();
        public readonly FloatProperty ProgressValue = new FloatProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty Level = new IntProperty();

       
        /// <summary>
        /// Input from the opener. Value is the alliance's current progress toward the next level.
        /// Level is the number of levels already completed, so 0 means none yet.
        /// </summary>
        public class State
        {
            public long AllianceId;
            public bool UserCanTakeBonus;
            public long Value;
            public int Level;
            public Model.Gameplay.Achievements.AllianceAchievementTypeId AchievementTypeId;
            /// <summary>
            /// Optional, since GetReward checks it for null; it runs only after the apply-bonus
            /// command succeeds.
            /// </summary>
            public Action ApplyBonusCallback; 
        }


        /// <summary>
        /// Left empty because every property is filled in Refresh from CurrentState and the user
        /// data.
        /// </summary>
        protected override void Set()
        {
        }

        protected override void Refresh(Model.Gameplay.UserReadContext user)
        {
            // A type id with no static definition is treated as a hard error rather than shown as
            // an empty popup.
            var achievementType = StaticData.Current.AllianceData.AchievementTypes.FirstOrDefault(at => at.TypeId == CurrentState.AchievementTypeId);
            if (achievementType == null)
                throw new InvalidOperationException("Cannot find achievement for typeId = " + CurrentState.AchievementTypeId);
            var levelCount = achievementType.LevelInfos.Length;
            var level = CurrentState.Level;
            var achievementTypeId = achievementType.TypeId;
            var value = CurrentState.Value;
            Title.Set(achievementType.TextName);
            Level.Set(level);
            TypeId.Set((int)achievementTypeId);
            LevelText.Set(string.Format("{0} {1}/{2}", Localizer.Instance.Localize("controls-allianceAchievementPopup-achievementLevel"), level, levelCount));
            // Completion means the level count has reached the number of level entries. For
            // example, level 5 of 5 completes it, while 4 of 5 does not.
            AchivementFullyCompleted.Set(level == levelCount);
            // At level 0 there is no finished level, so level 1's info is used as a placeholder;
            // it is only read later if the achievement is completed, which level 0 never is unless
            // there are no levels at all.
            var currentLevelInfo = achievementType.GetLevelInfo(level == 0 ? 1 : level);
            var userAchievement = user.Stats.AllianceAchievements.FirstOrDefault(a => a.TypeId == achievementTypeId);
            // The personal reward is offered only when State allows it and the user's own record
            // exists with an unapplied bonus.
            ShowPersonalReward.Set(CurrentState.UserCanTakeBonus && userAchievement != null && userAchievement.BonusNotApplied);
            // Progress and the personal reward share the same area: progress shows only while no
            // personal reward is offered and levels remain.
            ShowProgress.Set(!ShowPersonalReward.Value && !AchivementFullyCompleted.Value);
            ShowRewardButton.Set(ShowPersonalReward.Value);
            if (ShowPersonalReward)
            {
                // Looks up the first user bonus above the last level the user already claimed. If
                // none is found, the reward block and its button are hidden again; ShowProgress
                // was computed from the earlier value and stays false.
                var bonusInfo = AllianceAchievementHelper.GetNextUserBonus(achievementType, userAchievement.BonusAppliedLevel + 1);
                if(bonusInfo != null)
                    SetPersonalBonuses(bonusInfo);
                else
                {
                    ShowPersonalReward.Set(false);
                    ShowRewardButton.Set(false);
                }
            }
            // The current reward is the bonus of the last completed level, so it is hidden at
            // level 0 and, once complete, the final level's bonus is shown through
            // CommonRewardNext instead.
            ShowCurrentReward.Set(level != 0 && !AchivementFullyCompleted.Value);
            if (ShowCurrentReward)
                SetAllianceBonuses(currentLevelInfo.BonusInfo, true);
            // While levels remain, currentLevelInfo moves to the next level, so the goal text, the
            // progress and CommonRewardNext below all describe that next level. Once complete, it
            // stays on the final level and the completed text is used instead.
            if(!AchivementFullyCompleted)
            {
                currentLevelInfo = achievementType.GetLevelInfo(level + 1);
                DescriptionText.Set(string.Format(achievementType.TextGoal, currentLevelInfo.Value));
            }
            else
                DescriptionText.Set(!AchivementFullyCompleted.Value ? string.Format(achievementType.TextGoal, currentLevelInfo.Value) : string.Format(achievementType.TextCompleted, currentLevelInfo.Value));
            if(ShowProgress.Value)
            {
                ProgressTitle.Set(string.Format("{0}/{1}", value, currentLevelInfo.Value));
                // Fraction of the next level's target. For example, a value of 150 against a
                // target of 300 gives 0.5. A zero value short-circuits to 0 without dividing.
                ProgressValue.Set(value == 0 ? 0 : (float)value / currentLevelInfo.Value);
                ProgressText.Set(achievementType.TextProgress.Value);
            }
            // Always runs: it shows the next level's bonuses, or the final level's bonuses when
            // the achievement is complete.
            SetAllianceBonuses(currentLevelInfo.BonusInfo, false);
        }

        /// <summary>
        /// Builds one line per positive bonus under a localized heading. The current flag picks
        /// CommonRewardCurrent or CommonRewardNext as the target. If no bonus is positive, it
        /// returns without touching either property, so any earlier text stays.
        /// </summary>
        private void SetAllianceBonuses(AlianceAchievementBonusInfo bonusInfo, bool current)
        {
            var sb = new StringBuilder();
            // The rating factor is shown as a percentage, so 0.05 is formatted as 5.
            if (bonusInfo.BonusAllianceRatingK > 0)
                sb.AppendLine(string.Format(Localizer.Instance.Localize("controls-allianceAchievementBonus-allianceRating"), bonusInfo.BonusAllianceRatingK * 100));
            if (bonusInfo.AntigenBonus > 0)
                sb.AppendLine(string.Format(Localizer.Instance.Localize("controls-allianceAchievementBonus-antigenBonus"), bonusInfo.AntigenBonus));
            if (bonusInfo.AttackBonus > 0)
                sb.AppendLine(string.Format(Localizer.Instance.Localize("controls-allianceAchievementBonus-attackBonus"), bonusInfo.AttackBonus));
            if (bonusInfo.DefenseBonus > 0)
                sb.AppendLine(string.Format(Localizer.Instance.Localize("controls-allianceAchievementBonus-defenseBonus"), bonusInfo.DefenseBonus));
            if (bonusInfo.InfluencePoints > 0)
                sb.AppendLine(string.Format("{0} {1}", Localizer.Instance.Localize("controls-allianceInfoControl-influenceText"), AllianceInfoHelper.ConvertAchievementInfluencePoints(bonusInfo.InfluencePoints)));
            if(sb.Length == 0) return;
            if (current)
                CommonRewardCurrent.Set(string.Format("{0}{1}{2}", Localizer.Instance.Localize("controls-allianceAchievementPopup-currentReward"), Environment.NewLine, sb));
            else
                CommonRewardNext.Set(string.Format("{0}{1}{2}", Localizer.Instance.Localize("controls-allianceAchievementPopup-commonReward"), Environment.NewLine, sb));
        }

        /// <summary>
        /// Lists the skill points and every troop type with its count, resolving each type's
        /// display name from static data. PersonalReward is set only when at least one line was
        /// produced.
        /// </summary>
        private void SetPersonalBonuses(AlianceAchievementBonusInfo bonusInfo)
        {
            var sb = new StringBuilder();
            // Checked against non-zero rather than positive, unlike the alliance bonuses, so a
            // negative value would also be listed.
            if (bonusInfo.BonusUserSkillPoints != 0)
                sb.AppendLine(Localizer.Instance.Localize("controls-allianceAchievementBonus-skillPointForUser", bonusInfo.BonusUserSkillPoints));
            if (bonusInfo.BonusUserTroops != null)
            {
                foreach (var bonus in bonusInfo.BonusUserTroops.CountByType)
                {
                    var troopType = StaticData.GetObjectType(bonus.Key);
                    sb.AppendLine(Localizer.Instance.Localize("controls-allianceAchievementBonus-userTroopsBonus", bonus.Value + " " + troopType.Name));
                }
            }
            if(sb.Length != 0)
                PersonalReward.Set(string.Format("{0}{1}{2}", Localizer.Instance.Localize("controls-allianceAchievementPopup-personalReward"), Environment.NewLine, sb));
        }


        public void ClosePopup()
        {
            Close(false);
        }

        public void GetReward()
        {
            var cmd = new AllianceAchievementApplyBonusCmd(CurrentState.AchievementTypeId).IfStarting(cmd2 =>
            {
                ShowOverlay.Set(true);
            }).IfOk(cmd2 =>
            {
                if (CurrentState.ApplyBonusCallback != null)
                    CurrentState.ApplyBonusCallback();
                // Marked dirty after the callback so the popup can show the claimed state, for
                // example a hidden reward button once BonusNotApplied is cleared.
                MarkAsDirty();
            }).IfFinished(cmd2 =>
            {
                ShowOverlay.Set(false);
            });
            cmd.Execute();
        } 
    }
}
