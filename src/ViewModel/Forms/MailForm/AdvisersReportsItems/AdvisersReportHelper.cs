/*
 * Builds the localized one-line text for a mail report message and answers questions about a
 * message's BattleResult. GetReportText switches on the message type and fills a localized
 * template with names from the Utils helpers. Battle results go through GetBattleMessage, which
 * works out the viewer's role and hands off to one of the Messages builders, chosen by troop order
 * and by who won. The viewer is Header.RefUserId when set, else AppModel.UserId. Most lookups read
 * the shared AppModel note tables, where a negative id stands for a map location stored under its
 * negated value. GetNotes, GetAttackerNotes and GetDefenderNotes return the note to show with a
 * report in the Notes struct.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Alliances.Notes;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Model.Gameplay.Locations.Notes;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Gameplay.Raids.Data;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Troops;
using Assets.Model.Gameplay.Units;


namespace Assets.ViewModel.Forms.MailForm.AdvisersReportsItems
{
    /// <summary>
    /// Holds no state of its own: every member reads the message passed in plus AppModel (UserId
    /// and the note tables) and the Localizer, so the same message can give different text after
    /// those tables change.
    /// </summary>
    public static class AdvisersReportHelper
    {
        /// <summary>
        /// Result of the note helpers below: each path through them fills at most one of these
        /// fields, or none when nothing matches.
        /// </summary>
        public struct Notes
        {
            public UserNote UserNote;
            public RaidLocation RaidLocation;
            public LocationNote LocationNote;

            /// <summary>
            /// True when all three fields are null, for example when GetAttackerNotes meets a
            /// negative attacker id whose location note has no MineInfo.
            /// </summary>
            public bool IsMorgana
            {
                get { return UserNote == null && RaidLocation == null && LocationNote == null; }
            }
        }

        /// <returns>String representation of message.</returns>
        public static string GetReportText(Message message)
        {
            // A null message throws at once; the other public methods that take a message use the
            // same check.
            if (message == null)
                throw new NullReferenceException("Message is null");
            // Message types with no case below leave this empty, so the method returns an empty
            // string for them.
            var result = string.Empty;
            // Each case picks a localization key and passes names from the Utils helpers as
            // template arguments. The helpers return bracketed placeholders such as "[alliance]"
            // when data is missing, except GetUserName, which throws when it can't find a user id.
            switch (message.Body.TypeId)
            {
                case MessageTypeId.RaidLocationAdded:
                    result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo24");
                    break;
                case MessageTypeId.TechnologyResearched:
                    result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo13", GetTechName(message));
                    break;
                case MessageTypeId.DrawingPartResearched:
                    result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo17", GetTechName(message),
                        GetTechPartName(message));
                    break;
                case MessageTypeId.ResourcesArrived:
                    // The mine-or-player wording is used only when both ids are present and the
                    // resources came to the current user; any other arrival, including one the
                    // current user sent, gets MessageInfo8 with the counterpart's name.
                    if (message.Body.UserIdTo.HasValue && message.Body.UserIdFrom.HasValue
                        && message.Body.UserIdTo == AppModel.UserId)
                    {
                        if (message.Body.UserIdFrom < 0)
                        {
                            // A negative UserIdFrom means the sender is a map location, not a
                            // player. Its LocationNotes key is the id negated, so -12 reads note
                            // 12. A missing note is worded like a location without MineInfo.
                            var mineNote = AppModel.LocationNotes[-message.Body.UserIdFrom.Value];
                            result = Localizer.Instance.Localize(mineNote != null && mineNote.MineInfo != null
                                ? "tools-adviserReports-MessageInfo6"
                                : "tools-adviserReports-MessageInfo23");
                        }
                        else
                            result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo7", GetUserName(message));
                    }
                    else
                        result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo8", GetUserName(message));
                    break;
                case MessageTypeId.AllianceInvited:
                    result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo18", GetUserName(message),
                        GetAllianceName(message));
                    break;
                case MessageTypeId.AllianceRequestAccepted:
                    result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo19", GetUserName(message),
                        GetAllianceName(message));
                    break;
                case MessageTypeId.AllianceMemberAdded:
                    // Unlike the other cases, the template is fetched with no arguments and the
                    // name is put in by string.Format, so this text's placeholders must use
                    // string.Format syntax.
                    result = string.Format(Localizer.Instance.Localize("tools-adviserReports-MessageInfo25"), 
                        GetUserName(message));
                    break;
                case MessageTypeId.AllianceRequestDeclined:
                    result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo20", GetUserName(message),
                        GetAllianceName(message));
                    break;
                case MessageTypeId.AllianceAchievementCompleted:
                    result = Localizer.Instance.Localize("tools-adviserReports-AllianceAchievementCompleted",
                        GetAllianceAchievementName(message), GetAllianceAchievementLevel(message));
                    break;
                case MessageTypeId.AllianceRemoved:
                    result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo21", 
                        GetUserName(message),GetAllianceName(message));
                    break;
                case MessageTypeId.AllianceMemberDeleted:
                    result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo26", 
                        GetUserName(message));
                    break;
                case MessageTypeId.AllianceRankChanged:
                    result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo22", GetUserName(message),
                        GetAllianceName(message), GetAllianceRank(message));
                    break;
                case MessageTypeId.AllianceMemberRankChanged:
                    result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo27", GetUserName(message),
                        GetAllianceRank(message));
                    break;
                case MessageTypeId.ReinforcmentArrived:
                    // With RefUserId set, the report is read from that user's side: MessageInfo3
                    // when they sent the troops, MessageInfo4 when they received them. If they are
                    // neither sender nor receiver, result stays empty.
                    if (message.Header.RefUserId.HasValue)
                    {
                        if (message.Body.UserIdFrom == message.Header.RefUserId)
                            result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo3", GetAllyName(message),
                                GetSectorPrefix(message), GetUserName(message));
                        else if (message.Body.UserIdTo == message.Header.RefUserId)
                            result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo4", GetUserName(message),
                                GetAllyName(message));
                    }
                    else
                    {
                        // Without RefUserId the same choice is made for the current user; a
                        // message where the current user is neither sender nor receiver also
                        // yields an empty string.
                        if (message.Body.UserIdFrom == AppModel.UserId)
                            result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo1", GetSectorPrefix(message), GetUserName(message));
                        else if (message.Body.UserIdTo == AppModel.UserId)
                            result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo2", GetUserName(message));
                    }
                    break;
                case MessageTypeId.TroopsSentBack:
                    result = Localizer.Instance.Localize("tools-adviserReports-MessageInfo5", GetUserName(message));
                    break;
                case MessageTypeId.BattleResult:
                    // Battle results go through role detection in GetBattleMessage instead of a
                    // single key.
                    result = GetBattleMessage(message);
                    break;
            }
            // A template filled with an empty argument, such as GetSectorPrefix returning "" for
            // non-player sectors, leaves two spaces in a row. This collapses any run of two or
            // more spaces to one, so "A  B" becomes "A B". Only the space character is matched,
            // not tabs or newlines.
            var regex = new Regex("[ ]{2,}", RegexOptions.None);
            result = regex.Replace(result, " ");
            return result;
        }

        /// <summary>
        /// Counts either a robbery result or a raid result as a robbery; null input is false, as in
        /// the other predicates.
        /// </summary>
        public static bool IsRobbery(BattleResult br)
        {
            if (br == null)
                return false;
            return br.RobberyResult != null || br.RaidResult != null;
        }

        public static bool IsIntelligence(BattleResult br)
        {
            if (br == null)
                return false;
            return br.IntelligenceResult != null;
        }

        /// <summary>
        /// Player sectors have a non-negative owner id. A UserSector with a negative owner is a map
        /// location, which IsMineLocation or IsTowerLocation handle instead.
        /// </summary>
        public static bool IsUserSector(BattleResult br)
        {
            if (br == null)
                return false;
            if (br.SectorTypeId == MapObjectTypeId.UserSector && br.SectorUserId >= 0)
                return true;

            return false;
        }

        public static bool IsMineLocation(BattleResult br)
        {
            if (br == null)
                return false;
            // Locations sit on UserSector cells with a negative owner id; for owner -4 the note is
            // read from LocationNotes[4].
            if (br.SectorTypeId != MapObjectTypeId.UserSector || br.SectorUserId >= 0)
                return false;

            var note = AppModel.LocationNotes[-br.SectorUserId];
            // A missing note makes both this and IsTowerLocation return false, so such a battle
            // matches neither.
            if (note == null)
                return false;
            // Towers are excluded here and accepted by IsTowerLocation, which runs the same checks
            // with this test inverted.
            if (note.IsTower)
                return false;

            return true;
        }

        public static bool IsRaidLocation(BattleResult br)
        {
            if (br == null)
                return false;
            // Only the sector type is tested; the sign of the owner id doesn't matter for raids.
            return br.SectorTypeId == MapObjectTypeId.RaidLocation;
        }

        public static bool IsTowerLocation(BattleResult br)
        {
            if (br == null)
                return false;
            // Same gate as IsMineLocation: a UserSector with a negative owner, whose note is read
            // under the negated id.
            if (br.SectorTypeId != MapObjectTypeId.UserSector || br.SectorUserId >= 0)
                return false;

            var note = AppModel.LocationNotes[-br.SectorUserId];
            if (note == null)
                return false;
            if (!note.IsTower)
                return false;

            return true;
        }

        /// <summary>
        /// Reports whether the viewer's side won, where the viewer is RefUserId when set and
        /// otherwise the current user.
        /// </summary>
        public static bool GetWonState(Message message)
        {
            if (message == null)
                throw new NullReferenceException("Message is null");
            var result = message.Body.BattleResult;
            if (result == null)
                throw new NullReferenceException("BattleResul must be not null");
            var userId = message.Header.RefUserId ?? AppModel.UserId;
            var isAttacker = userId == result.AttackerUserId;
            // Supporters count as the attacking side; a null list means there are none.
            var isSupporter = result.Supporters != null && result.Supporters.Any(s => s.UserId == userId);
            // && binds tighter than ||, so this reads as (on the attacking side and the attacker
            // won) or (on neither side and the attacker lost). Viewer 5 attacking with AttackerWon
            // true gives true; viewer 9 defending with AttackerWon false gives true; viewer 5
            // attacking with AttackerWon false gives false.
            return (isAttacker || isSupporter) && result.AttackerWon || !isAttacker && !isSupporter && !result.AttackerWon;
        }

        /// <summary>
        /// Picks the single note shown with a message. For non-battle messages it is a party chosen
        /// by id comparison; for battles it is the referenced user, a raid location, or the
        /// opponent.
        /// </summary>
        public static Notes GetNotes(Message message)
        {

            if (message == null)
                throw new NullReferenceException("Message is null");
            var result = new Notes();
            if (message.Body.TypeId != MessageTypeId.BattleResult)
            {
                long? userId = null;
                // With RefUserId set, the side that equals RefUserId is chosen, so the note is of
                // the referenced user itself rather than of the counterpart.
                if (message.Header.RefUserId.HasValue)
                {
                    if (message.Body.UserIdFrom == message.Header.RefUserId)
                        userId = message.Body.UserIdFrom;
                    else if (message.Body.UserIdTo == message.Header.RefUserId)
                        userId = message.Body.UserIdTo;
                }
                else
                {
                    // A null id counts as 0 in these comparisons. For current user 5, From 5 and
                    // To 8 picks 8, and From 8 and To 5 also picks 8.
                    if (message.Body.UserIdFrom.GetValueOrDefault() == AppModel.UserId)
                        userId = message.Body.UserIdTo;
                    else if (message.Body.UserIdTo.GetValueOrDefault() == AppModel.UserId)
                        userId = message.Body.UserIdFrom;

                    // When neither From nor To is the current user, ChangedUserId is tried next.
                    if (!userId.HasValue && message.Body.ChangedUserId.HasValue)
                    {
                        userId = message.Body.ChangedUserId.Value;
                    }
                }
                // The last fallback is the receiver; if that is null too, no field is set and
                // IsMorgana is true.
                userId = userId ?? message.Body.UserIdTo;

                if (userId.HasValue)
                {
                    // Negative ids are locations stored under the negated key: -3 reads
                    // LocationNotes[3].
                    if (userId.HasValue && userId < 0)
                        result.LocationNote = AppModel.LocationNotes[-userId.Value];
                    else
                        result.UserNote = AppModel.UserNotes[userId.Value];
                }
            }
            else if (message.Header.RefUserId.HasValue)
            {
                // A battle report viewed for a referenced user shows that user's note.
                result.UserNote = AppModel.UserNotes[message.Header.RefUserId.Value];
            }
            else
            {
                var br = message.Body.BattleResult;
                // RefUserId is always null in this branch, so the attacker test compares against
                // AppModel.UserId.
                var isAttacker = (message.Header.RefUserId.HasValue 
                    ? message.Header.RefUserId 
                    : AppModel.UserId) == br.AttackerUserId;
                // The two flags separate an attack on the sector's owner from an attack on someone
                // occupying another user's sector. Both lead to the sector owner's note below.
                var isAttackerSector = isAttacker && br.SectorUserId == br.DefenderUserId;
                var isAttackerOccupier = isAttacker && br.SectorUserId != br.DefenderUserId;

                // In a raid seen by the current user, the opponent is a raid location whose Id
                // equals the other side's user id: the defender id when attacking, otherwise the
                // attacker id. A location missing from the user's list leaves RaidLocation null.
                if (br.SectorTypeId == MapObjectTypeId.RaidLocation && !message.Header.RefUserId.HasValue)
                {
                    // The read context is disposed right after the lookup, but the RaidLocation
                    // found is kept in the result.
                    using (var user = AppModel.ReadUserOrUseCurrent())
                        result.RaidLocation = user.Raids.Locations
                            .FirstOrDefault(location => location.Id == (isAttacker 
                                ? br.DefenderUserId 
                                : br.AttackerUserId));
                }
                else
                {
                    // As attacker, the note is of the sector's owner; as defender or bystander, it
                    // is of the attacker. A negative id is read from LocationNotes under its
                    // negated value.
                    var senderUserId = isAttackerSector || isAttackerOccupier ? message.Body.BattleResult.SectorUserId : message.Body.BattleResult.AttackerUserId;
                    if (senderUserId < 0)
                        result.LocationNote = AppModel.LocationNotes[-senderUserId];
                    else
                        result.UserNote = AppModel.UserNotes[senderUserId];
                }
            }
            return result;
        }

        /// <summary>
        /// Chooses the note for the attacking side. The caller passes an open user context, from
        /// which raid locations and the user's own id are read.
        /// </summary>
        public static Notes GetAttackerNotes(UserReadContext user, Message message)
        {
            if (message == null)
                throw new NullReferenceException("Message is null");
            var br = message.Body.BattleResult;
            if (br == null)
                throw new NullReferenceException("BattleResul must be not null");
            var result = new Notes();
            // A negative attacker is a location, and its note is kept only when it has MineInfo;
            // otherwise every field stays null.
            if (br.AttackerUserId < 0)
            {
                var note = AppModel.LocationNotes[-br.AttackerUserId];
                if (note != null && note.MineInfo != null)
                    result.LocationNote = note;
            }
            else if (br.SectorTypeId == MapObjectTypeId.RaidLocation)
            {
                // In raids the location is matched by the sector owner id. For any kind other than
                // Defensive, the user's own note stands for the attacker. A Defensive or missing
                // location leaves the result empty; for a Defensive one, GetDefenderNotes picks
                // the user instead.
                var location = user.Raids.Locations.FirstOrDefault(l => l.Id == br.SectorUserId);
                if (location != null &&
                    location.Type.KindId != RaidLocationKindId.Defensive)
                {
                    result.UserNote = AppModel.UserNotes[user.Id];
                }
            }
            else
            {
                // In an ordinary battle against a player, the attacker's own note is used.
                result.UserNote = AppModel.UserNotes[br.AttackerUserId];
            }
            return result;
        }

        /// <summary>
        /// Chooses the note for the defending side. It mirrors GetAttackerNotes and needs the same
        /// open user context for raids.
        /// </summary>
        public static Notes GetDefenderNotes(UserReadContext user, Message message)
        {
            if (message == null)
                throw new NullReferenceException("Message is null");
            var br = message.Body.BattleResult;
            if (br == null)
                throw new NullReferenceException("BattleResul must be not null");
            var result = new Notes();
            // When the defending side is an alliance, its owner's note represents the defenders.
            // A missing alliance note leaves the user note empty.
            if (br.DefenderAllianceId.HasValue)
            {
                var allianceNote = AppModel.AllianceNotes[br.DefenderAllianceId.Value];
                if (allianceNote != null)
                    result.UserNote = AppModel.UserNotes[allianceNote.OwnerUserId];
            }
            else
            {
                // Outside the alliance case, the viewer is the referenced user or else the current
                // user.
                var userId = message.Header.RefUserId ?? AppModel.UserId;
                // Outside raids, a viewer who is neither sector owner, defender nor attacker is
                // shown with their own note for the defending side. For example, viewer 12 with
                // attacker 5, defender 9 and sector 9 reads UserNotes[12].
                if (br.SectorTypeId != MapObjectTypeId.RaidLocation && br.SectorUserId != userId && br.DefenderUserId != userId && br.AttackerUserId != userId)
                    result.UserNote = AppModel.UserNotes[userId];
                else if (br.DefenderUserId < 0)
                {
                    // A negative defender is a location; only a note with MineInfo is kept.
                    var note = AppModel.LocationNotes[-br.DefenderUserId];
                    if (note != null && note.MineInfo != null)
                        result.LocationNote = note;
                }
                else if (br.SectorTypeId == MapObjectTypeId.RaidLocation)
                {
                    // In a raid, the user's note stands for the defender only when the location
                    // kind is Defensive, the reverse of the test in GetAttackerNotes.
                    var location = user.Raids.Locations.FirstOrDefault(l => l.Id == br.SectorUserId);
                    if (location != null &&
                        location.Type.KindId == RaidLocationKindId.Defensive)
                    {
                        result.UserNote = AppModel.UserNotes[user.Id];
                    }
                }
                else
                {
                    // Otherwise the defender's own note is used.
                    result.UserNote = AppModel.UserNotes[br.DefenderUserId];
                }
            }
            return result;
        }

        /// <summary>
        /// Works out the viewer's role in the battle and routes to the matching template builder.
        /// The viewer is RefUserId when set, else the current user.
        /// </summary>
        private static string GetBattleMessage(Message message)
        {
            if (message == null)
                throw new NullReferenceException("Message is null");
            var result = message.Body.BattleResult;
            if (result == null)
                throw new NullReferenceException("BattleResul must be not null");
            var attakerId = result.AttackerUserId;
            var defenderId = result.DefenderUserId;
            var sectorUserId = result.SectorUserId;

            var refUserId = message.Header.RefUserId;
            var wonState = result.AttackerWon;
            var order = result.AttackerTroopsOrder;
            var isRaidLocation = (result.SectorTypeId == MapObjectTypeId.RaidLocation);

            // isFilter is passed on as isAlly, so reports viewed for a referenced user get the
            // ally keys, which also name the attacker.
            var isFilter = refUserId.HasValue;
            var filterUserId = isFilter ? refUserId : AppModel.UserId;
            var isAttacker = filterUserId == attakerId;
            var isDefender = filterUserId == defenderId;
            var isSector = filterUserId == sectorUserId;

            // The attacker flags split on whether the sector owner is the defender or someone
            // else. The defender flags split on whether the viewer also owns the sector.
            var isAttackerSector = isAttacker && sectorUserId == defenderId;
            var isAttackerOccupier = isAttacker && sectorUserId != defenderId;
            var isDefenderSector = isDefender && isSector;
            var isDefenderOccupied = isDefender && !isSector;

            // Raid reports for the current user skip the role checks. The raid location is the
            // opponent: the defender id when the viewer attacks, else the attacker id. A Defensive
            // location gets the reinforcement wording and any other kind the non-ally attacker
            // wording. A location not in the user's list throws.
            if (isRaidLocation && !isFilter)
            {
                RaidLocation location;
                using (var user = AppModel.ReadUserOrUseCurrent())
                    location = user.Raids.Locations.FirstOrDefault(l => l.Id == (isAttacker 
                        ? defenderId 
                        : attakerId));
                if (location == null)
                    throw new InvalidOperationException("Report message must be not empty");
                return location.Type.KindId == RaidLocationKindId.Defensive 
                    ? GetReinforcementMessage(wonState, order, message) 
                    : GetAttakerMessage(wonState, false, order, message);
            }

            // These checks run in order and the first match wins. Viewer 5 with attacker 5,
            // defender 9 and sector 9 goes to GetAttakerMessage; with sector 12 it goes to
            // GetAttakerOcupantMessage. Viewer 9 with sector 9 goes to GetDefenderSectorMessage,
            // and with sector 12 to GetDefenderMessage.
            if (isAttackerSector)
                return GetAttakerMessage(wonState, isFilter, order, message);

            if (isAttackerOccupier)
                return GetAttakerOcupantMessage(wonState, isFilter, order, message);

            if (isDefenderSector)
                return GetDefenderSectorMessage(wonState, isFilter, order, message);

            if (isDefenderOccupied)
                return GetDefenderMessage(wonState, isFilter, order, message);

            // A viewer who owns the sector but isn't a fighter, such as owner 12 when defender 9
            // occupies it and 5 attacks.
            if (isSector)
                return GetSectorUserMessage(wonState, isFilter, order, message);

            // Anyone who matches no role above gets the reinforcement wording.
            return GetReinforcementMessage(wonState, order, message);
        }

        #region Utils

        /// <summary>
        /// Returns a display name for a battle participant or sector owner id. Raid battles try a
        /// special case first; then a negative id reads the location's name and any other id reads
        /// the user's sector name, with "[empty]" when nothing is found.
        /// </summary>
        private static string GetName(Message message, long id)
        {
            var bone = message.Body.BattleResult;
            if (bone != null && bone.SectorTypeId == MapObjectTypeId.RaidLocation)
            {
                // In a raid, the current user's own id resolves to their sector name unless they
                // are the battle's RefUserId or the defender. A missing note falls through to the
                // generic lookup below.
                if (AppModel.UserId == id && AppModel.UserId != bone.RefUserId 
                    && bone.DefenderUserId != id)
                {
                    var user = AppModel.UserNotes[id];
                    if (user != null)
                        return user.SectorName;
                }
                else
                {
                    // Otherwise the id is taken as a raid location id, and the name is localized
                    // from its type name and level. A miss falls through to the note tables.
                    RaidLocation location;
                    using (var user = AppModel.ReadUserOrUseCurrent())
                        location = user.Raids.Locations.FirstOrDefault(l => l.Id == id);
                    if (location != null && location.Type != null)
                        return Localizer.Instance.Localize("common-raidLocationNameLevel",
                            location.Type.Name, location.Level);
                }
            }

            if (id < 0)
            {
                var node = AppModel.LocationNotes[-id];
                if (node != null)
                    return node.Name;
            }
            else
            {
                var node = AppModel.UserNotes[id];
                if (node != null)
                    return node.SectorName;
            }
            return "[empty]";
        }

        private static string GetTechName(Message message)
        {
            // A technology id wins over a drawing part; with neither, the placeholder is returned.
            if (message.Body.TechnologyId.HasValue)
                return StaticData.GetObjectType(message.Body.TechnologyId.Value).Name;
            if (message.Body.DrawingPart != null)
                return StaticData.GetTechnologyForDrawing(message.Body.DrawingPart.TypeId).Name;
            return "[technology]";
        }

        private static string GetTechPartName(Message message)
        {
            if (message.Body.DrawingPart != null)
                return Localizer.Instance.Localize("tools-adviserReports-drawingPart_part",
                    message.Body.DrawingPart.Part + 1);
            return "[technologyPart]";
        }

        private static string GetUserName(Message message)
        {
            // ChangedUserId is used only for the three alliance member types. For any other type,
            // or when it is null, the name is of the counterpart: UserIdTo when the current user
            // is the sender, otherwise UserIdFrom. For current user 5, From 5 and To 8 gives user
            // 8.
            var userId = message.Body.ChangedUserId;
            if (!userId.HasValue || (message.Body.TypeId != MessageTypeId.AllianceMemberRankChanged
                              && message.Body.TypeId != MessageTypeId.AllianceMemberAdded
                              && message.Body.TypeId != MessageTypeId.AllianceMemberDeleted))
            {
                userId = message.Body.UserIdFrom.GetValueOrDefault() == AppModel.UserId
                    ? message.Body.UserIdTo
                    : message.Body.UserIdFrom;
            }
            
            // Throws when the chosen id is null, for example current user 5 with From 5 and To
            // null. The exception passes up through GetReportText.
            if (!userId.HasValue)
                throw new InvalidOperationException("Unknown user id");
            var note = AppModel.UserNotes[userId.Value];
            if (note != null)
                return note.SectorName;
            return "[friend]";
        }

        private static string GetAllianceName(Message message)
        {
            // A missing alliance id or note gives the placeholder.
            if (message.Body.AllianceId.HasValue)
            {
                var note = AppModel.AllianceNotes[message.Body.AllianceId.Value];
                if (note != null)
                    return note.Name;
            }
            return "[alliance]";
        }

        private static string GetAllianceRank(Message message)
        {
            // Rank ids of zero or below are shown as the placeholder.
            if (message.Body.AllianceRankId.HasValue &&
                message.Body.AllianceRankId > 0)
            {
                return Localizer.Instance.Localize(AppModel.AllianceMemberRank
                    .GetRankNameKey(message.Body.AllianceRankId.Value));
            }
            return "[alliance_rank]";
        }

        private static string GetAllyName(Message message)
        {
            // Only the RefUserId branch of ReinforcmentArrived calls this, so the id is set there.
            if (message.Header.RefUserId.HasValue)
            {
                var note = AppModel.UserNotes[message.Header.RefUserId.Value];
                if (note != null)
                    return note.SectorName;
            }
            return "[ally]";
        }

        /// <summary>
        /// A prefix is given only for player sectors with a positive owner id. The user_sector text
        /// is filled with an empty name and trimmed, so only its fixed wording remains. Everything
        /// else yields an empty string, and GetReportText collapses the double space this leaves.
        /// </summary>
        private static string GetSectorPrefix(Message message)
        {
            var result = message.Body.BattleResult;
            if (result != null && result.SectorTypeId == MapObjectTypeId.UserSector &&
                result.SectorUserId > 0)
                return Localizer.Instance.Localize("tools-adviserReports-user_sector", string.Empty).Trim();
            return string.Empty;
        }

        private static string GetAttackerName(Message message)
        {
            var result = message.Body.BattleResult;
            // A negative attacker, or a raid attacker other than the current user, is shown with
            // the common-morgana text instead of a user name.
            if (result.AttackerUserId < 0 ||
                (result.SectorTypeId == MapObjectTypeId.RaidLocation &&
                 result.AttackerUserId != AppModel.UserId))
                return Localizer.Instance.Localize("common-morgana");
            var node = AppModel.UserNotes[result.AttackerUserId];
            if (node != null)
                return node.SectorName;
            return "[attacker]";
        }

        private static string GetDefenderName(Message message)
        {
            var result = message.Body.BattleResult;
            // Same rule for defenders, except that in raids the current user as defender gets that
            // text only when they are not the battle's RefUserId.
            if (result.DefenderUserId < 0 ||
                (result.SectorTypeId == MapObjectTypeId.RaidLocation &&
                 AppModel.UserId == result.DefenderUserId && AppModel.UserId != result.RefUserId))
                return Localizer.Instance.Localize("common-morgana");
            var node = AppModel.UserNotes[result.DefenderUserId];
            if (node != null)
                return node.SectorName;
            return "[defender]";
        }

        private static string GetSectorOwnerName(Message message)
        {
            // Goes through GetName, so raid location ids and negative location ids are named
            // there.
            return GetName(message, message.Body.BattleResult.SectorUserId);
        }

        private static string GetSectorOccupier(Message message)
        {
            // A name is given only when the defender differs from the sector owner; when they are
            // the same, the placeholder is returned.
            if (message.Body.BattleResult.DefenderUserId != message.Body.BattleResult.SectorUserId)
            {
                var node = AppModel.UserNotes[message.Body.BattleResult.DefenderUserId];
                if (node != null)
                    return node.SectorName;
            }
            return "[sectorOccupier]";
        }

        private static string GetSectorOwnerOrSectorName(Message message)
        {
            var result = message.Body.BattleResult;
            // Checked in order. A non-negative owner who is one of the fighters is wrapped in the
            // user_sector text with their sector name. Failing that, a raid sector owned by the
            // defender, or any negative owner, gets GetName's bare result. Anything else is
            // GetName's result wrapped in user_sector.
            if ((result.SectorUserId == result.AttackerUserId ||
                 result.SectorUserId == result.DefenderUserId) &&
                result.SectorUserId >= 0)
            {
                // For attacker 5, defender 9 and sector 9 this reads UserNotes[9]; a missing note
                // gives the placeholder without trying GetName.
                var node = AppModel.UserNotes[message.Body.BattleResult.SectorUserId];
                if (node != null)
                    return Localizer.Instance.Localize("tools-adviserReports-user_sector", node.SectorName);
                return "[sectorOwnerOrSectorName]";
            }
            else if ((result.SectorTypeId == MapObjectTypeId.RaidLocation &&
                      result.SectorUserId == result.DefenderUserId) || result.SectorUserId < 0)
            {
                return GetName(message, result.SectorUserId);
            }
            return Localizer.Instance.Localize("tools-adviserReports-user_sector",
                GetName(message, result.SectorUserId));
        }

        private static string GetAllianceAchievementName(Message message)
        {
            if (message.Body.AllianceAchievementTypeId.HasValue)
            {
                // The name comes from static alliance data; a missing id or unknown type gives the
                // placeholder.
                var type = StaticData.Current.AllianceData
                    .GetAchievementType(message.Body.AllianceAchievementTypeId.Value);
                if (type != null)
                    return type.TextName;
            }
            return "[allianceAchievement]";
        }

        private static string GetAllianceAchievementLevel(Message message)
        {
            return message.Body.AllianceAchievementLevel.ToString();
        }

        #endregion

        #region Messages

        public static string GetBattleResultTypeTitle(MilitaryReportItemContext.Result resultType)
        {
            // Any value other than Victory gets the defeat title.
            var key = resultType == MilitaryReportItemContext.Result.Victory
                ? "forms-battleResultForm-victoryTitle"
                : "forms-battleResultForm-defeatTitle";
            return Localizer.Instance.Localize(key);
        }

        /// <summary>
        /// Builds the text for an attacker who hit the sector's owner, or for a non-Defensive raid
        /// location. Only Occupation, Robbery and Intelligence are mapped; any other order leaves
        /// format null and throws below.
        /// </summary>
        private static string GetAttakerMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
        {
            string format = null;
            switch (order)
            {
                case TroopsOrderId.Occupation:
                    if (isAlly)
                        format = attackerWon
                            ? "tools-adviserReports-allyAttackerWonOccupation"
                            : "tools-adviserReports-allyAttackerLostOccupation";
                    else
                        format = attackerWon
                            ? "tools-adviserReports-attackerWonOccupation"
                            : "tools-adviserReports-attackerLostOccupation";
                    break;
                case TroopsOrderId.Robbery:
                    if (isAlly)
                        format = attackerWon
                            ? "tools-adviserReports-allyAttackerWonRobbery"
                            : "tools-adviserReports-allyAttackerLostRobbery";
                    else
                        format = attackerWon
                            ? "tools-adviserReports-attackerWonRobbery"
                            : "tools-adviserReports-attackerLostRobbery";
                    break;
                case TroopsOrderId.Intelligence:
                    if (isAlly)
                        format = attackerWon
                            ? "tools-adviserReports-allyAttackerWonIntelligence"
                            : "tools-adviserReports-allyAttackerLostIntelligence";
                    else
                        format = attackerWon
                            ? "tools-adviserReports-attackerWonIntelligence"
                            : "tools-adviserReports-attackerLostIntelligence";
                    break;
            }
            if (string.IsNullOrEmpty(format))
                throw new NullReferenceException("Empty localization key string");
            // The ally templates take the attacker's name as an extra first argument; the sector
            // prefix and owner fill the remaining slots in both variants.
            return isAlly
                ? Localizer.Instance.Localize(format, GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message))
                : Localizer.Instance.Localize(format, GetSectorPrefix(message), GetSectorOwnerName(message));
        }

        /// <summary>
        /// Builds the text for an attacker fighting an occupier on someone else's sector; all four
        /// orders are mapped and anything else throws. Ally variants name the attacker, the sector
        /// via GetSectorOwnerOrSectorName, and the occupier. Plain variants use the prefix, the
        /// owner and the occupier.
        /// </summary>
        private static string GetAttakerOcupantMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
        {
            switch (order)
            {
                case TroopsOrderId.Reinforcement:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                            ? "tools-adviserReports-allyAttackerOccupiedWonReinforcement"
                            : "tools-adviserReports-allyAttackerOccupiedLostReinforcement",
                            GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message));
                    // Won and lost use different argument lists here, since the lost text takes no
                    // sector prefix, so this order can't share one call the way the others do.
                    return attackerWon
                        ? Localizer.Instance.Localize("tools-adviserReports-attackerOccupiedWonReinforcement",
                            GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message))
                        : Localizer.Instance.Localize("tools-adviserReports-attackerOccupiedLostReinforcement",
                            GetSectorOwnerName(message), GetSectorOccupier(message));
                case TroopsOrderId.Occupation:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                            ? "tools-adviserReports-allyAttackerOccupiedWonOccupation"
                            : "tools-adviserReports-allyAttackerOccupiedLostOccupation",
                            GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message));
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-attackerOccupiedWonOccupation"
                        : "tools-adviserReports-attackerOccupiedLostOccupation",
                        GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));
                case TroopsOrderId.Robbery:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                            ? "tools-adviserReports-allyAttackerOccupiedWonRobbery"
                            : "tools-adviserReports-allyAttackerOccupiedLostRobbery",
                            GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message));
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-attackerOccupiedWonRobbery"
                        : "tools-adviserReports-attackerOccupiedLostRobbery",
                        GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));
                case TroopsOrderId.Intelligence:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                            ? "tools-adviserReports-allyAttackerOccupiedWonIntelligence"
                            : "tools-adviserReports-allyAttackerOccupiedLostIntelligence",
                            GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message));
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-attackerOccupiedWonIntelligence"
                        : "tools-adviserReports-attackerOccupiedLostIntelligence",
                        GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));
            }
            throw new InvalidOperationException("Unknown TroopsOrderId");
        }

        /// <summary>
        /// Builds the text for a defender who occupies a sector they don't own. Plain variants name
        /// the attacker and the sector; ally variants add the defender's name third.
        /// </summary>
        private static string GetDefenderMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
        {
            switch (order)
            {
                case TroopsOrderId.Reinforcement:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                            ? "tools-adviserReports-allyDefenderWonReinforcement"
                            : "tools-adviserReports-allyDefenderLostReinforcement",
                            GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message));
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-defenderWonReinforcement"
                        : "tools-adviserReports-defenderLostReinforcement",
                        GetAttackerName(message), GetSectorOwnerOrSectorName(message));
                case TroopsOrderId.Occupation:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                            ? "tools-adviserReports-allyDefenderWonOccupation"
                            : "tools-adviserReports-allyDefenderLostOccupation",
                            GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message));
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-defenderWonOccupation"
                        : "tools-adviserReports-defenderLostOccupation",
                        GetAttackerName(message), GetSectorOwnerOrSectorName(message));
                case TroopsOrderId.Robbery:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                            ? "tools-adviserReports-allyDefenderWonRobbery"
                            : "tools-adviserReports-allyDefenderLostRobbery",
                            GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message));
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-defenderWonRobbery"
                        : "tools-adviserReports-defenderLostRobbery",
                        GetAttackerName(message), GetSectorOwnerOrSectorName(message));
                case TroopsOrderId.Intelligence:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                            ? "tools-adviserReports-allyDefenderWonIntelligence"
                            : "tools-adviserReports-allyDefenderLostIntelligence",
                            GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message));
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-defenderWonIntelligence"
                        : "tools-adviserReports-defenderLostIntelligence",
                        GetAttackerName(message), GetSectorOwnerOrSectorName(message));
            }
            throw new InvalidOperationException("Unknown TroopsOrderId");
        }

        /// <summary>
        /// Builds the text for a defender in their own sector. Reinforcement is not mapped here, so
        /// that order reaches the exception at the end.
        /// </summary>
        private static string GetDefenderSectorMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
        {
            switch (order)
            {
                case TroopsOrderId.Occupation:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                            ? "tools-adviserReports-allyDefenderSectorWonOccupation"
                            : "tools-adviserReports-allyDefenderSectorLostOccupation",
                            GetAttackerName(message), GetDefenderName(message));
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-defenderSectorWonOccupation"
                        : "tools-adviserReports-defenderSectorLostOccupation",
                        GetAttackerName(message));
                case TroopsOrderId.Robbery:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                            ? "tools-adviserReports-allyDefenderSectorWonRobbery"
                            : "tools-adviserReports-allyDefenderSectorLostRobbery",
                            GetAttackerName(message), GetDefenderName(message));
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-defenderSectorWonRobbery"
                        : "tools-adviserReports-defenderSectorLostRobbery",
                        GetAttackerName(message));
                case TroopsOrderId.Intelligence:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                            ? "tools-adviserReports-allyDefenderSectorWonIntelligence"
                            : "tools-adviserReports-allyDefenderSectorLostIntelligence",
                            GetAttackerName(message), GetDefenderName(message));
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-defenderSectorWonIntelligence"
                        : "tools-adviserReports-defenderSectorLostIntelligence",
                        GetAttackerName(message));
            }
            throw new InvalidOperationException("Unknown TroopsOrderId");
        }

        /// <summary>
        /// Builds the text for a sector owner who isn't a fighter, naming the attacker and
        /// defender; ally variants put the sector owner's name between them.
        /// </summary>
        private static string GetSectorUserMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
        {
            switch (order)
            {
                case TroopsOrderId.Reinforcement:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                            ? "tools-adviserReports-allySectorWonReinforcement"
                            : "tools-adviserReports-allySectorLostReinforcement",
                            GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message));
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-sectorWonReinforcement"
                        : "tools-adviserReports-sectorLostReinforcement",
                        GetAttackerName(message), GetDefenderName(message));
                case TroopsOrderId.Occupation:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                            ? "tools-adviserReports-allySectorWonOccupation"
                            : "tools-adviserReports-allySectorLostOccupation",
                            GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message));
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-sectorWonOccupation"
                        : "tools-adviserReports-sectorLostOccupation",
                        GetAttackerName(message), GetDefenderName(message));
                case TroopsOrderId.Robbery:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                            ? "tools-adviserReports-allySectorWonRobbery"
                            : "tools-adviserReports-allySectorLostRobbery",
                            GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message));
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-sectorWonRobbery"
                        : "tools-adviserReports-sectorLostRobbery",
                        GetAttackerName(message), GetDefenderName(message));
                case TroopsOrderId.Intelligence:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                            ? "tools-adviserReports-allySectorWonIntelligence"
                            : "tools-adviserReports-allySectorLostIntelligence",
                            GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message));
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-sectorWonIntelligence"
                        : "tools-adviserReports-sectorLostIntelligence",
                        GetAttackerName(message), GetDefenderName(message));
            }
            throw new InvalidOperationException("Unknown TroopsOrderId");
        }

        /// <summary>
        /// Used for viewers who match no role and for Defensive raid locations. Every variant names
        /// the attacker, the sector prefix and the owner; the Reinforcement order is not mapped and
        /// throws.
        /// </summary>
        private static string GetReinforcementMessage(bool attackerWon, TroopsOrderId order, Message message)
        {
            switch (order)
            {
                case TroopsOrderId.Occupation:
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-reinforcementWonOccupation"
                        : "tools-adviserReports-reinforcementLostOccupation",
                        GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));
                case TroopsOrderId.Robbery:
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-reinforcementWonRobbery"
                        : "tools-adviserReports-reinforcementLostRobbery",
                        GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));
                case TroopsOrderId.Intelligence:
                    return Localizer.Instance.Localize(attackerWon
                        ? "tools-adviserReports-reinforcementWonIntelligence"
                        : "tools-adviserReports-reinforcementLostIntelligence",
                        GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));
            }
            throw new InvalidOperationException("Unknown TroopsOrderId");
        }

        #endregion
    }
}
