/*
 * Drives the extra "clicker" badges on a sector building, choosing which badge applies from the
 * scene object's type id. SubscribeBuilding adds a listener for one model change event per
 * recognised type, so a change there runs UpdateDetails again. UpdateDetails first calls CheckType
 * to store the badge kind in _currentType. It then runs the matching Set method to compute that
 * badge and switches most of the other visibility flags off. The click handlers open the related
 * forms, and the free gifts handler passes along the building reference stored at subscription.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Common.SocialInteraction.Facebook;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Raids;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Skills;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Units;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms;
using Assets.ViewModel.Forms.CommandCenter;
using Assets.ViewModel.Forms.Radar;
using Assets.ViewModel.Forms.ScientificCenter;
using Assets.ViewModel.Forms.Virality;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls.MainScene.Sector.Buildings
{
    class SectorBuildingSpecialClickerContext : SectorBuildingUpgradeableContext
    {
        /// <summary>
        /// Badge kind for the building. CheckType picks it from the type id, and any unlisted id
        /// gives None.
        /// </summary>
        public enum SpecialClickerType
        {
            None,
            Radar,
            SkillPointCenter,
            ResearchCenter,
            LogisticCenter
        }

        /// <summary>
        /// Inserted between the open raid count and the mine count in RadarClickerText.
        /// </summary>
        private const string RadarClickerTextColorCode = "/[00FF00]";
        /// <summary>
        /// Overwritten by CheckType at the start of every UpdateDetails, before the switch reads
        /// it.
        /// </summary>
        private SpecialClickerType _currentType;

        /// <summary>
        /// Kept so OnFreeGiftsClick can hand this building to the gifts form.
        /// </summary>
        private UserRef<SceneObject> _so;

        public readonly BoolProperty RadarClickerVisibility = new BoolProperty();
        public readonly StringProperty RadarClickerText = new StringProperty();
        public readonly BoolProperty FreeGiftsVisiility = new BoolProperty();
        public readonly BoolProperty GiftsToSendVisiility = new BoolProperty();
        public readonly BoolProperty SkillPointVisible = new BoolProperty();
        public readonly BoolProperty ResearchClickerVisible = new BoolProperty();

        protected override void SubscribeBuilding(UserReadContext user, SceneObject so)
        {
            base.SubscribeBuilding(user, so);
            this._so = new UserRef<SceneObject>(user, so);
            // Each type id listens to the event that feeds its badge. These ids must stay in step
            // with the ones in CheckType, or a badge will not refresh when its data changes.
            switch (so.TypeId)
            {
                case 127:
                    this.Subscriber.Enable<SceneObject>(user.Technologies.OnChanged);
                    break;
                case 138:
                    this.Subscriber.Enable(user.Raids.LocationsChanged);
                    break;
                case 144:
                    this.Subscriber.Enable<Skill>(user.Skills.OnChanged);
                    break;
                case 850:
                    this.Subscriber.Enable(user.Stats.OnFreeGiftsChanged);
                    break;
            }
        }

        protected override void UpdateDetails(UserReadContext user, SceneObject so)
        {
            base.UpdateDetails(user, so);
            // Must run before the switch, because the switch branches on the _currentType it sets.
            CheckType(so);
            switch (this._currentType)
            {
                case SpecialClickerType.Radar:
                    SetRadarClickerVisibility(user, so);
                    this.SkillPointVisible.Set(false);
                    this.ResearchClickerVisible.Set(false);
                    this.FreeGiftsVisiility.Set(false);
                    break;
                case SpecialClickerType.ResearchCenter:
                    SetResearchCenter(user);
                    this.RadarClickerVisibility.Set(false);
                    this.SkillPointVisible.Set(false);
                    this.FreeGiftsVisiility.Set(false);
                    break;
                case SpecialClickerType.SkillPointCenter:
                    SetSkillsClicker(user);
                    this.RadarClickerVisibility.Set(false);
                    this.ResearchClickerVisible.Set(false);
                    this.FreeGiftsVisiility.Set(false);
                    break;
                case SpecialClickerType.LogisticCenter:
                    SetLogisticCenterClicker(user);
                    this.RadarClickerVisibility.Set(false);
                    this.ResearchClickerVisible.Set(false);
                    this.SkillPointVisible.Set(false);
                    break;
                // A building with no special badge hides the radar, research, skill point and free
                // gift badges.
                default:
                    this.RadarClickerVisibility.Set(false);
                    this.ResearchClickerVisible.Set(false);
                    this.SkillPointVisible.Set(false);
                    this.FreeGiftsVisiility.Set(false);
                    break;
            }
        }

        private void CheckType(SceneObject so)
        {
            var type = SpecialClickerType.None;
            switch (so.TypeId)
            {
                case 127:
                    type = SpecialClickerType.ResearchCenter;
                    break;
                case 138:
                    type = SpecialClickerType.Radar;
                    break;
                case 144:
                    type = SpecialClickerType.SkillPointCenter;
                    break;
                case 850:
                    type = SpecialClickerType.LogisticCenter;
                    break;
                default:
                    break;
            }

            this._currentType = type;

        }

        /// <summary>
        /// Hides mines whose level does not suit the player. For example, a player at level 30 with
        /// a level 1 mine gets false, and a player at level 20 with a level 4 mine gets false. A
        /// player at level 20 with a level 2 mine gets true.
        /// </summary>
        private bool CheckUserLevel(UserReadContext user, LocationNote note)
        {
            int mineTypeLvl = StaticData.Current.MineData.GetMineType(note.MineInfo.TypeId).Level;
            int userLvl = user.Experience.Level;
            return (userLvl > 25 && mineTypeLvl <= 1) || (userLvl <= 25 && mineTypeLvl >= 4) ? false : true;
        }

        /// <summary>
        /// A mine stays valid up to and including TimeFound plus TimeToLiveDays, measured against
        /// server time. One found with 3 days to live counts until exactly 72 hours later.
        /// </summary>
        private bool CheckExpiredTime(LocationNote note)
        {
            var timeToLiveEnds = note.MineInfo.TimeFound.AddDays(note.MineInfo.TimeToLiveDays);
            return AppModel.ServerTime.UtcNow <= timeToLiveEnds;
        }

        /// <summary>
        /// Returns -1 while the cached radar location ids are null. Otherwise it returns the number
        /// of mine notes that pass both the level check and the expiry check.
        /// </summary>
        private int GetMineCount(UserReadContext user)
        {
            var locationIds = user.Locations.CachedRadarLocationsIds;
            if (locationIds == null)
            {
                return -1;
            }
            var notes = AppModel.LocationNotes.Get().Where(note => note.IsMine).ToList();
            var availableLocations = notes.Where(note => CheckUserLevel(user, note) && CheckExpiredTime(note)).ToList();
            return availableLocations.Count();
        }

        private void SetRadarClickerVisibility(UserReadContext user, SceneObject so)
        {
            int count = 0;
            var minesFound = GetMineCount(user);
            // The badge needs a radar building and either loaded raid locations or a mine count
            // other than zero. Because -1 is not zero, unloaded radar ids with null raid locations
            // still make it visible, with a count of 0.
            bool visible = so.TypeId == 138 && (user.Raids.Locations != null || minesFound != 0);
            if (visible && user.Raids.Locations != null)
            {
                // Only raid locations that are not closed are counted.
                count = user.Raids.Locations.Where(l => l.Closed == false).AotCount();
            }

            // The badge stays hidden until the building is built, but the text below is still
            // updated whenever visible is true.
            this.RadarClickerVisibility.Set(visible && so.IsBuilt);

            if (!visible) return;
            // With 3 open raids and 5 mines, the text is "3", then the colour code, then "5". With
            // minesFound at -1, it is just "3".
            this.RadarClickerText.Set(count + (minesFound == -1 ? string.Empty : RadarClickerTextColorCode + minesFound));
        }

        /// <summary>
        /// Shown only when no skill is being researched, unspent points remain and not every skill
        /// is researched.
        /// </summary>
        private void SetSkillsClicker(UserReadContext user)
        {
            this.SkillPointVisible.Set(
                !user.Skills.CheckIsSkillResearching() &&
                user.Skills.Points > 0 &&
                !user.Skills.AllSkillsResearched);
        }

        /// <summary>
        /// Shown only when no technology is in progress and some technology is still left to
        /// research.
        /// </summary>
        private void SetResearchCenter(UserReadContext user)
        {
            this.ResearchClickerVisible.Set(
                !user.Technologies.CheckTechnologyInProgress() &&
                !user.Technologies.AllTechnologiesResearched);
        }

        /// <summary>
        /// Both gift flags are cleared first, so every early return below leaves them hidden.
        /// </summary>
        private void SetLogisticCenterClicker(UserReadContext user)
        {
            this.GiftsToSendVisiility.Set(false);
            this.FreeGiftsVisiility.Set(false);

            if (!AppModel.Social.Facebook.IsLoggedIn)
            {
                return;
            }

            // A friend counts as linked only when the entry is non-null and has a non-empty
            // SocialId.
            bool hasLinkedFriends = AppModel.Social.Facebook.Friends != null &&
                                    AppModel.Social.Facebook.Friends.Any(note => note != null && !string.IsNullOrEmpty(note.SocialId));

            // The invite prompt appears when no friend is linked and the invitation date check
            // passes. In that case the method stops here, so the free gifts badge stays off.
            this.GiftsToSendVisiility.Set(!hasLinkedFriends && AppModel.Social.Facebook.CheckInvitationDate());

            if (this.GiftsToSendVisiility.Value)
            {
                return;
            }

            if (user.Stats.FreeGifts == null)
            {
                return;
            }

            var giftsToAccept = user.Stats.FreeGifts.Gifts.Count;
            var giftsAccepted = user.Stats.FreeGifts.AcceptedToday;
            // At most 10 gifts can be accepted per day. With 10 accepted and 2 waiting, hasGifts
            // is false. With 4 accepted and 2 waiting, it is true.
            var hasGifts = giftsAccepted < 10 && giftsToAccept > 0;

            this.FreeGiftsVisiility.Set(hasGifts);
            // The send prompt is shown only with linked friends, no pending gifts to take and no
            // gift sent to any social id today.
            this.GiftsToSendVisiility.Set(hasLinkedFriends && !hasGifts && !user.Stats.FreeGifts.SentToSocialIdsToday.AotAny());
        }

        public void OnClickRadarClicker()
        {
            AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State { TabToOpen = RadarContext.Tab.RaidLocations });
        }

        public void OnSkillsClick()
        {
            AppViewModel.Forms.Open(FormType.ObeliskForm);
        }

        public void OnResearchClick()
        {
            AppViewModel.Forms.Open(FormType.ScientificCenterForm, new ScientificCenterContext.State { TabToOpen = ScientificCenterContext.Tab.TechTree });
        }

        public void OnFreeGiftsClick()
        {
            // ForceOpened and ObjectRef let the gifts form open on the Gifts tab tied to this
            // building.
            AppViewModel.Forms.Open(FormType.ViralityForm, new ViralityContext.State { TabToOpen = Tab.Gifts, ObjectRef = this._so, ForceOpened = true });
        }
    }
}
