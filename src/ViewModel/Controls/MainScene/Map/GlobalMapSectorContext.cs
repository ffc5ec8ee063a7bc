/*
 * Drives one player sector on the global map from a UserNote. For the player's own sector, skin,
 * skin id and VIP level come from the live user context, and it listens for experience, skin and
 * note changes; other sectors read the note alone. Each refresh sets the skin, the notes icon, the
 * novice dome, VIP state and a fire effect that lasts ten minutes after the last robbery. While
 * fire shows, normalized refreshes are switched on, and RefreshOnNormalized switches fire and them
 * off once the ten minutes pass. OpenMenu and OnOpenNotes open popups for other players' sectors,
 * and the notes popup's callbacks update the notes icon.
 */
using System;
using Assets.Model;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Misc;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Popups;
using UnityEngine;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Base.Gameplay.Map;

namespace Assets.ViewModel.Controls.MainScene.Map
{

	public class GlobalMapSectorContext : GlobalMapItemContext<UserNote>
	{
		//////////////////////////////////////////////////////////////////////
		// User  
		//////////////////////////////////////////////////////////////////////
		public readonly Property<GlobalMapSectorsHelper.SectorSkins> Skin = new Property<GlobalMapSectorsHelper.SectorSkins>();
		/// <summary>
		/// The custom skin type, -1 for none.
		/// </summary>
		public readonly IntProperty SectorSkinId = new IntProperty(-1);
		public readonly UserNoteContext User = new UserNoteContext();

		public readonly IntProperty NotesTypeId = new IntProperty();
		public readonly BoolProperty ShowNotesIcon = new BoolProperty();
		public readonly BoolProperty ShowNoviceDome = new BoolProperty();

		//////////////////////////////////////////////////////////////////////
		// Robbery  
		//////////////////////////////////////////////////////////////////////

		public readonly BoolProperty FireEnabled = new BoolProperty();
		public readonly Property<int> SectorFireScaleIndex = new Property<int>();
		public readonly Property<int> FireLocalPosIndex = new Property<int>();

		//////////////////////////////////////////////////////////////////////
		// VIP  
		//////////////////////////////////////////////////////////////////////

		public readonly BoolProperty ThisUser = new BoolProperty();

		public readonly BoolProperty HasVIP = new BoolProperty();
		public readonly IntProperty VIPLevel = new IntProperty();

		#region Sector

		/// <summary>
		/// True only when a note is set and its id is the signed-in user's id.
		/// </summary>
		private bool IsMe
		{
			get { return Note != null && Note.Id == AppModel.UserId; }
		}

		/// <summary>
		/// Adds the fields this context shows, so a change in level, skin, robbery time, alliance,
		/// rank or sector name makes the notes unequal.
		/// </summary>
		protected override bool CheckEquals(UserNote value)
		{
			return base.CheckEquals(value)
				&& Note.Level == value.Level
				&& Note.SectorSkinId == value.SectorSkinId
				&& Note.LastSectorRobberyDate == value.LastSectorRobberyDate
				&& Note.AllianceId == value.AllianceId
				&& Note.AllianceRankId == value.AllianceRankId
				&& Note.SectorName == value.SectorName;
		}

		protected override void Subscribe(UserReadContext user)
		{
			// Only the own sector subscribes, because only its skin and VIP values are read from
			// the live user context.
			if (!IsMe)
				return;

			Subscriber.Enable(user.Experience.OnChanged);
			Subscriber.Enable(user.Sector.OnSkinChanged);
			// Of all note changes, only those for this sector's note id trigger a refresh.
			Subscriber.Enable<long>(AppModel.UserNotes.UserNoteChanged, id => NoteId == id);
		}

