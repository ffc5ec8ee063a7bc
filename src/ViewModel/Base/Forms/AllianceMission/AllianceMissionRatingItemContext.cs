/*
 * One member row in a mission leaderboard. It keeps rank, level and points as plain values so the
 * list can sort on them, and fills display text from the points and the member's user note.
 */
namespace Assets.ViewModel.Base.Forms.AllianceMission
{
	using Common.Contextes;
	using Common.Contextes.Core;
	using Common.Localization;
	using Controls;
	using Gameplay.Alliances.Data;
	using Gameplay.Users.Notes;
	using System;

	public class AllianceMissionRatingItemContext : SimpleContext
	{
		public readonly BoolProperty IsYou = new BoolProperty();
		public readonly StringProperty Points = new StringProperty();
		public readonly StringProperty RankImage = new StringProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty Coords = new StringProperty();

		public readonly AvatarContext AvatarContext = new AvatarContext();

		/// <summary>
		/// Backing fields for the sort keys that AllianceMissionRatings reads.
		/// </summary>
		private int _index;
		private int _rank;
		private int _level;
		private double _points;
		public int Index { get { return this._index; } }
		public int Rank { get { return this._rank; } }
		public int Level { get { return this._level; } }
		public double TotalPoints { get { return this._points; } }

		public void Set(long userId, double points, AllianceMemberRankId rank, bool isYou)
		{
			this.IsYou.Set(isYou);
			this.RankImage.Set(rank.ToString());
			this._rank = (int)rank;
			this._points = points;

			// Points are shown in thousands with one decimal when the rounded value is above 1,
			// and as the raw number otherwise. Example: 1500 becomes 1.5 plus the localized
			// thousand suffix. 1049 rounds to 1.0, which is not above 1, so it shows as 1049.
			var value = points;
			value = Math.Round(value / 1000, 1);
			this.Points.Set(value > 1 ? string.Format("{0}{1}", value, Localizer.Instance.Localize("command-shortening-thousand")) : string.Format("{0}", points));
			UserNote note = Model.Base.AppModel.UserNotes[userId];
			// Without a note, Name, Coords, the avatar and Level stay unset, and Level stays 0 for
			// sorting.
			if (note == null)
			{
				return;
			}
			this._level = note.Level;
			this.Name.Set(note.SectorName);
			// A note without a map position shows placeholder coordinates.
			this.Coords.Set(note.MapPos == null ? "x:?; y:?" : string.Format("x:{0}; y:{1}", note.MapPos.X, note.MapPos.Y));
			this.AvatarContext.Set(note);
		}

		public void SetIndex(int index)
		{
			this._index = index;
		}
	}
}
