/*
 * A message pairs a header carrying identity and read state with a body whose optional fields are
 * filled according to TypeId. Update replaces both references from the incoming copy instead of
 * merging their fields. CalcHash uses the GetHashCode of MessageHeader and MessageBody, and
 * neither class overrides it. The hash therefore changes when either object is replaced but not
 * when its fields change.
 */
using System;
using MapPos = Assets.Model.Base.Gameplay.Map.MapPos;
using System.Collections.Generic;
using Assets.Model.Common.Events;
using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Alliances;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Ratings;
using Assets.Model.Gameplay.Technologies;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Data;
using Assets.Serialization;
using BattleResult = Assets.Model.Base.Gameplay.Troops.BattleResult;
namespace Assets.Model.Gameplay.Messages.Data
{
    public class Message:IUpdatable<Message>
    {
        [Json("h")]
        public MessageHeader Header;

        [Json("b")]
        public MessageBody Body;

        /// <summary>
        /// True only when a body exists and carries a battle result; ProcessBattle in the wrapper
        /// still checks the type and the result itself.
        /// </summary>
        public bool HasBattleResultData
        {
            get { return Body != null && Body.BattleResult != null; }
        }

        public void Update(UserEditContext user, Message other)
        {
            Header = other.Header;
            Body = other.Body;
        }

        public int CalcHash()
        {
            unchecked
            {
                var hash = Header != null ? Header.GetHashCode() : 0;
                hash = (hash * 397) ^ (Body != null ? Body.GetHashCode() : 0);
                return hash;
            }
        }
    }
    public class MessageBody
    {
        /// <summary>
        /// Decides which optional fields are meaningful and, together with the header's RefUserId,
        /// which adviser a report belongs to.
        /// </summary>
        [Json("t")]
        public MessageTypeId TypeId;

        /// <summary>
        /// Dialogs sort by this value and take the latest as their update time; ProcessBattle
        /// records it as the robbery date.
        /// </summary>
        [Json("a")]
        public DateTime Time;

        /// <summary>
        /// UserIdFrom and UserIdTo drive unread counting in dialogs: a message counts only when it
        /// is addressed to the current user and not sent by them.
        /// </summary>
        [Json("f")]
        public long? UserIdFrom;

        [Json("u")]
        public long? UserIdTo;

        [Json("x")]
        public string Text;

        /// <summary>
        /// Read by ProcessBattle to detect won robberies.
        /// </summary>
        [Json("b")]
        public BattleResult BattleResult;

        [Json("o")]
        public Troops.Troops Troops;

        [Json("s")]
        public Common.Resources Resources;

        [Json("h")]
        public int? TechnologyId;

        [Json("l")]
        public int? TechnologyLevel;

        [Json("d")]
        public DrawingPart DrawingPart;

        [Json("i")]
        public int? ArtifactTypeId;

        [Json("c")]
        public long? AllianceId;

        [Json("r")]
        public AllianceMemberRankId? AllianceRankId;

        [Json("y")]
        public AllianceAchievementTypeId? AllianceAchievementTypeId;

        [Json("k")]
        public KnownAllianceType? KnownAllianceType;

        [Json("v")]
        public int AllianceAchievementLevel;

        [Json("m")]
        public long? ChangedUserId;

        [Json("j")]
        public AllianceEventsStatistics AllianceEventStatistics;

        [Json("p")]
        public long? OwnAllianceId;

        [Json("n")]
        public long? RaidLocationId;

        [Json("q")]
        public int? VipActivatorId;

        [Json("z")]
        public RatingWinners RatingWinners;

        [Json("g")]
        public int? QuestPrototypeId;
	    [Json("e")]
	    public Dictionary<int, int> BlackMarketItems;

        [Json("ac")]
        public AllianceCityMessageInfo AllianceCityMessageInfo;

        /// <summary>
        /// Where a teleport went from and to.
        /// </summary>
        [Json("fm")]
        public MapPos FromMapPos;

        [Json("tm")]
        public MapPos ToMapPos;

        // Keys chosen in the style of the sibling keys; no copy shows them.
        [Json("ti")]
        public TournamentMessageInfo TournamentInfo;

        [Json("br")]
        public string BanReason;
    }
}
