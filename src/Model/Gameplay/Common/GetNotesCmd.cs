/*
 * Asks the game server, through the "UserNoteManager.GetNotes" call, for notes on the given users,
 * alliances and locations, and stores the reply. The constructor packs the id lists and three
 * flags into Input, whose fields are sent under short JSON keys. OnOk then passes each list of the
 * Output to its matching AppModel note store.
 */
namespace Assets.Model.Gameplay.Common
{
    using System.Collections.Generic;

    using Assets.Model.Gameplay.Alliances.Notes;
    using Assets.Model.Gameplay.Locations.Notes;
    using Assets.Model.Gameplay.Users.Notes;
    using Assets.Model.Network.GameServer;
    using Assets.Serialization;

    public class GetNotesCmd : GameCmd<GetNotesCmd.Input, GetNotesCmd.Output>
    {
        /// <summary>
        /// The three flags all default to true; the id lists are passed on as given, with no
        /// copying and no null checks.
        /// </summary>
        public GetNotesCmd(
            List<long> userIds, 
            List<long> alliancesIds, 
            List<long> locationIds, 
            bool withOccupatns = true, 
            bool withAllianceOwners = true, 
            bool withAllMatchingAlliances = true)
        {
            this.Init(
                "UserNoteManager.GetNotes", 
                new Input
                    {
                        UserIds = userIds, 
                        AllianceIds = alliancesIds, 
                        LocationIds = locationIds, 
                        WithAllMatchingAlliances = withAllMatchingAlliances, 
                        WithAllianceOwners = withAllianceOwners, 
                        WithOccupants = withOccupatns
                    });
        }

        /// <summary>
        /// The three stores are updated independently, each from its own Output list.
        /// </summary>
        protected override void OnOk(Output result)
        {
            AppModel.UserNotes.Update(result.UserNotes);
            AppModel.AllianceNotes.Update(result.AllianceNotes);
            AppModel.LocationNotes.Update(result.LocationNotes);
        }

        public class Input
        {
            [Json("u")]
            public List<long> UserIds;

            [Json("a")]
            public List<long> AllianceIds;

            [Json("l")]
            public List<long> LocationIds;

            [Json("o")]
            public bool WithOccupants;

            [Json("w")]
            public bool WithAllianceOwners;

            [Json("m")]
            public bool WithAllMatchingAlliances;
        }

        /// <summary>
        /// The reply keys mirror the request's: "u", "a" and "l" carry user, alliance and location
        /// notes.
        /// </summary>
        public class Output
        {
            [Json("u")]
            public List<UserNote> UserNotes;

            [Json("a")]
            public List<AllianceNote> AllianceNotes;

            [Json("l")]
            public List<LocationNote> LocationNotes;
        }
    }
}
