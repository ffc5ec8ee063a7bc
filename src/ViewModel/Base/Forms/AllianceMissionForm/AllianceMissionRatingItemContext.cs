/*
 * Represents one member row in the alliance mission ratings. It formats the member's points and
 * rank image and, when a user note exists, the level, sector name, map coordinates and avatar. The
 * raw rank, level and points are kept in fields and exposed read-only so AllianceMissionRatings
 * can sort rows. The list position is stored afterwards through SetIndex.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Base.Forms.AllianceMissionForm
{
    public class AllianceMissionRatingItemContext : SimpleContext
    {
        /// <summary>
        /// Position in the sorted list, which stays 0 until SetIndex is called.
        /// </summary>
        private int _index;
        private int _rank;
        private int _level;
        private double _points;

        public readonly BoolProperty IsYou = new BoolProperty();
        public readonly StringProperty Points = new StringProperty();
        public readonly StringProperty RankImage = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Coords = new StringProperty();
        public readonly AvatarContext AvatarContext = new AvatarContext(); 

        public int Index { get { return _index; } }
        public int Rank { get { return _rank; } }
        public int Level { get { return _level; } }
        public double TotalPoints { get { return _points; } }

        public void Set(long userId, double points, AllianceMemberRankId rank, bool isYou)
        {
            IsYou.Set(isYou);
            RankImage.Set(rank.ToString());
            _rank = (int)rank;

            _points = points;
            // Points are shown in thousands, rounded to one decimal, only when that value exceeds
            // 1. For example, 2345 shows as 2.3 with the thousand suffix, while 1040 rounds to
            // 1.0, which is not above 1, so it shows as 1040.
            var shortValue = System.Math.Round(points / 1000, 1);
            Points.Set(shortValue > 1 ? 
                string.Format("{0}{1}", shortValue, Localizer.Instance.Localize("command-shortening-thousand")) : 
                string.Format("{0}", points));

            // Without a user note the method stops here, so level, name, coordinates and avatar
            // keep their previous values. The level sort then uses the unchanged _level, which is
            // 0 on a new item.
            var userNote = AppModel.UserNotes[userId];
            if(userNote == null)
                return;

            _level = userNote.Level;
            Name.Set(userNote.SectorName);
            // Without a map position, placeholders are shown instead of coordinates.
            Coords.Set(userNote.MapPos != null ? string.Format("x:{0}; y:{1}", userNote.MapPos.X, userNote.MapPos.Y) : "x:?; y:?");
            AvatarContext.Set(userNote);
        }

        /// <summary>
        /// A tournament rating entry of a member: the entity is the user, the rank comes as a number.
        /// </summary>
        public void Set(Assets.Model.Gameplay.UserReadContext user, Assets.Model.Gameplay.Ratings.RatingItem item, int rank)
        {
            // The numeric rank is cast straight to AllianceMemberRankId, and the row counts as
            // yours when the rated entity id equals the user's id.
            Set(item.EntityId, item.Points, (AllianceMemberRankId)rank, item.EntityId == user.Id);
        }

        public void SetIndex(int index)
        {
            _index = index;
        }
    }
}
