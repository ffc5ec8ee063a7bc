/*
 * Drives the action popup for another player's sector on the global map, and binds its flags and
 * labels from the current user's state. Refresh sets the note-button state, the invitation and
 * send-resources flags, and the robbery counter. RefreshOnNormalized replaces that counter with a
 * countdown once no robberies are left. Every action calls ClosePopup first, which also clears the
 * quest marker that drives the recon glow. Robbery, intelligence and reinforcement all lead
 * through OpenTroopsSending, which runs the newbie check before opening the troop form aimed at
 * this user.
 */
using System;
using System.Linq;

using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Common.Misc;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Commands;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Common.Misc;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.MailDialog;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.SendResources;
using Assets.ViewModel.Forms.TroopsSending;
using Assets.ViewModel.Forms.UserInfo;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.TroopsSending;

namespace Assets.ViewModel.Popups.GlobalMap
{
	public class GlobalMapSectorMenuContext : GlobalMapMenuContext<UserNote>
	{
		/// <summary>
		/// Robbery counter from the last Refresh. While it is non-zero the countdown path is
		/// skipped and OnRobbery goes straight to the limit check.
		/// </summary>
		private int _robberiesAvailable;

		public readonly UserNoteContext User = new UserNoteContext();
		public readonly IntProperty NotesTypeId = new IntProperty();
		public readonly StringProperty RobberiesAvailable = new StringProperty();
		public readonly BoolProperty IviteToAlliance = new BoolProperty();
		public readonly BoolProperty EnableInvitationButton = new BoolProperty();
		public readonly BoolProperty Sendresources = new BoolProperty();
		public readonly BoolProperty ShowNotes = new BoolProperty();
		public readonly BoolProperty ShowCurrentNotesIcon = new BoolProperty();
		public readonly BoolProperty CanAttackUser = new BoolProperty();
		public readonly BoolProperty ShowReconButtonGlow = new BoolProperty();

		public GlobalMapSectorMenuContext()
		{
			User.AvatarContext.AllianceEmblem.AllianceInfoOpening += ClosePopup;
		}

		protected override bool NullableState
		{
			get { return false; }
		}

		private bool IsMe
		{
			get { return Note != null && Note.Id == AppModel.UserId; }
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.EnableOnNormalized(user);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			// The countdown only replaces the numeric counter when no robberies are left, so a
			// non-zero count stays visible.
			if (_robberiesAvailable != 0)
			{
				return;
			}

			if (user.Units.NextAvailableRobberyDate != null)
			{
				// A missing normalization time makes the difference null, which becomes a zero
				// span.
				TimeSpan timeSpan = ((user.Units.NextAvailableRobberyDate - user.Normalization.Time) ?? TimeSpan.Zero);
				TimeSpan newTimeSpan = TimeSpan.FromMilliseconds(timeSpan.TotalMilliseconds);
				if (newTimeSpan.Seconds >= 0)
					RobberiesAvailable.Set(DateFormatHelper.GetDateTimeString(newTimeSpan, DateFormatModes.Short, true, false));
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			if (NoteChanged)
			{
				// The user card is rebuilt only when the note changed, not on every refresh.
				User.Set(Note);
			}

			var favoriteUser = user.KnownUsers.GetFavoriteUser(User.UserId);
			// The notes button is hidden on your own sector, for an unset user id of 0, and for
			// users already in the favorites. SetNoteButton below may override this.
			ShowNotes.Set(!IsMe && User.UserId != 0 && favoriteUser == null);

			CanAttackUser.Set(user.Units.CanAttack(Note));
			_robberiesAvailable = user.Units.RobberyCounter;
			RobberiesAvailable.Set(_robberiesAvailable);

			if (favoriteUser != null)
			{
				SetNoteButton(favoriteUser.TypeId);
			}
			else
			{
				ShowCurrentNotesIcon.Set(false);
			}

			if (user.Alliance.UserInAlliance)
			{
				// When the alliance sets no minimum member level, 5 is used. For example, a level
				// 4 player with no configured minimum cannot be invited.
				int requiredMemberLevel = user.Alliance.Membership.RequiredMemberLevel ?? 5;
				// Invitations are enabled only for a leader or deputy, and only if the target
				// meets the level minimum and has no pending invitation from this alliance.
				EnableInvitationButton.Set(user.Alliance.UserInAlliance && user.Alliance.UserRankId != null && (user.Alliance.UserRankId.Value == AllianceMemberRankId.Leader || user.Alliance.UserRankId.Value == AllianceMemberRankId.Deputy) && (Note.Level >= requiredMemberLevel) &&
										user.Alliance.Membership.Invitations.All(i => i.UserId != Note.Id));

				Sendresources.Set(Note.AllianceId != null && Note.AllianceId == user.Alliance.Id);
			}
			// The invite option is shown exactly when send-resources is not, so members of the
			// same alliance get send-resources instead of invite.
			IviteToAlliance.Set(!Sendresources.Value);

			ShowReconButtonGlow.Set(QuestsUtils.LastInitedQuestPrototype == 200156);

			// The base refresh runs last, after all the sector-specific flags are set.
			base.Refresh(user);
		}

	

		private void OpenTroopsSending(TroopsOrderId orderId)
		{
			ClosePopup();
			// The troop form opens only through the callback, after the newbie check lets the
			// order through. Its filter is set to the current user as owner and this sector's user
			// as target.
			TroopsSendingHelper.CheckAndWarnNewbie(AppModel.UserNotes[User.UserId], orderId, () =>
				AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
				{
					FilterSettings = new TroopsFilterHelper.FilterSettings { OwnerId = AppModel.UserId, TargetId = User.UserId },
					Filter = new TroopsFilterHelper.Filter { CategoryFilter = TroopsFilterCategories.ThisUserAll },
					OrderId = orderId,
					FromGlobalMap = true
				}));
		}

