/*
 * Builds the mail form's report filter tables and the newest-first report lists for the military,
 * scientific and social (trade plus diplomatic) advisers, and turns single messages into display
 * text. Each filter table maps an enum value cast to int to a localization key. The military and
 * scientific tables are built on first access, and optional entries are added only for features
 * enabled in the app settings at that moment. Report lists are deferred LINQ queries over the
 * user's message repository: sorted by body time descending, optionally filtered, then wrapped
 * with the caller's day format. GetMessageText picks a private builder by message content, and the
 * builders fill localized templates with names looked up in user and alliance notes.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.Messages;
using Assets.Model.Gameplay.Messages;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Gameplay.Users;
using Assets.Model.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Forms.MailForm;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using Assets.Model.Base.Gameplay.Alliances.Cities.Data;
using Assets.Model.Gameplay.Alliances.Notes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class MailHelper
    {
        /// <summary>
        /// Cached military table; stays null until MilitaryFilters is first read, and this class
        /// never resets it afterwards.
        /// </summary>
        private static SortedDictionary<int, string> _militaryFilters;
        /// <summary>
        /// Cached scientific table, filled lazily by ScientificFilters in the same way as the
        /// military cache.
        /// </summary>
        private static SortedDictionary<int, string> _scientificFilters;

        /// <summary>
        /// Position in this array lines up with SocialReportsTypes: index 0 is All, 1 is Carvans
        /// and 2 is Alliance. The All entry reuses the military "all" key.
        /// </summary>
        public static readonly string[] SocialFilters =
        {
            "forms-mailForm-militaryFilter-all",
            "forms-mailForm-socialFilter-caravan",
            "forms-mailForm-socialFilter-alliance"
        };

        public static SortedDictionary<int, string> MilitaryFilters
        {
            // The feature flags are read only when the table is first built. If settings change
            // later, the cached table keeps the entries chosen on that first read.
            get { return _militaryFilters ?? (_militaryFilters = GetMilitaryFilters()); }
        }

        public static SortedDictionary<int, string> ScientificFilters
        {
            get { return _scientificFilters ?? (_scientificFilters = GetScientificFilters()); }
        }

        /// <summary>
        /// SortedDictionary keeps keys in ascending order, so optional entries fall into place
        /// among the fixed ones. For example, with only resource mines enabled the order is 0, 1,
        /// 2, 3, 4, 5, 6, 7. Add throws on a duplicate key, and here each key is added at most
        /// once.
        /// </summary>
        private static SortedDictionary<int, string> GetMilitaryFilters()
        {
            var mailFilters = new SortedDictionary<int, string>
            {
                {(int) MilitaryReportsTypes.All, "forms-mailForm-militaryFilter-all"},
                {(int) MilitaryReportsTypes.Robbery, "forms-mailForm-militaryFilter-robbery"},
                {(int) MilitaryReportsTypes.Intelligence, "forms-mailForm-militaryFilter-intelligence"},
                {(int) MilitaryReportsTypes.Reinforcement, "forms-mailForm-militaryFilter-reinforcement"},
                {(int) MilitaryReportsTypes.InSector, "forms-mailForm-militaryFilter-inSector"},
                {(int) MilitaryReportsTypes.InRaidLocation, "forms-mailForm-militaryFilter-inRaidLocation"},
                {(int) MilitaryReportsTypes.InEmmiter, "forms-mailForm-militaryFilter-inEmmiter"}
            };

            // InLocation (5) is added only when resource mines are enabled, so in that case the
            // filter list shows it between InSector and InRaidLocation.
            if (AppModel.Settings.Features.ResourceMinesEnabled)
                mailFilters.Add((int)MilitaryReportsTypes.InLocation, "forms-mailForm-militaryFilter-inLocation");

            // The dynamic mine and alliance city entries reuse the scientific filter keys, so both
            // tabs show the same caption for them.
            if (AppModel.Settings.Features.DynamicMines.Enabled)
                mailFilters.Add((int)MilitaryReportsTypes.DynamicMines, "forms-mailForm-scientificFilter-dynamicMine");

            if (AppModel.Settings.Features.AllianceCitiesEnabled)
                mailFilters.Add((int)MilitaryReportsTypes.AllianceCity, "forms-mailForm-scientificFilter-allianceCity");

            return mailFilters;
        }

        /// <summary>
        /// The optional entries here (5 and 6) are higher than every fixed key, so they always sort
        /// after Teleports.
        /// </summary>
        private static SortedDictionary<int, string> GetScientificFilters()
        {
            var mailFilters = new SortedDictionary<int, string>
            {
                {(int) ScientificReportsTypes.All, "forms-mailForm-militaryFilter-all"},
                {(int) ScientificReportsTypes.Drawings, "forms-mailForm-scientificFilter-drawings"},
                {(int) ScientificReportsTypes.Technologies, "forms-mailForm-scientificFilter-technologies"},
                {(int) ScientificReportsTypes.RaidLocations, "forms-mailForm-scientificFilter-raidLocations"},
                {(int) ScientificReportsTypes.Teleports, "forms-mailForm-scientificFilter-teleports"},
            };

            if (AppModel.Settings.Features.DynamicMines.Enabled)
                mailFilters.Add((int)ScientificReportsTypes.DynamicMines, "forms-mailForm-scientificFilter-dynamicMine");

            if (AppModel.Settings.Features.AllianceCitiesEnabled)
            {
                mailFilters.Add((int) ScientificReportsTypes.AllianceCity, "forms-mailForm-scientificFilter-allianceCity");
            }

            return mailFilters;
        }

        /// <summary>
        /// Takes every scientific adviser report, newest first, and narrows it by type. The query
        /// is deferred, so it reads the repository when the caller enumerates it, not when the
        /// method is called. Unknown values and All fall through to the unfiltered list.
        /// </summary>
        public static IEnumerable<BaseReportContext.Parameters> GetScientificMessagesList(UserReadContext user, ScientificReportsTypes type, string dayFormat = null)
        {
            var reports = user.Messages.Repository.GetReports(AdviserTypeId.Scientific).OrderByDescending(m => m.Body.Time);

            switch (type)
            {
                // Drawings, Technologies and RaidLocations select a report by a non-null body
                // field rather than by message type id.
                case ScientificReportsTypes.Drawings:
                    return reports.Where(r => r.Body != null && r.Body.DrawingPart != null)
                                  .Select(r => new BaseReportContext.Parameters {Message = r, DayFormat = dayFormat});

                case ScientificReportsTypes.Technologies:
                    return reports.Where(r => r.Body != null && r.Body.TechnologyId != null)
                                  .Select(r => new BaseReportContext.Parameters {Message = r, DayFormat = dayFormat});

                case ScientificReportsTypes.RaidLocations:
                    return reports.Where(r => r.Body != null && r.Body.RaidLocationId != null)
                                  .Select(r => new BaseReportContext.Parameters {Message = r, DayFormat = dayFormat});


                // A report counts as a teleport report when its type is any of the four
                // teleportation outcomes.
                case ScientificReportsTypes.Teleports:
                    return reports.Where(r =>
                                         r.Body.TypeId == MessageTypeId.TeleportationFailed ||
                                         r.Body.TypeId == MessageTypeId.TeleportationSucceeded ||
                                         r.Body.TypeId == MessageTypeId.TeleportationTargetHasMoved ||
                                         r.Body.TypeId == MessageTypeId.TeleportationTargetIsInactive)
                                  .Select(r => new BaseReportContext.Parameters {Message = r, DayFormat = dayFormat});

                // Matches a single message type: a dynamic mine whose target mine can't be
                // attacked.
                case ScientificReportsTypes.DynamicMines:
                    return reports.Where(r => r.Body.TypeId == MessageTypeId.DynamicMineTargetMineCantBeAttacked)
                                  .Select(r =>
                                          new BaseReportContext.Parameters {Message = r, DayFormat = dayFormat});

                // Alliance city reports are the units-moved-back and city-deleted messages.
                case ScientificReportsTypes.AllianceCity:
                    return reports.Where(r => r.Body.TypeId == MessageTypeId.AllianceCityUnitsMoveBack
                                              || r.Body.TypeId == MessageTypeId.AllianceCityDeleted)
                                  .Select(r => new BaseReportContext.Parameters { Message = r, DayFormat = dayFormat });

                default:
                    return reports.Select(r => new BaseReportContext.Parameters { Message = r, DayFormat = dayFormat });
            }
        }

        /// <summary>
        /// Each branch queries the repository on its own and sorts by body time descending. Carvans
        /// uses trade reports, Alliance uses diplomatic reports, and All passes both adviser ids so
        /// the two kinds appear merged in one time-ordered list.
        /// </summary>
        public static IEnumerable<BaseReportContext.Parameters> GetSocialReports(UserReadContext user,
                                                                                 SocialReportsTypes type,
                                                                                 string dayFormat = null)
        {
            switch (type)
            {
                case SocialReportsTypes.Carvans:
                    return user.Messages.Repository.GetReports(AdviserTypeId.Trade)
                               .OrderByDescending(m => m.Body.Time)
                               .Select(r => new BaseReportContext.Parameters {Message = r, DayFormat = dayFormat});

                case SocialReportsTypes.Alliance:
                    return user.Messages.Repository.GetReports(AdviserTypeId.Diplomatic)
                               .OrderByDescending(m => m.Body.Time)
                               .Select(r => new BaseReportContext.Parameters {Message = r, DayFormat = dayFormat});

                default:
                    return
                            user.Messages.Repository.GetReports(AdviserTypeId.Diplomatic, AdviserTypeId.Trade)
                                .OrderByDescending(m => m.Body.Time)
                                .Select(r => new BaseReportContext.Parameters {Message = r, DayFormat = dayFormat});
            }
        }

        /// <summary>
        /// Takes every military adviser report, newest first, and narrows it by type. Most filters
        /// hand the battle result to an AdvisersReportHelper predicate. Reinforcement instead
        /// matches on message type id and is the only case that sets Index.
        /// </summary>
        public static IEnumerable<BaseReportContext.Parameters> GetMilitaryReports(UserReadContext user,
                                                                                   MilitaryReportsTypes type,
                                                                                   string dayFormat = null)
        {
            var reports = user.Messages.Repository.GetReports(AdviserTypeId.Military).OrderByDescending(m => m.Body.Time);

            switch (type)
            {
                case MilitaryReportsTypes.Robbery:
                    return reports.Where(r => AdvisersReportHelper.IsRobbery(r.Body.BattleResult))
                                  .Select(r => new BaseReportContext.Parameters {Message = r, DayFormat = dayFormat});

                case MilitaryReportsTypes.Intelligence:
                    return reports.Where(r => AdvisersReportHelper.IsIntelligence(r.Body.BattleResult))
                                  .Select(r => new BaseReportContext.Parameters {Message = r, DayFormat = dayFormat});

                case MilitaryReportsTypes.Reinforcement:
                    // A reinforcement report is either troops being sent back or a reinforcement
                    // arriving.
                    return
                            reports.Where(
                                          r =>
                                          r.Body.TypeId == MessageTypeId.TroopsSentBack ||
                                          r.Body.TypeId == MessageTypeId.ReinforcmentArrived)
                                   .Select(
                                           (r, index) => new BaseReportContext.Parameters
                                           {
                                               Index = index,
                                               Message = r,
                                               DayFormat = dayFormat
                                           });

                case MilitaryReportsTypes.InSector:
                    return reports.Where(r => AdvisersReportHelper.IsUserSector(r.Body.BattleResult))
                                  .Select(r => new BaseReportContext.Parameters {Message = r, DayFormat = dayFormat});

                case MilitaryReportsTypes.InLocation:
                    return reports.Where(r => AdvisersReportHelper.IsMineLocation(r.Body.BattleResult))
                                  .Select(r => new BaseReportContext.Parameters {Message = r, DayFormat = dayFormat});

                case MilitaryReportsTypes.InRaidLocation:
                    return reports.Where(r => AdvisersReportHelper.IsRaidLocation(r.Body.BattleResult))
                                  .Select(r => new BaseReportContext.Parameters {Message = r, DayFormat = dayFormat});

                case MilitaryReportsTypes.InEmmiter:
                    return reports.Where(r => AdvisersReportHelper.IsTowerLocation(r.Body.BattleResult))
                                  .Select(r => new BaseReportContext.Parameters {Message = r, DayFormat = dayFormat});

                case MilitaryReportsTypes.DynamicMines:
                    return reports.Where(r => AdvisersReportHelper.IsDynamicMineLocation(r.Body.BattleResult))
                                  .Select(r => new BaseReportContext.Parameters { Message = r, DayFormat = dayFormat});


                case MilitaryReportsTypes.AllianceCity:
                    return reports.Where(r => AdvisersReportHelper.IsClanCity(r.Body.BattleResult))
                                  .Select(r => new BaseReportContext.Parameters { Message = r, DayFormat = dayFormat });

                // All, and any value without its own case, returns every military report.
                default:
                    return reports.Select(r => new BaseReportContext.Parameters {Message = r, DayFormat = dayFormat});
            }
        }

        /// <summary>
        /// Returns true when any message is a reinforcement arrival whose UserIdFrom is zero. Using
        /// FirstOrDefault and a null check gives the same answer as Any.
        /// </summary>
        public static bool ContainsReinforcementReport(UserReadContext user)
        {
            var res =
                    user.Messages.Repository.Messages.FirstOrDefault(
                                                                     m =>
                                                                     m.Body.TypeId ==
                                                                     MessageTypeId.ReinforcmentArrived &&
                                                                     m.Body.UserIdFrom == 0);
            return res != null;
        }

        /// <summary>
        /// Returns true when any message is a drawing-part arrival whose drawing part has the fixed
        /// type id written below.
        /// </summary>
        public static bool ContainsFirstScrollReport(UserReadContext user)
        {
            var res =
                    user.Messages.Repository.Messages.FirstOrDefault(
                                                                     m =>
                                                                     m.Body.TypeId == MessageTypeId.DrawingPartArrived &&
                                                                     m.Body.DrawingPart.TypeId == 1176);
            return res != null;
        }

        /// <summary>
        /// Matches a battle result whose attacker id is the negated current user id. For example,
        /// for user 42 it matches attacker id -42.
        /// </summary>
        public static bool ContainsFirstBattleReport(UserReadContext user)
        {
            var res =
                    user.Messages.Repository.Messages.FirstOrDefault(
                                                                     m =>
                                                                     m.Body.TypeId == MessageTypeId.BattleResult &&
                                                                     m.Body.BattleResult.AttackerUserId ==
                                                                     (-1*AppModel.UserId));
            return res != null;
        }

        /// <summary>
        /// The checks run in a fixed order, and the first match wins. Tournament info comes before
        /// every type id check, and a ban reason comes before the plain text. So a message carrying
        /// both tournament info and a ban reason shows the tournament text. A null message or body
        /// gives an empty string, as does a null Text at the end.
        /// </summary>
        public static string GetMessageText(Message message)
        {
            if (message == null || message.Body == null)
                return string.Empty;

            if (message.Body.TournamentInfo != null)
            {
                return GetTournamentMessageText(message);
            }
            if (message.Body.TypeId == MessageTypeId.AllianceAcceptedHelpMessage)
            {
                return GetAllianceAcceptedHelpMessageText(message);
            }
            if (message.Body.TypeId == MessageTypeId.AllianceCityBuyResourcesResult)
            {
                return GetAllianceCityBuyResourcesMessageText(message);
            }
            if (message.Body.TypeId == MessageTypeId.AllianceCityUpgradeStart)
            {
                return GetAllianceCityUpgradeStartMessageText(message);
            }
            if (message.Body.TypeId == MessageTypeId.AllianceCityTechnologyUpgradeStart)
            {
                return GetAllianceCityTechnologyUpgradeStartMessageText(message);
            }
            if (!string.IsNullOrEmpty(message.Body.BanReason))
            {
                return message.Body.BanReason;
            }

            return message.Body.Text ?? string.Empty;
        }

        /// <summary>
        /// Drops blacklisted users and the user's own dialog. Sorting descending on a bool puts
        /// dialogs with unread messages first. Within each group, dialogs sort by last message
        /// time, newest first. A dialog with no messages uses default(DateTime), the earliest
        /// possible value, so it sorts last in its group.
        /// </summary>
        public static IEnumerable<MessageDialog> GetDialogs(UserReadContext user)
        {
            var blackList = user.Messages.BlackList;
            return user.Messages.Repository.Dialogs.Where(d => !blackList.Contains(d.UserId) && d.UserId != user.Id)
                       .OrderByDescending(d => d.UnreadCount > 0)
                       .ThenByDescending(d => { var lastMessage = d.Messages.LastOrDefault(); return lastMessage == null ? default(DateTime) : lastMessage.Body.Time; });
        }

        /// <summary>
        /// Chooses a localization key and a points total from either the user branch or the
        /// alliance branch, then formats the template as {0} tournament name, {1} gathered points
        /// and {2} alliance points.
        /// </summary>
        private static string GetTournamentMessageText(Message message)
        {
            if (message == null || message.Body == null || message.Body.TournamentInfo == null)
                return string.Empty;

            string res = string.Empty;
            var messageInfo = message.Body.TournamentInfo;
            long gathered;
            // The user branch is taken only when neither alliance bonus flag is set. If either
            // flag is set, the alliance branch is used.
            if (!messageInfo.HasAlliancePointsBonus && !messageInfo.HasAllianceRatingBonus)
            {
                // User
                switch (messageInfo.UserMessageSubType)
                {
                    case TournamentUserMessageSubType.MaxAward:
                        res = "tools-adviserReports-tournament-totalSuccess";
                        break;
                    case TournamentUserMessageSubType.NotMaxAward:
                        res = "tools-adviserReports-tournament-partialSuccess";
                        break;
                    case TournamentUserMessageSubType.WithoutAward:
                        res = "tools-adviserReports-tournament-noReward";
                        break;
                }

                // User points are summed by TournamentHelper rather than read as one stored value.
                gathered = TournamentHelper.GetTotalCollectedUserPoints(messageInfo.UserPointsGathered);
            }
            else
            {
                // Alliance
                switch (messageInfo.AllianceMessageSubType)
                {
                    case TournamentAllianceMessageSubType.MaxAward:
                        res = "tools-adviserReports-tournament-alliance-totalSuccess";
                        break;
                    case TournamentAllianceMessageSubType.NotMaxAward:
                        res = "tools-adviserReports-tournament-alliance-partialSuccess";
                        break;
                    case TournamentAllianceMessageSubType.WithoutAward:
                        res = "tools-adviserReports-tournament-alliance-noReward";
                        break;
                }

                var start = messageInfo.TournamentStartDate;
                var end = messageInfo.TournamentEndDate;
                // The midpoint is start plus half the duration. For example, a 10-hour tournament
                // has its midpoint 5 hours after the start.
                var middle = start.AddMilliseconds((end - start).TotalMilliseconds / 2);
                // A trial finish later than the midpoint replaces the subtype key chosen above,
                // whatever it was. A null date leaves the key unchanged.
                if (messageInfo.TrialFinishExpectedDate != null &&
                    messageInfo.TrialFinishExpectedDate > middle)
                {
                    // User joined the alliance after the middle of tournament
                    res = "tools-adviserReports-tournament-alliance-joinedAllianceAfterTournamentsMiddle";
                }

                gathered = messageInfo.AllianceUserPointsGathered;
            }


            // A subtype that matches no case leaves res empty. Then nothing is localized and the
            // method returns an empty string.
            string template = !string.IsNullOrEmpty(res)
                                        ? Localizer.Instance.Localize(res)
                                        : default(string);

            return string.IsNullOrEmpty(template)
                           ? string.Empty
                           : string.Format(template,
                                           messageInfo.Name,
                                           gathered,
                                           messageInfo.AlliancePointsGathered);
        }

        /// <summary>
        /// The message Text itself is the format string: {0} is the alliance name and {1} is the
        /// owner's sector name. The result is empty when the text, the alliance id, the alliance
        /// note or the owner note is missing. GetMessageText has already checked that Body is not
        /// null.
        /// </summary>
        private static string GetAllianceAcceptedHelpMessageText(Message message)
        {
            if (message.Body.Text == null || message.Body.AllianceId == null)
                return string.Empty;

            // Value is safe to read here because AllianceId was checked for null just above.
            var allianceNote = AppModel.AllianceNotes[message.Body.AllianceId.Value];
            if(allianceNote == null)
                return string.Empty;

            var ownerNote = AppModel.UserNotes[allianceNote.OwnerUserId];
            if(ownerNote == null)
                return string.Empty;

            return string.Format(message.Body.Text, allianceNote.Name, ownerNote.SectorName);
        }

        /// <summary>
        /// UserInitiator zero counts as no initiator. Cash is checked before tech points, so when
        /// both are positive only the cash text is shown. When neither is positive the result is
        /// empty.
        /// </summary>
        private static string GetAllianceCityBuyResourcesMessageText(Message message)
        {
            if (message.Body == null ||
                message.Body.AllianceCityMessageInfo == null ||
                message.Body.AllianceCityMessageInfo.AllianceResources == null ||
                message.Body.AllianceCityMessageInfo.UserInitiator == 0L) return string.Empty;
            var messageInfo = message.Body.AllianceCityMessageInfo;

            // The initiator's note supplies the sector name used as the first template argument.
            var userInitiator = Assets.Model.AppModel.UserNotes[messageInfo.UserInitiator];
            if (userInitiator == null) return string.Empty;

            if (messageInfo.AllianceResources.Cash > 0)
                return Localizer.Instance.Localize("tools-adviserReports-allianceCityBuyResources-cash",
                    userInitiator.SectorName, messageInfo.AllianceResources.Cash);

            if (messageInfo.AllianceResources.TechPoints > 0)
                return Localizer.Instance.Localize("tools-adviserReports-allianceCityBuyResources-techPoints",
                    userInitiator.SectorName, messageInfo.AllianceResources.TechPoints);

            return string.Empty;
        }

        /// <summary>
        /// Fills the upgrade-start template with the initiator's sector name and the city level.
        /// The result is empty when the info is missing, the initiator is zero or the initiator's
        /// note is not found.
        /// </summary>
        private static string GetAllianceCityUpgradeStartMessageText(Message message)
        {
            if (message.Body == null ||
                message.Body.AllianceCityMessageInfo == null ||
                message.Body.AllianceCityMessageInfo.UserInitiator == 0L) return string.Empty;

            var userInitiator = AppModel.UserNotes[message.Body.AllianceCityMessageInfo.UserInitiator];
            if (userInitiator == null) return string.Empty;

            return Localizer.Instance.Localize("tools-adviserReports-allianceCityUpgradeStart",
                userInitiator.SectorName,
                message.Body.AllianceCityMessageInfo.CityLevel);
        }

        /// <summary>
        /// Resolves the technology id through the static alliance city data and uses its localized
        /// name. The result is empty when the initiator is missing or unknown, or the technology
        /// type is not found.
        /// </summary>
        private static string GetAllianceCityTechnologyUpgradeStartMessageText(Message message)
        {
            if (message.Body == null ||
                message.Body.AllianceCityMessageInfo == null ||
                message.Body.AllianceCityMessageInfo.UserInitiator == 0L) return string.Empty;

            var userInitiator = AppModel.UserNotes[message.Body.AllianceCityMessageInfo.UserInitiator];
            if (userInitiator == null) return string.Empty;

            var technologyId = message.Body.AllianceCityMessageInfo.TechnologyId;
            var technologyType = StaticData.Current.AllianceCityData.GetTechnologyType(technologyId);
            if (technologyType == null) return string.Empty;

            return Localizer.Instance.Localize("tools-adviserReports-allianceCityTechnologyUpgradeStart",
                userInitiator.SectorName,
                technologyType.Name.Value);
        }

        /// <summary>
        /// Cast to int, these values are the keys of MilitaryFilters. The explicit numbers fix
        /// where each filter sits in the sorted table.
        /// </summary>
        public enum MilitaryReportsTypes
        {
            All = 0,
            Robbery = 1,
            Intelligence = 2,
            Reinforcement = 3,
            InSector = 4,
            InLocation = 5,
            InRaidLocation = 6,
            InEmmiter = 7,
            DynamicMines = 8,
            AllianceCity = 9
        }

        /// <summary>
        /// Cast to int, these values are the keys of ScientificFilters, in the same way as the
        /// military values.
        /// </summary>
        public enum ScientificReportsTypes
        {
            All = 0,
            Drawings = 1,
            Technologies = 2,
            RaidLocations = 3,
            Teleports = 4,
            DynamicMines = 5,
            AllianceCity = 6,
        }

        /// <summary>
        /// Implicit values 0, 1 and 2 match the indexes of the SocialFilters array.
        /// </summary>
        public enum SocialReportsTypes
        {
            All = 0,
            Carvans,
            Alliance,
        }
    }
}
