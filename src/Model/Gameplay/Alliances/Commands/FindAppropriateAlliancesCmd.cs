/*
 * Searches for alliances that suit a user level and language, over a window of results given by a
 * start position and a count. The reply holds search items for the caller plus alliance notes, and
 * on success those notes are merged into the shared alliance note cache.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Alliances.Commands
{
    public class FindAppropriateAlliancesCmd : GameCmd<FindAppropriateAlliancesCmd.Input, FindAppropriateAlliancesCmd.Output>
    {
        public FindAppropriateAlliancesCmd(int userLevel, AllianceLanguage language, int fromPosition, int count)
        {
            // All four values are sent as given, with no range or non-negative check on the
            // position or the count.
            Init("Alliance.FindAppropriateAlliances", new Input
                                                        {
                                                            UserLevel = userLevel,
                                                            AllianceLanguage = language,
                                                            FromPosition = fromPosition,
                                                            Count = count
                                                        });
        }


        /// <summary>
        /// A null result is skipped rather than clearing the cache, and the search items are not
        /// stored here.
        /// </summary>
        protected override void OnOk(Output result)
        {
            if (result != null)
                AppModel.AllianceNotes.Update(result.AllianceNotes);
        }


        public class Input
        {
            [Json("l")]
            public int UserLevel;
            [Json("a")]
            public AllianceLanguage AllianceLanguage;
            [Json("f")]
            public int FromPosition;
            [Json("c")]
            public int Count;
        }

        public class Output
        {
            [Json("a")]
            public List<AllianceSearchItem> AllianceSearchItems;

            [Json("n")]
            public List<AllianceNote> AllianceNotes;
        }

        /// <summary>
        /// One alliance in a search result: its segment, member and academy vacancy settings,
        /// language, rating position, leader picture and required member level.
        /// </summary>
        public class AllianceSearchItem
        {
            [Json("i")]
            public long AllianceId;
            [Json("s")]
            public int SegmentId; 
            [Json("f")]
            public int VacanciesCount;
            [Json("n")]
            public bool NewMembersEnabled;
            [Json("e")]
            public bool AcademyEnabled;
            [Json("v")]
            public int AcademyVacanciesCount;
            [Json("l")]
            public int AcademyMinUserLevel;
            [Json("a")]
            public AllianceLanguage Language;
            [Json("r")]
            public int RatingPosition;
            [Json("p")]
            public string LeaderPictureUrl;
            [Json("g")]
            public int RequiredMemberLevel;
        }
    }
}