		protected override void OnRefresh(UserReadContext user)
		{
			ThisUser.Set(IsMe);

			User.Set(Note);
			Position.Set(new MapPosStruct(Note.MapPos));
			Skin.Set(IsMe ? GlobalMapSectorsHelper.GetMySectorSkin(user) : GlobalMapSectorsHelper.GetSectorSkin(Note));
			// Own sector with no skin data gets -1, the same "no custom skin" value other notes
			// use.
			SectorSkinId.Set(!IsMe ? Note.SectorSkinId : user.Sector.SkinData != null ? user.Sector.SkinData.CurrentSkinTypeId : -1);

			// The lookup uses User.UserId, so User.Set(Note) has to run first.
			var favoriteUserData = user.KnownUsers.GetFavoriteUser(User.UserId);

			ShowNoviceDome.Set(AppModel.UserNotes.IsUserUnderNoviceProtection(Note));

			if (favoriteUserData != null)
				SetNoteButton(favoriteUserData.TypeId);
			else
				ShowNotesIcon.Set (false);

			// Own VIP comes from the user's active state, others' from the note; both also need
			// the VIP feature to be enabled.
			HasVIP.Set(Model.Gameplay.Vip.VipWrapper.VipFeatureEnabled(user) && (IsMe ? user.Vip.ActiveState != null : Note.ActiveVipLevel != null));

			if (HasVIP.Value)
			{
				// Reading .Value is reached only when HasVIP is true, which for other players
				// needs a non-null ActiveVipLevel.
				VIPLevel.Set (IsMe ? user.Vip.VipLevel : Note.ActiveVipLevel.Value);
			}

			//Robbery/Fire
			if (Note.LastSectorRobberyDate != null)
			{
				var timeFromLastAttackListTime = Note.LastSectorRobberyDate != null 
					? AppModel.ServerTime.UtcNow  - Note.LastSectorRobberyDate.Value
					: (TimeSpan?)null;

				// Robbed 7 minutes ago gives 7 <= 10 and fire shows; robbed 12 minutes ago turns
				// it off.
				if (timeFromLastAttackListTime.Value.TotalMinutes <= 10) //10 minutes from last sacker
				{
				    // Both indices take the skin's enum number, so a Level15_30 sector uses index
				    // 3.
				    SectorFireScaleIndex.Set((int) Skin.Value);
                    FireLocalPosIndex.Set((int)Skin.Value);
                    FireEnabled.Set(true);
					// Turns on the periodic refresh that later clears the fire when the time runs
					// out.
					Subscriber.EnableOnNormalized();
				}
				else
					FireEnabled.Set(false);
			}
			else
				FireEnabled.Set(false);
		}

		protected override void RefreshOnNormalized (UserReadContext user)
		{
			var timeFromLastAttackListTime = Note.LastSectorRobberyDate != null 
				? AppModel.ServerTime.UtcNow  - Note.LastSectorRobberyDate.Value
				: (TimeSpan?)null;

			// Once no robbery is recorded or more than ten minutes have passed, fire is hidden and
			// the periodic refresh stops until OnRefresh turns it on again.
			if (timeFromLastAttackListTime == null || timeFromLastAttackListTime.Value.TotalMinutes > 10)
			{
				FireEnabled.Set(false);
				Subscriber.DisableOnNormalized();
			}

			base.RefreshOnNormalized(user);
		}

		#endregion

		public override void OpenMenu()
		{
			if(IsMe || User.UserId == 0) //if player, or NPC, then no menu
				return;

			// A note that is no active sector is a portal, with its own popup.
			if (Note.MapStateId != MapStateId.Active)
				AppViewModel.Popups.Open(PopupType.GlobalMapTeleportPopup, new GlobalMapTeleportPopupContext.State { Note = Note });
			else
				AppViewModel.Popups.Open(PopupType.GlobalMapSectorMenuPopup, Note);
		}

		/// <summary>
		/// An icon type of -1 hides the icon and leaves NotesTypeId as it was.
		/// </summary>
		protected void SetNoteButton(FavoriteUserTypeId typeId)
		{
			var noteIconType = UsersHelper.GetFavoriteUserIconTypeId(typeId);
			ShowNotesIcon.Set(noteIconType != -1);

			if(noteIconType != -1)
				NotesTypeId.Set(noteIconType);	
		}

		protected void RemoveNote()
		{
			ShowNotesIcon.Set(false);
		}

		public void OnOpenNotes()
		{
			{
				// Saving a note updates the icon for its type, and removing it hides the icon.
				AppViewModel.Popups.Open(
					PopupType.ContactsNotePopup, 
					new ContactsNoteContext.State
					{
						OnNoteSaved = value => SetNoteButton(value),
						OnNoteRemoved = RemoveNote,
						UserId = User.UserId
					});
					
			}
       	}     
	}
}
