/*
 * Fills a popup for one story map level. Set writes the title and publishes the item state as an
 * int, then branches on that state. For an opened level, SetOpenedMissionInfo reads the user's
 * raid locations at that level and shows at most one attacking and one defensive mission. For an
 * unavailable level it shows a locked message and hides the mission block.
 */
using System.Linq;

using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Raids.Data;
using Assets.ViewModel.Common;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Radar;

namespace Assets.ViewModel.Popups
{
    public class LevelUpMissionContext : PopupContext<LevelUpMissionContext.State>
    {
        public readonly RaidLocationContext Attacking = new RaidLocationContext();
        public readonly RaidLocationContext Defensive = new RaidLocationContext();
        public readonly BoolProperty ShowLocs = new BoolProperty();
        public readonly BoolProperty ShowAttacking = new BoolProperty();
        public readonly BoolProperty ShowDefensive = new BoolProperty();
        public readonly StringProperty LevelText = new StringProperty();
        public readonly StringProperty LockedText = new StringProperty();
        public readonly IntProperty ItemStateId = new IntProperty();

        public class State
        {
            public StoryMapItemContext.MapItemState ItemState;
            public int Level;
            public string StoryRaidLocationName;
        }

        protected override void Set()
        {
            // A non-null StoryRaidLocationName is used as the title as is; only when it is null is
            // the localized level text built from Level.
            LevelText.Set(
                CurrentState.StoryRaidLocationName ??
                Localizer.Instance.Localize("popup-levelUpMission-levelText", CurrentState.Level));
            ItemStateId.Set((int) CurrentState.ItemState);

            // States other than Opened and Unavailable change neither LockedText nor the Show
            // flags, so those keep their earlier values.
            switch (CurrentState.ItemState)
            {
                case StoryMapItemContext.MapItemState.Opened:
                    SetOpenedMissionInfo();
                    break;
                case StoryMapItemContext.MapItemState.Unavailable:
                    // The locked text gets one less than the level: Level 5 passes 4.
                    var playerLevel = CurrentState.Level - 1;
                    LockedText.Set(Localizer.Instance.Localize("popup-lockedStoryLocation-description", playerLevel));
                    ShowLocs.Set(false);
                    break;
            }
        }

        private void SetOpenedMissionInfo()
        {
            RaidLocation attackingMission = null;
            RaidLocation defensiveMission = null;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Only locations at exactly this level that are not closed count; the query is
                // enumerated inside the using block, while the user context is still open.
                var locationsForLevel =
                    user.Raids.Locations.Where(raid => raid.Level == CurrentState.Level && !raid.Closed);

                foreach (var location in locationsForLevel)
                {
                    // Any kind other than Attacking counts as defensive, and a later match of the
                    // same kind overwrites an earlier one until both slots are filled.
                    if (location.KindId == RaidLocationKindId.Attacking)
                    {
                        attackingMission = location;
                    }
                    else
                    {
                        defensiveMission = location;
                    }

                    if (defensiveMission != null && attackingMission != null)
                    {
                        break;
                    }
                }

                ShowAttacking.Set(attackingMission != null);

                // A sub-context is filled only when its mission exists, so it is never passed
                // null; when hidden it keeps its old content.
                if (ShowAttacking)
                {
                    Attacking.Set(user, attackingMission);
                }

                ShowDefensive.Set(defensiveMission != null);

                if (ShowDefensive)
                {
                    Defensive.Set(user, defensiveMission);
                }

                ShowLocs.Set(attackingMission != null || defensiveMission != null);
            }
        }

        public void ClosePopup()
        {
            Close();
        }
    }
}
