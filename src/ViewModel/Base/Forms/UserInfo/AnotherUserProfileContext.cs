/*
 * Profile panel for another user, filled from the cached user note for a stored id. Set only
 * records the id; Subscribe listens to note changes, filtered to that id, and Refresh copies
 * avatar, name, sector skin, rating, rank and map position from the note. When no id is set or no
 * note is cached, the properties keep their previous values.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.Ratings;
using Assets.ViewModel.Forms.Ratings;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
	public class AnotherUserProfileContext : RefreshableContext
	{
		private long? _userId;

		public readonly AvatarContext AvatarContext = new AvatarContext();

		public readonly StringProperty Name = new StringProperty();

		public readonly StringProperty MapPos = new StringProperty();

		/// <summary>
		/// Starts at -1 until a note supplies a sector skin.
		/// </summary>
		public readonly IntProperty SectorSkinId = new IntProperty(-1);

		public readonly StringProperty RankString = new StringProperty();

		public readonly OwnRatingSimpleContext OweRaitingContext = new OwnRatingSimpleContext();

		public void Set(long userId)
		{
			_userId = userId;
		}

		protected override void Subscribe(UserReadContext user)
		{
			if (_userId.HasValue)
			{
				// Subscribes only when an id is set, and only to changes of that user's note.
				Subscriber.Enable(AppModel.UserNotes.UserNoteChanged, (long id) => _userId == id);
			}
		}

		protected override void Refresh(UserReadContext user)
		{
			if (_userId.HasValue)
			{
				UserNote userNote = AppModel.UserNotes[_userId.Value];
				if (userNote != null)
				{
					AvatarContext.Set(userNote);
					Name.Set(userNote.SectorName);
					SectorSkinId.Set((int)GlobalMapSectorsHelper.GetSectorSkin(userNote));
					OweRaitingContext.Set(_userId.Value, RatingPeriod.AllTime);
					// Rank is shown as its numeric id, or as an empty string when the user has
					// none.
					RankString.Set((!userNote.AllianceRankId.HasValue) ? string.Empty : userNote.AllianceRankId.ToString());
					// A missing map position leaves the previous MapPos text in place.
					if (userNote.MapPos != null)
					{
						MapPos.Set(userNote.MapPos.ToString());
					}
				}
			}
		}

		public void OnGoToOnMap()
		{
			if (!_userId.HasValue)
			{
				return;
			}
			UserNote userNote = AppModel.UserNotes[_userId.Value];
			// Does nothing when no note is cached for the user.
			if (userNote != null)
			{
				AppViewModel.MainScene.OpenMap(userNote.MapPos);
			}
		}
	}
}
