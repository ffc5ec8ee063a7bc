/*
 * Sorts a user's adviser mail into the category lists shown by the mail form, and builds the
 * display text of one message. Each report kind has an enum whose members line up, in order, with
 * a string array of localization keys for its filter labels. Each Get method takes one of those
 * enum values and narrows that adviser's reports to match. For scientific and military mail, an
 * active wizard step overrides the chosen filter. GetMessageText sends tournament messages to a
 * localized template filled with the user's point total, and returns the body text for all others.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;

namespace Assets.Model.Base.Common.Misc
{
    public static class MailHelper
    {
        /// <summary>
        /// The values are positional: All is 0, and each following member matches the entry at the
        /// same position in MilitaryFilters. Adding or reordering members must be mirrored in that
        /// array.
        /// </summary>
        public enum MilitaryReportsTypes
        {
            All = default(int),

            Robbery,

            Intelligence,

            Reinforcement,

            InSector,

            InLocation,

            InRaidLocation,

            InEmmiter,
        }

        /// <summary>
        /// Eight label keys, one for each MilitaryReportsTypes member, in declaration order.
        /// </summary>
        public static string[] MilitaryFilters =
        {
            "forms-mailForm-militaryFilter-all",
            "forms-mailForm-militaryFilter-robbery",
            "forms-mailForm-militaryFilter-intelligence",
            "forms-mailForm-militaryFilter-reinforcement",
            "forms-mailForm-militaryFilter-inSector",
            "forms-mailForm-militaryFilter-inLocation",
            "forms-mailForm-militaryFilter-inRaidLocation",
            "forms-mailForm-militaryFilter-inEmmiter"
        };

        public enum ScientificReportsTypes
        {
            All = default(int),

            Drawings,

            Technologies,

            RaidLocations,

            Teleports
        }

        /// <summary>
        /// Five keys in ScientificReportsTypes order; the first reuses the military "all" label
        /// key.
        /// </summary>
        public static string[] ScientificFilters =
        {
            "forms-mailForm-militaryFilter-all",
            "forms-mailForm-scientificFilter-drawings",
            "forms-mailForm-scientificFilter-technologies",
            "forms-mailForm-scientificFilter-raidLocations",
            "forms-mailForm-scientificFilter-teleports"
        };

        public enum SocialReportsTypes
        {
            All = default(int),

            Carvans,

            Alliance,
        }

        /// <summary>
        /// Three keys in SocialReportsTypes order, again starting with the shared "all" label key.
        /// </summary>
        public static string[] SocialFilters =
        {
            "forms-mailForm-militaryFilter-all",
            "forms-mailForm-socialFilter-caravan",
            "forms-mailForm-socialFilter-alliance"
        };

        /// <summary>
        /// The drawing part type id that the scientific-report wizard step filters for.
        /// </summary>
        private const int TargetTechId = 1176;

        public static IEnumerable<Message> GetScientificMessagesList(UserReadContext user, ScientificReportsTypes type)
        {
            // ToList takes one snapshot, and both the wizard branch and every switch case filter
            // it. The returned Where sequences stay lazy and run only when enumerated.
            var list = user.Messages.GetAdviserReports(AdviserTypeId.Scientific).ToList();
            // wizards
            if (WizardManager.Wizards.ScientificReportActive)
            {
                // While this wizard step is active, the requested type is ignored. Only reports
                // whose drawing part has TargetTechId are returned.
                return list.Where(r => r.Body != null && r.Body.DrawingPart != null && r.Body.DrawingPart.TypeId == TargetTechId);
            }

            // Each case drops reports with a null Body before reading its fields. All, or any
            // value outside the enum, falls to default and returns every scientific report.
            switch (type)
            {
                case ScientificReportsTypes.Drawings:
                    return list.Where(r => r.Body != null && r.Body.DrawingPart != null);
                case ScientificReportsTypes.Technologies:
                    return list.Where(r => r.Body != null && r.Body.TechnologyId != null);
                case MailHelper.ScientificReportsTypes.RaidLocations:
                    return list.Where(r => r.Body != null && r.Body.RaidLocationId != null);
                case MailHelper.ScientificReportsTypes.Teleports:
                    // Like the other cases, this filter skips reports with a null Body.
                    return list.Where(r => r.Body != null && (r.Body.TypeId == MessageTypeId.TeleportationFailed
                        || r.Body.TypeId == MessageTypeId.TeleportationSucceeded
                        || r.Body.TypeId == MessageTypeId.TeleportationTargetHasMoved
                        || r.Body.TypeId == MessageTypeId.TeleportationTargetIsInactive));
                default:
                    return list;
            }
        }

        public static IEnumerable<Message> GetSocialReports(UserReadContext user, SocialReportsTypes type)
        {
            switch (type)
            {
                case SocialReportsTypes.Carvans:
                    return user.Messages.GetAdviserReports(AdviserTypeId.Trade);
                case SocialReportsTypes.Alliance:
                    return user.Messages.GetAdviserReports(AdviserTypeId.Diplomatic);
                default:
                    // All, or any other value, passes Trade | Diplomatic, so one call fetches both
                    // the caravan and the alliance reports.
                    return user.Messages.GetAdviserReports(AdviserTypeId.Trade | AdviserTypeId.Diplomatic);
            }
        }

        public static IEnumerable<Message> GetMilitaryReports(UserReadContext user, MilitaryReportsTypes type)
        {
            // Unlike the scientific list, this sequence is filtered directly without first being
            // copied to a list.
            IEnumerable<Message> list = user.Messages.GetAdviserReports(AdviserTypeId.Military);

            // wizards
            if (WizardManager.Wizards.ReinforcementsActive)
            {
                // While the reinforcements wizard step is active, only troops-sent-back reports
                // are returned, whatever filter was chosen.
                return list.Where(r => r.Body != null && r.Body.TypeId == MessageTypeId.TroopsSentBack);
            }

            switch (type)
            {
                // Most cases sort a report by its battle result through AdvisersReportHelper.
                // Reinforcement instead matches either of the two reinforcement message types.
                case MailHelper.MilitaryReportsTypes.Robbery:
                    return list.Where(r => AdvisersReportHelper.IsRobbery(r.Body.BattleResult));
                case MailHelper.MilitaryReportsTypes.Intelligence:
                    return list.Where(r => AdvisersReportHelper.IsIntelligence(r.Body.BattleResult));
                case MailHelper.MilitaryReportsTypes.Reinforcement:
                    return list.Where(r => r.Body.TypeId == MessageTypeId.TroopsSentBack || r.Body.TypeId == MessageTypeId.ReinforcmentArrived);
                case MailHelper.MilitaryReportsTypes.InSector:
                    return list.Where(r => AdvisersReportHelper.IsUserSector(r.Body.BattleResult));
                case MailHelper.MilitaryReportsTypes.InLocation:
                    return list.Where(r => AdvisersReportHelper.IsMineLocation(r.Body.BattleResult));
                case MailHelper.MilitaryReportsTypes.InRaidLocation:
                    return list.Where(r => AdvisersReportHelper.IsRaidLocation(r.Body.BattleResult));
                case MailHelper.MilitaryReportsTypes.InEmmiter:
                    return list.Where(r => AdvisersReportHelper.IsTowerLocation(r.Body.BattleResult));
                default:
                    return list;
            }
        }

        public static bool ContainsReinforcementReport(UserReadContext user)
        {
            // True when at least one message is a reinforcement-arrived message whose UserIdFrom
            // is 0. It scans all messages, not just the military adviser reports.
            return user.Messages.Messages.FirstOrDefault(m => m.Body.TypeId == MessageTypeId.ReinforcmentArrived
                                                       && m.Body.UserIdFrom == 0) != null;
        }

        public static string GetMessageText(Message message)
        {
            // A null message or body gives an empty string rather than null, so callers can show
            // the result directly.
            if (message == null || message.Body == null) 
            {
                return string.Empty;
            }

            // Tournament info takes precedence, so the body's Text is not used for tournament
            // messages.
            if (message.Body.TournamentInfo != null)
            {
                return GetTournamentMessageText(message);
            }

            return message.Body.Text;
        }

        private static string GetTournamentMessageText(Message message)
        {
            // Repeats the caller's null checks, so this method also returns empty when its input
            // is incomplete.
            if (message == null || message.Body == null || message.Body.TournamentInfo == null) 
            {
                return string.Empty;
            }

            string messageTextId = string.Empty;
            TournamentMessageInfo messageInfo = message.Body.TournamentInfo;
            // The total is computed before the subtype is known and becomes the {0} argument of
            // whichever template is picked.
            long totalPoints = TournamentHelper.GetTotalCollectedUserPoints(messageInfo.UserPointsGathered);

            // Each known subtype picks a localization key. Any other subtype leaves the key empty,
            // and the method returns an empty string instead of formatting. For example, MaxAward
            // with a total of 1500 gives the localized total-success template with 1500 filled in.
            switch (messageInfo.MessageSubType)
            {
                case TournamentMessageSubType.MaxAward:
                    messageTextId = "tools-adviserReports-tournament-totalSuccess";
                    break;
                case TournamentMessageSubType.NotMaxAward:
                    messageTextId = "tools-adviserReports-tournament-partialSuccess";
                    break;
                case TournamentMessageSubType.WithoutAward:
                    messageTextId = "tools-adviserReports-tournament-noReward";
                    break;
            }

            return messageTextId != string.Empty
                ? string.Format(Localizer.Instance.Localize(messageTextId), totalPoints)
                : string.Empty;
        }
    }
}
