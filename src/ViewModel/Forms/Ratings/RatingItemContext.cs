/*
 * Fills one row of a rating list, for a player or an alliance, from a RatingItem and its place,
 * with one Set overload each for plain, alliance, raid and tournament ratings. The overloads share
 * SetCorrectPointsValue, which formats points or territory, and SetPlaceMode, which maps places 1
 * to 3 to cup indices and other places to a number. _itemId holds the alliance id of alliance
 * rows. OnClick uses it to open that alliance's description or, for the user's own alliance, the
 * embassy's alliance tab.
 */
using System;
using System.Linq;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Ratings;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Forms.AllianceDescription;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy.Emblem;
using Assets.ViewModel.Forms.Embassy.EmbassyItems;
using Assets.ViewModel.Forms.Questinfo;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.Ratings
{
    public class RatingItemContext : SimpleContext
    {
        public readonly UserNoteContext UserNote = new UserNoteContext();
        public readonly AllianceNoteContext AllianceNote = new AllianceNoteContext();
        public readonly AllianceEmblemContext EmblemContext = new AllianceEmblemContext();

        public readonly StringProperty RatingName = new StringProperty();
        public readonly StringProperty ControllableArea = new StringProperty();
        public readonly StringProperty Points = new StringProperty();
        public readonly StringProperty Territory = new StringProperty();
        public readonly StringProperty Bonus = new StringProperty();
        public readonly StringProperty Prize = new StringProperty();
        public readonly StringProperty PlaceNumber = new StringProperty();
        public readonly BoolProperty ShowCup = new BoolProperty();
        public readonly BoolProperty ShowBonus = new BoolProperty();
        public readonly BoolProperty ShowPrize = new BoolProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty PlaceIndex = new IntProperty();
        public readonly Collection<TrophyItemContext> GlobalMissionRatingRewardsList = new Collection<TrophyItemContext>();
        /// <summary>
        /// Prizes for places 1 to 3 are 200, 180 and 160; from place 4 on, SetPrize starts at
        /// MaxLowPrize and takes off 20 per place.
        /// </summary>
        private const int MaxPrize = 200;
        private const int MaxPrizeStep = 20; 
        /// <summary>
        /// Place caps used by SetPlaceMode when isUserRating is true.
        /// </summary>
        private const int MaxGlboalRatingPlace = 10000;
        private const int MaxOwnRatingPlace = 999;
        private const int MaxLowPrize = 140;
        private const int MaxLowPrizeStep = 20; //we don't use it now

        /// <summary>
        /// Alliance id of this row; -1 until an alliance overload sets it.
        /// </summary>
        private long _itemId = -1;

        public enum RatingIcon
        {
            Attack,
            Defense,
            Robber,
            Raid
        }

        public void Set(string ratingName)
        {
            RatingName.Set(ratingName);
        }

        /// <summary>
        /// Fills an alliance row; if AppModel.AllianceNotes has no note for the id, it returns
        /// after setting the alliance note and the emblem stays unset.
        /// </summary>
        public void Set(UserReadContext user, long id)
        {
            _itemId = id;

            AllianceNote.Set(user, id, true);
            var note = AppModel.AllianceNotes[_itemId];
            if (note == null) return;

            EmblemContext.Set(AllianceNote.Logo, AllianceNote.AllianceId, note.Name);
        }

	    public void Set(RatingItem item, int place, bool isPlayer, long? territory)
        {
            // Player rows only bind the user note. Alliance rows read the user to set the alliance
            // note, and when no note is stored for the id they return before points, place and
            // bonus are set.
            if (isPlayer)
            {
                UserNote.Set(item.EntityId);
            }
            else
            {
                _itemId = item.EntityId;

                using (var user = AppModel.ReadUser())
                    AllianceNote.Set(user, _itemId, false);
                var note = AppModel.AllianceNotes[_itemId];
                if (note == null) return;

                EmblemContext.Set(AllianceNote.Logo, AllianceNote.AllianceId, note.Name);
            }

            // Territory is only used for alliance rows; the player branch ignores it.
            SetCorrectPointsValue(territory.HasValue ? territory.Value : (double?) null, item.Points, isPlayer);
            
			SetPlaceMode(place, false);
            // This influence text is always shown, and for alliance rows it overwrites the bonus
            // text that SetCorrectPointsValue may have set.
            Bonus.Set(string.Format("{0} {1}", Localizer.Instance.Localize("controls-allianceInfoControl-influenceText"), Math.Round((double)item.Points)));
            ShowBonus.Set(true);
        }

		public void Set(RatingItem item, int place, RatingType raidType)
        {
            UserNote.Set(item.EntityId);
            // The prize table is indexed from zero, so place 1 looks up index 0; without a prize,
            // the rewards list is set to null.
            var prize = AppModel.Ratings.GetPrize(raidType, place - 1);
          
            GlobalMissionRatingRewardsList.Set(prize != null
                                                   ? PrizeHelper.CreateTrophyItemContextList(prize, false, false, false)
                                                   : null);
            SetCorrectPointsValue(null, item.Points, true);

			SetPlaceMode(place, false);
        }

        /// <summary>
        /// A player's row of a tournament rating, with the prize its place earns (null for none).
        /// </summary>
        public void Set(UserReadContext user, RatingItem item, int place, Assets.Model.Base.Gameplay.Common.UserPrize prize)
        {
            UserNote.Set(item.EntityId);
            GlobalMissionRatingRewardsList.Set(prize != null ? PrizeHelper.CreateTrophyItemContextList(prize, false, false, false) : null);
            SetCorrectPointsValue(null, item.Points, true);
            SetPlaceMode(place, false);
        }

        /// <summary>
        /// An alliance's row of a tournament rating: its emblem, its tournament points shown as a
        /// player's are, and the prize its place earns.
        /// </summary>
        public void Set(UserReadContext user, RatingItem item, Assets.Model.Gameplay.Alliances.Notes.AllianceNote note, int place, long points, Assets.Model.Base.Gameplay.Common.UserPrize prize)
        {
            // The note comes from the caller, so AppModel.AllianceNotes is not consulted here.
            _itemId = item.EntityId;
            AllianceNote.Set(user, _itemId, false);
            EmblemContext.Set(AllianceNote.Logo, AllianceNote.AllianceId, note.Name);
            GlobalMissionRatingRewardsList.Set(prize != null ? PrizeHelper.CreateTrophyItemContextList(prize, false, false, false) : null);
            SetCorrectPointsValue(null, points, true);
            SetPlaceMode(place, false);
        }

        /// <summary>
        /// For players, more than 1000 points show as thousands rounded to one decimal with a k:
        /// 15499 gives 15.5k, but 1040 rounds to 1.0, which is not above 1, so 1040 is shown. For
        /// alliances, Points holds the occupied territory string (empty without territory), and the
        /// achievement bonus goes into Bonus.
        /// </summary>
        public void SetCorrectPointsValue(double? territory, long points, bool isPlayer)
        {
            if (isPlayer)
            {
                double convert = points;
                convert = Math.Round(convert/1000, 1);
                Points.Set(convert > 1 ? string.Format("{0}{1}", convert, "k") : string.Format("{0}", points));
            }
            else
            {
                var bonus = AllianceAchievementHelper.GetRatingBonus(AllianceNote.Note.CompletedAchievementLevels);
                if (bonus > 0)
                    Bonus.Set(string.Format(Localizer.Instance.Localize("controls-allianceRatingItem"), bonus));
                // Bonus is shown only if it has text and the points are positive; Bonus is written
                // only when the bonus is positive, so text set earlier can remain.
                ShowBonus.Set(!string.IsNullOrEmpty(Bonus.Value) && points > 0);
                
				Points.Set(territory.HasValue ? AllianceInfoHelper.GetAllianceOccupiedTerritoryString(territory.Value, false) : string.Empty);
            }
        }

		/// <summary>
		/// Places 1 to 3 set cup index 0 to 2 and turn on the cup; other places show a number,
		/// which for user ratings above 999 reads 999+.
		/// </summary>
		public void SetPlaceMode(int place, bool isUserRating)
        {
        	switch (place)
        	{
        		case 1:
        			PlaceIndex.Set(0);
                    ShowCup.Set(true);
        			break;
        		case 2:
        			PlaceIndex.Set(1);
        			ShowCup.Set(true);
        			break;
        		case 3:
        			PlaceIndex.Set(2);
        			ShowCup.Set(true);
        			break;
				default:
                    if (isUserRating)
                    {
                        if (place > MaxOwnRatingPlace)
                        {
                            PlaceNumber.Set(string.Format("{0}{1}", MaxOwnRatingPlace, "+"));
                        }
                        else
                            if (place > MaxGlboalRatingPlace)
                                PlaceNumber.Set(string.Format("{0}{1}", MaxGlboalRatingPlace, "+"));
                            else
                                PlaceNumber.Set(place);
                    }
                    else
                        PlaceNumber.Set(place);
                    break;
			}
        }

        /// <summary>
        /// Place 0 shows nothing. Places 1 to 3 give 200, 180 and 160, and from place 4 the value
        /// drops by 20 per place (place 6 gives 100). From place 11 on, the value is zero or less,
        /// so no prize is shown.
        /// </summary>
        public void SetPrize(int place)
        {
            if (place == 0)
                return;

            if (place < 4)
                Prize.Set(MaxPrize + (1 - place) * MaxPrizeStep);
            else
            {
                var prize = MaxLowPrize + (4 - place)*20;
                if (prize <= 0)
                    return;
                Prize.Set(prize);
            }
            ShowPrize.Set(true);
        }

        public void SetRatingIcon(int index)
        {
            IconIndex.Set(index);
        }

        public void OnClick()
        {
            var inAlliance = false;
            using (var user = AppModel.ReadUser())
            {
                // Only a member whose alliance id equals this row's id is sent to the embassy;
                // everyone else gets the alliance description.
                if (user.Alliance.UserInAlliance && user.Alliance.Id == _itemId)
                    inAlliance = true;
            }
            if (!inAlliance)
            {
                AppViewModel.Forms.Open(FormType.AllianceDescriptionForm, new AllianceDescriptionContex.State
				{
				    AllianceId = _itemId
				});
            }
            else
            {
                UserRef<SceneObject> embassyRef;
                using (var user = AppModel.ReadUser())
                {
                    // The first building of type 101 in the user's sector becomes the embassy
                    // form's object; with none, FirstOrDefault gives null.
                    var embassy = user.Sector.GetBuildingsByType(101).FirstOrDefault();
                    embassyRef = new UserRef<SceneObject>(user, embassy);
                }

                AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State(embassyRef)
				{
				    TabToOpen = EmbassyContext.Tab.AllianceInfo
				});
            }
        }
    }
}
