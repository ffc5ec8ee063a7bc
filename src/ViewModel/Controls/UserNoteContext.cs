/*
 * Presents one player's note as bindable properties: sector, map position, alliance, status,
 * level, experience, favourite flags and avatar. An id or note passed to Set or SetStatic picks
 * the player and marks the context dirty. The refreshable base then calls Subscribe and Refresh
 * with a user read context. Refresh reads the note from the static copy or from AppModel.UserNotes
 * and hands it to helpers that fill position, experience, flags and status. The two click handlers
 * open the note popup or the user info form for the same id.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.UserInfo;
using Assets.ViewModel.Popups;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Controls
{
    public class UserNoteContext: RefreshableContext, ISettableContext<UserNote>, ISettableContext<Int64>
    {
        #region Properties
        public readonly StringProperty SectorName = new StringProperty();

        public readonly StringProperty MapPosX = new StringProperty();
        public readonly StringProperty MapPosY = new StringProperty();
        public readonly StringProperty MapPos = new StringProperty();

        public readonly StringProperty AllianceName = new StringProperty();
        public readonly StringProperty ExtendedAllianceName = new StringProperty();
        public readonly StringProperty Status = new StringProperty();
        public readonly StringProperty AvatarAbr = new StringProperty();

        public readonly LongProperty CurrentExperience = new LongProperty();
        public readonly LongProperty ExperienceForNextLevel = new LongProperty();

        public readonly BoolProperty IsCurrentUser = new BoolProperty();
        public readonly BoolProperty IsFavoriteUser = new BoolProperty();
        public readonly IntProperty FavUserTypeId = new IntProperty();
        public readonly IntProperty UserStatusIndex = new IntProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly AvatarContext AvatarContext = new AvatarContext();
        #endregion
        #region Fields
        /// <summary>
        /// Starts at -1, so the first Set with any real id differs and marks the context dirty. 0
        /// is the id left by SetStatic with a null note.
        /// </summary>
        private Int64 _userId = -1;
        /// <summary>
        /// Copied from the note during a full Refresh and exposed through ActiveVIPLevel.
        /// </summary>
        private Int32? _activeVipLevel;
        /// <summary>
        /// When non-null, Refresh shows this note instead of looking it up in the model, and
        /// Subscribe enables no events. Both Set overloads clear it.
        /// </summary>
        private UserNote _staticNote;

        #endregion
        #region Methods
        public UserNoteContext()
        {
        }
        #endregion

        #region Behaviors
        

        /// <summary>
        /// Asks the known-users list whether this id may be added. Over the limit, every open popup
        /// is closed and an alert with the localized limit message is shown instead of the note
        /// popup.
        /// </summary>
        public void OnNoteAddClick()
        {
			// The read context stays open while the popups are opened and is disposed when the
			// using block ends, including on the early return.
			using (UserReadContext readUserContext = AppModel.ReadUser())
			{
				if(!readUserContext.KnownUsers.CanAddFavoriteUser(UserId))
				{
					AppViewModel.Popups.CloseAllPopups();
					AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContext.State
					{
						IsCancellable = true,
						Buttons = DialogResult.Ok,
						Message = Localizer.Instance.Localize("popup-knownUsers-limitExceeded"),
					});
					
					return;
				}
				AppViewModel.Popups.Open(PopupType.ContactsNotePopup, new ContactsNoteContext.State { UserId = _userId });
			}
        }

        public void OnAvatarClick()
        {
            // No form opens while AppModel reports itself inactive.
            if (!AppModel.IsActive) return;
            AppViewModel.Forms.Open(FormType.UserInfoForm, new UserInfoContext.State {UserId = _userId});
        }
        #endregion

        #region General

        public Int64 UserId { get { return _userId; } }
        public Int32? ActiveVIPLevel { get { return _activeVipLevel; } }

        /// <summary>
        /// Switches to a model-backed player. The static note is dropped first; if the id is
        /// unchanged, nothing is marked dirty, so no refresh or re-subscription happens.
        /// </summary>
        public void Set(Int64 userId)
        {
            _staticNote = null;
            if (_userId == userId) return;
            _userId = userId;
            MarkAsDirty();
        }

        /// <summary>
        /// Works like Set(Int64) using the note's Id. Only the id is kept, and the contents are
        /// read back from AppModel.UserNotes on refresh. The note must be non-null, since its Id is
        /// read directly.
        /// </summary>
        public void Set(UserNote note)
        {
            _staticNote = null;
            if (_userId == note.Id) return;
            _userId = note.Id;
            MarkAsDirty();
        }

        /// <summary>
        /// Shows a note the model does not hold, such as the account of another cluster; it is
        /// shown as given and follows no model change.
        /// </summary>
        public void SetStatic(UserNote note, long clusterId)
        {
            _staticNote = note;
            // A null note leaves no static copy and id 0, so Refresh falls back to looking up id 0
            // in AppModel.UserNotes.
            _userId = note == null ? 0 : note.Id;
            // Marks dirty even when the id is the same, because the note being shown may differ.
            MarkAsDirty();
        }

        /// <summary>
        /// Chooses which model events trigger a refresh. The current player's data changes through
        /// its own units, experience and sector events. Any other id except 0 depends on the shared
        /// notes cache and the favourite list. A static note or id 0 follows nothing.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            if (_staticNote != null) return;
            if (_userId == AppModel.UserId)
            {
                Subscriber.Enable(user.Units.OnMapPosChanged);
                Subscriber.Enable(user.Experience.OnChanged);
                Subscriber.Enable(user.Experience.OnLevelChanged);
                Subscriber.Enable(user.Sector.OnUserInfoChanged);
            }
            else if(_userId != 0)
            {
                Subscriber.Enable(AppModel.UserNotes.UserNotesChanged);
                Subscriber.Enable(user.KnownUsers.OnFavoriteUsersChanged);
            }
        }

        /// <summary>
        /// Fills a subset of the properties with fixed literals without reading the model. Level,
        /// the alliance fields and UserStatusIndex keep their values.
        /// </summary>
        protected override void RefreshFake()
        {
          
            SectorName.Set("Castle");
            MapPosX.Set("123");
            MapPosY.Set("321");

            MapPos.Set(String.Format("x:{0}; y:{1}", 123, 252));

            Status.Set("Нейтральный");

            CurrentExperience.Set(130);
            ExperienceForNextLevel.Set(260);
            IsCurrentUser.Set(true);
            IsFavoriteUser.Set(false);
            AvatarContext.SetLapidus();
        }

        protected override void Refresh(UserReadContext user)
        {
            // A static note wins over the model. Otherwise the note is fetched by id and is null
            // when the model does not know the player.
            UserNote note = _staticNote ?? AppModel.UserNotes[_userId];
            // For an unknown player the text fields get markers, the flags are cleared and the
            // avatar is set with SetLapidus. Level, experience and alliance fields keep their
            // previous values.
            if (note == null)
            {
                SectorName.Set("???");
                // Passing null makes RefreshMapPos write "?" for both coordinates.
                RefreshMapPos(note);
                Status.Set(String.Empty);
                IsCurrentUser.Set(false);
                IsFavoriteUser.Set(false);
                AvatarContext.SetLapidus();
                
                return;
            }

            SectorName.Set(note.SectorName);
            RefreshMapPos(note);
            RefreshExperienceAndFlags(user, note);
            RefreshStatus(note);
            Level.Set(note.Level);


            _activeVipLevel = note.ActiveVipLevel;

            // If the alliance note is not in the model, Refresh returns at once, before
            // AvatarContext.Set is reached.
            if (note.AllianceId.HasValue)
            {
                AllianceNote allianceNote = AppModel.AllianceNotes[note.AllianceId.Value];

                if (allianceNote == null)
                    return;

                AllianceName.Set(allianceNote.Name);
                // Joins the localized occupant label and the alliance name with one space; a label
                // "Occupant:" and a name "Wolves" would give "Occupant: Wolves".
                ExtendedAllianceName.Set(String.Format("{0} {1}", Localizer.Instance.Localize("controls-globalMapLocationMenu-occupantAlliance"), allianceNote.Name));
                AvatarAbr.Set(allianceNote.ShortName);
            }
            else
            {
                AllianceName.Set(String.Empty);
            }

            AvatarContext.Set(note);
        }

        /// <summary>
        /// Coordinates count as valid only when both the note and its MapPos exist. Otherwise X, Y
        /// and the combined text all show "?".
        /// </summary>
        private void RefreshMapPos(UserNote note)
        {
            Boolean mapPosValid = note != null && note.MapPos != null;
            
            if (mapPosValid)
            {
                MapPosX.Set(note.MapPos.X);
                MapPosY.Set(note.MapPos.Y);
            }
            else
            {
                MapPosX.Set("?");
                MapPosY.Set("?");
            }

            // With labels "x:" and "y:" and a position of 12, 34 this yields "x:12; y:34"; with no
            // position it yields "x:?; y:?".
            MapPos.Set(String.Format("{0}{1}; {2}{3}",
                Localizer.Instance.Localize("forms-common-mapPosX"),
                mapPosValid ? note.MapPos.X.ToString() : "?",
                Localizer.Instance.Localize("forms-common-mapPosY"),
                mapPosValid ? note.MapPos.Y.ToString() : "?"));
        }

        /// <summary>
        /// Sets the current-player and favourite flags first, then, only for the current player,
        /// the progress inside the current level.
        /// </summary>
        private void RefreshExperienceAndFlags(UserReadContext user, UserNote note)
        {
            IsCurrentUser.Set(_userId == AppModel.UserId);
            FavoriteUser favUser = user.KnownUsers.GetFavoriteUser(_userId);
            // If the user is not a favourite, IsFavoriteUser is cleared; FavUserTypeId keeps its
            // previous value and is only meaningful while IsFavoriteUser is set.
            IsFavoriteUser.Set(false);
            if (favUser != null)
            {
                // An icon type of -1 means the favourite type has no icon, and such a favourite is
                // shown as not favourite.
                Int32 favIconTypeId = UsersHelper.GetFavoriteUserIconTypeId(favUser.TypeId);
                IsFavoriteUser.Set(favIconTypeId != -1);
                if(IsFavoriteUser.Value)
                    FavUserTypeId.Set(favIconTypeId);
            }

            // Other players, and levels outside the table, fall through to 0 of 1.
            if (IsCurrentUser.Value)
            {
                Int64 currentExp = user.Experience.Experience;
                Int32[] levelData = StaticData.Current.UserLevelData.PointsForLevel;
                Int32 userLevel = note.Level;
                // Level L is measured from levelData[L-1] to levelData[L], so L must be at least 1
                // and below the table length for both reads. Example: table {0, 100, 250}, level 2
                // and 180 experience give 80 of 150.
                if (userLevel > 0 && userLevel < levelData.Length)
                {
                    Int64 nextLevelExp = levelData[userLevel];
                    Int64 curLevelExp = levelData[userLevel - 1];
                    CurrentExperience.Set(currentExp - curLevelExp);
                    ExperienceForNextLevel.Set(nextLevelExp - curLevelExp);
                    return;
                }
            }

            // Reports zero progress over a non-zero span of 1.
            CurrentExperience.Set(0);
            ExperienceForNextLevel.Set(1);
        }

        /// <summary>
        /// Maps the model's status to a localized text and an index: Ally and Helper give 1, Enemy
        /// gives 2, and DemoUser, Foe, Friend and NewUser give 0. The default case sets only the
        /// unknown-user text and leaves UserStatusIndex as it was.
        /// </summary>
        private void RefreshStatus(UserNote note)
        {
            switch (AppModel.UserNotes.GetUserNoteStatus(note))
            {
                case UserNote.UserNoteStatus.Ally:
                    UserStatusIndex.Set(1);
                    Status.SetLocalizedValue("common-UserNoteStatus-Ally");
                    break;
                case UserNote.UserNoteStatus.DemoUser:
                    UserStatusIndex.Set(0);
                    Status.SetLocalizedValue("common-UserNoteStatus-DemoUser");
                    break;
                case UserNote.UserNoteStatus.Enemy:
                    UserStatusIndex.Set(2);
                    Status.SetLocalizedValue("common-UserNoteStatus-Enemy");
                    break;
                case UserNote.UserNoteStatus.Foe:
                    UserStatusIndex.Set(0);
                    Status.SetLocalizedValue("common-UserNoteStatus-Foe");
                    break;
                case UserNote.UserNoteStatus.Friend:
                    UserStatusIndex.Set(0);
                    Status.SetLocalizedValue("common-UserNoteStatus-Friend");
                    break;
                case UserNote.UserNoteStatus.Helper:
                    UserStatusIndex.Set(1);
                    Status.SetLocalizedValue("common-UserNoteStatus-Helper");
                    break;
                case UserNote.UserNoteStatus.NewUser:
                    UserStatusIndex.Set(0);
                    Status.SetLocalizedValue("common-UserNoteStatus-NewUser");
                    break;
                default:
                    Status.SetLocalizedValue("common-UserNoteStatus-UnknownUser");
                    break;
            }
        }

        #endregion
    }
}