		protected void SetNoteButton(FavoriteUserTypeId typeId)
		{
			// An icon id of -1 means the favorite type has no icon. In that case the plain notes
			// button is shown instead of the current-note icon.
			int id = UsersHelper.GetFavoriteUserIconTypeId(typeId);

			ShowCurrentNotesIcon.Set(id != -1);
			if (ShowCurrentNotesIcon.Value)
			{
				ShowNotes.Set(false);
				NotesTypeId.Set(id);
			}
			else
			{
				ShowNotes.Set(true);
			}
		}

		/// <summary>
		/// Called from the note popup after a note is removed. It restores the plain notes button.
		/// </summary>
		protected void RemoveNote()
		{
			ShowCurrentNotesIcon.Set(false);
			ShowNotes.Set(true);
		}

		#region Actions

		public void OnOpenDialogClick()
		{
			ClosePopup();
			AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State
			{
				UserId = User.UserId,
			});
		}


		public void OnRobbery()
		{
			ClosePopup();
			// With zero robberies left, a message is shown, but pressing OK in it still opens
			// troop sending for a robbery.
			if (_robberiesAvailable == 0)
			{
                OpenDialog(Localizer.Instance.Localize("popups-robberiesCountPopup-robberiesCountZero"));
			}
			else
			{
				bool canRobResources;

				// The check needs an edit context, which is disposed as soon as the answer is
				// read.
				using (UserEditContext userCtx = AppModel.EditUser())
				{
					canRobResources = userCtx.Units.CanRobResources(Note.Id);
				}

				if (!canRobResources)
				{
					OpenDialog(Localizer.Instance.Localize("popups-robberiesCountPopup-resourceLimitReached"));
				}
				else
				{
					OpenTroopsSending(TroopsOrderId.Robbery);
				}
			}
		}

		/// <summary>
		/// Either message goes through here, and OK always continues to the robbery troop form.
		/// Cancel only closes the box.
		/// </summary>
		private void OpenDialog(string message)
		{
			AppViewModel.Dialogs.OpenMessageBox(message,
										DialogResult.Ok | DialogResult.Cancel ,
										true,
										result =>
										{
											if (result == DialogResult.Ok)
											{
												OpenTroopsSending(TroopsOrderId.Robbery);
											}
										});
		}

		public void OnIntelligence()
		{
			ClosePopup();
			// Clicking recon turns off the tutorial glow right away, without waiting for the next
			// refresh.
			ShowReconButtonGlow.Set(false);
			OpenTroopsSending(TroopsOrderId.Intelligence);
		}

		public void OnReinforcement()
		{
			ClosePopup();
			OpenTroopsSending(TroopsOrderId.Reinforcement);
		}

		public void OnInviteUserClick()
		{
			// Guards against clicks while invitation is disabled, for example after a successful
			// invite.
			if (!EnableInvitationButton)
				return;

			new AllianceInviteUserCmd(User.UserId)
				.IfOk(cmd =>
				{
					ClosePopup();
					// After a successful invite the button is disabled right away, which blocks a
					// second invitation to the same user.
					EnableInvitationButton.Set(false);
				}).Execute();
		}

		public void OnEnterToSector()
		{
			ClosePopup();
			AppViewModel.Dialogs.OpenMessageBox("Переход в сектор игрока находится в разработке.");
		}

		public void OnOpnePersonalPage()
		{
			ClosePopup();
			AppViewModel.Forms.Open(FormType.UserInfoForm, new UserInfoContext.State
			{
				UserId = User.UserId,
			});
		}

		public void OnOpenNotes()
		{
			ClosePopup();
			
			using (UserReadContext userCtx = AppModel.ReadUser())
			{
				// When the known-users limit is reached, an alert is shown and the note popup is
				// not opened.
				if (!userCtx.KnownUsers.CanAddFavoriteUser(User.UserId))
				{
					AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContext.State
					{
						IsCancellable = true,
						Buttons = DialogResult.Ok,
						Message = Localizer.Instance.Localize("popup-knownUsers-limitExceeded"),
					});
					ClosePopup();
					return;
				}
			}

			// The callbacks update this menu's note icon when the note popup saves or deletes a
			// note.
			AppViewModel.Popups.Open(PopupType.ContactsNotePopup, new ContactsNoteContext.State
			{
				OnNoteSaved = value => SetNoteButton(value),
				OnNoteRemoved = () => RemoveNote(),
				UserId = User.UserId,
			});
		}

		public void SendResources()
		{
			ClosePopup();
			AppViewModel.Forms.Open(FormType.SendResourcesForm, new SendResourcesContext.State
			{
				TargetUserId = User.UserId,
			});
		}
		public void ClosePopup()
		{
			// Resetting the quest marker makes the recon glow check in Refresh evaluate false
			// afterwards.
			QuestsUtils.LastInitedQuestPrototype = -1;
			Close(true);
		}

		#endregion
	}
}
