/*
 * Selects adviser reports for the mail form's military, scientific and social tabs, narrowing each
 * tab's messages by its filter enum. It also checks for one kind of reinforcement message. Each
 * filter key array lists its localization keys in the same order as the members of the matching
 * enum. Filtering uses LINQ Where, which is deferred, so the predicates run only when the caller
 * enumerates the returned sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Messages.Data;
using Assets.ViewModel;
using JetBrains.Annotations;

using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
namespace Assets.Model.Common.Misc
{
    public static class MailHelper
    {
        /// <summary>
        /// Eight keys in the same order as the eight MilitaryReportsTypes members, so array index i
        /// and enum value i line up; keep both in step when adding a filter.
        /// </summary>
        public static string[] MilitaryFilters = new[] {
                                                      "forms-mailForm-militaryFilter-all",
                                                      "forms-mailForm-militaryFilter-robbery",
                                                      "forms-mailForm-militaryFilter-intelligence",
                                                      "forms-mailForm-militaryFilter-reinforcement",
                                                      "forms-mailForm-militaryFilter-inSector",
                                                      "forms-mailForm-militaryFilter-inLocation",
                                                      "forms-mailForm-militaryFilter-inRaidLocation",
                                                      "forms-mailForm-militaryFilter-inEmmiter",
                                                  };

        /// <summary>
        /// Four keys in ScientificReportsTypes order; the first entry reuses the military "all"
        /// key.
        /// </summary>
        public static string[] ScientificFilters = new[] {
                                                       "forms-mailForm-militaryFilter-all",
                                                       "forms-mailForm-scientificFilter-drawings",
                                                       "forms-mailForm-scientificFilter-technologies",
                                                       "forms-mailForm-scientificFilter-raidLocations",
                                                   };

        /// <summary>
        /// Three keys in SocialReportsTypes order, again starting with the shared "all" key.
        /// </summary>
        public static string[] SocialFilters = new[] {
                                                       "forms-mailForm-militaryFilter-all",
                                                       "forms-mailForm-socialFilter-caravan",
                                                       "forms-mailForm-socialFilter-alliance",
                                                   };

        /// <summary>
        /// Drawing type id that a scientific report must carry to be returned while the scientific
        /// report wizard is active.
        /// </summary>
        private const int TargetTechId = 1176;

        public enum ScientificReportsTypes
        {
            All,
            Drawings,
            Technologies,
            RaidLocations,
        }

        public enum SocialReportsTypes
        {
            All,
            Carvans,
            Alliance,
        }

        public enum MilitaryReportsTypes
        {
            All,
            Robbery,
            Intelligence,
            Reinforcement,
            InSector,
            InLocation,
            InRaidLocation,
            InEmmiter,
        }

        /// <summary>
        /// Copies the scientific adviser reports into a list once, then returns a deferred filter
        /// over that list. All, or any value the switch does not match, returns the whole list.
        /// </summary>
        public static IEnumerable<Message> GetScientificMessagesList([NotNull] UserReadContext user, ScientificReportsTypes type)
        {
            var allMessages = user.Messages.GetAdviserReports(AdviserTypeId.Scientific).ToList();

            // While the wizard is active, the requested filter type is ignored and only drawing
            // reports whose part type is TargetTechId are returned.
            if (AppViewModel.MainScene.Context.Wizard.Utils.ScientificReportWizardActive)
            {
                return allMessages.Where(r => r.Body != null && r.Body.DrawingPart != null && r.Body.DrawingPart.TypeId == TargetTechId);
            }

            switch (type)
            {
                // Each case checks Body for null before reading its parts, so reports without a
                // body are left out of every filtered view but still appear under All.
                case ScientificReportsTypes.Drawings: return allMessages.Where(r => r.Body != null && r.Body.DrawingPart != null);
                case ScientificReportsTypes.Technologies: return allMessages.Where(r => r.Body != null && r.Body.TechnologyId != null);
                case ScientificReportsTypes.RaidLocations: return allMessages.Where(r => r.Body != null && r.Body.RaidLocationId != null);
            }

            return allMessages;
        }

        /// <summary>
        /// Caravans map to trade reports and Alliance to diplomatic reports. All, or any unmatched
        /// value, asks for both by passing the two adviser ids combined with a bitwise OR.
        /// </summary>
        public static IEnumerable<Message> GetSocialReports([NotNull] UserReadContext user, SocialReportsTypes type)
        {
            switch (type)
            {
                case SocialReportsTypes.Carvans: return user.Messages.GetAdviserReports(AdviserTypeId.Trade);
                case SocialReportsTypes.Alliance: return user.Messages.GetAdviserReports(AdviserTypeId.Diplomatic);
            }

            return user.Messages.GetAdviserReports(AdviserTypeId.Diplomatic | AdviserTypeId.Trade);
        }

        /// <summary>
        /// Filters military reports by passing each report's battle result to AdvisersReportHelper.
        /// Reinforcement is the exception: it matches on the message type, either troops sent back
        /// or reinforcement arrived. All returns every military report unfiltered.
        /// </summary>
        public static IEnumerable<Message> GetMilitaryReports([NotNull] UserReadContext user, MilitaryReportsTypes type)
        {
            var allMessages = user.Messages.GetAdviserReports(AdviserTypeId.Military);

            switch (type)
            {
                case MilitaryReportsTypes.Robbery: return allMessages.Where(r => AdvisersReportHelper.IsRobbery(r.Body.BattleResult));
                case MilitaryReportsTypes.Intelligence: return allMessages.Where(r => AdvisersReportHelper.IsIntelligence(r.Body.BattleResult));
                case MilitaryReportsTypes.Reinforcement: return allMessages.Where(r => r.Body.TypeId == MessageTypeId.TroopsSentBack || r.Body.TypeId == MessageTypeId.ReinforcmentArrived);
                case MilitaryReportsTypes.InSector: return allMessages.Where(r => AdvisersReportHelper.IsUserSector(r.Body.BattleResult));
                case MilitaryReportsTypes.InLocation: return allMessages.Where(r => AdvisersReportHelper.IsMineLocation(r.Body.BattleResult));
                case MilitaryReportsTypes.InRaidLocation: return allMessages.Where(r => AdvisersReportHelper.IsRaidLocation(r.Body.BattleResult));
                case MilitaryReportsTypes.InEmmiter: return allMessages.Where(r => AdvisersReportHelper.IsTowerLocation(r.Body.BattleResult));
            }

            return allMessages;
        }

        public static bool ContainsReinforcementReport(UserReadContext user)
        {
            // Scans every message, not only adviser reports. Returns true as soon as one
            // reinforcement-arrived message has a sender id equal to 0; messages with no sender id
            // do not match.
            return user.Messages.Messages.FirstOrDefault(m => m.Body.TypeId == MessageTypeId.ReinforcmentArrived
                                                              && m.Body.UserIdFrom != null
                                                              && m.Body.UserIdFrom == 0) != null;
        }
    }
}
