/*
 * Backs one entry in the embassy achievement list. It mirrors an alliance achievement's type and
 * level into bindable properties. When built from a real achievement, it also prepares the state
 * that the achievement popup is opened with. The first Set overload fills that state and decides
 * whether the current user still has a bonus to claim. The second overload shows only type and
 * level and clears the state, so a later click does nothing. The popup receives OnApplyBonus as a
 * callback, which hides the bonus marker once the bonus is applied.
 */
using System.Linq;
using Assets.Model;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.Embassy.EmbassyItems
{
    public class AchieveItemContext : SimpleContext
    {
        /// <summary>
        /// Popup state; null until the first Set overload runs, and null again after the
        /// type/level-only overload.
        /// </summary>
        private AllianceAchievementPopupContext.State _params;
        public readonly BoolProperty HasUserBonus = new BoolProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty TypeId = new IntProperty();


        public AchieveItemContext()
        {

        }

        public void Set(UserReadContext user, AllianceAchievement achievement, long allianceId)
        {
            _params = new AllianceAchievementPopupContext.State()
                {
                    AllianceId = allianceId,
                    AchievementTypeId = achievement.TypeId,
                    Level = achievement.Level,
                    Value = achievement.Value
                };

            Level.Set(_params.Level);
            TypeId.Set((int)achievement.TypeId);

            // Only a full, non-trial member of this same alliance may take the bonus.
            _params.UserCanTakeBonus = user.Alliance.UserInAlliance && user.Alliance.Id == allianceId && !user.Alliance.UserIsTrial;

            // The marker shows only when the user may claim and their own stats still list an
            // unapplied bonus for this achievement type.
            HasUserBonus.Set(_params.UserCanTakeBonus && user.Stats.AllianceAchievements.Any(a => a.TypeId == achievement.TypeId && a.BonusNotApplied));

            _params.ApplyBonusCallback = OnApplyBonus;
        }

        public void Set(AllianceAchievementTypeId typeId, int level)
        {
            HasUserBonus.Set(false);
            Level.Set(level);
            TypeId.Set((int)typeId);
            _params = null;
        }
        public void OnCliCk()
        {
            // No popup state means the item was filled by type and level alone, so there is
            // nothing to open.
            if (_params == null) return;

            AppViewModel.Popups.Open(PopupType.AllianceAchievementPopup, _params);
        }

        private void OnApplyBonus()
        {
            HasUserBonus.Set(false);
        }
    }
}
