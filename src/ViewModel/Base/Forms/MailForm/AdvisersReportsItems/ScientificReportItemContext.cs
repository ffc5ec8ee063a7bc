/*
 * Turns a scientific or system report message into display state and handles its click and delete
 * actions. Set maps the message type onto the local Type values, stores a technology id or a raid
 * location where the message has one, flags one particular drawing part as the wizard target and
 * derives IsSimple from that. ShowDetails and Delete branch on the stored ReportType: technology
 * and drawing reports try to complete a client-side quest, and ShowDetails also opens the
 * technology info form for them. Raid location reports move the map to the location if it is still
 * open.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Forms.TechInfo;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Popups;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Raids.Data;

namespace Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
    public class ScientificReportItemContext : BaseReportContext
    {
        #region Consts

        /// <summary>
        /// Several message types share one value, for example the three teleport failure types all
        /// map to TeleportFailed.
        /// </summary>
        public enum Type
        {
            TechnologyResearched = 0,
            DrawingPartResearched,
            RaidLocationAdded,
            TeleportSuccess,
            TeleportFailed,
            DynamicMineTargetMineHasExpired,
            AllianceCity
        }

        #endregion

        #region Properties

        /// <summary>
        /// Is first quest for user
        /// </summary>
        public readonly BoolProperty WizardTarget = new BoolProperty();
        /// <summary>
        /// Simple report, without message-details
        /// </summary>
        public readonly BoolProperty IsSimple = new BoolProperty();
        /// <summary>
        /// Technology id for researched technologies or drawing
        /// </summary>
        public readonly IntProperty TechId = new IntProperty();
        /// <summary>
        /// Avatar for nice pin
        /// </summary>
        public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();

        #endregion

        /// <summary>
        /// Id of a location, if message has one
        /// </summary>
        private long _locationId;

        #region Interface methods

        public override void Set(Parameters value)
        {
            base.Set(value);
            if (value == null) return;

            var body = value.Message.Body;
            // True only for a drawing part message whose drawing part type id is 1176.
            WizardTarget.Set(body.TypeId == MessageTypeId.DrawingPartResearched &&
                             body.DrawingPart.TypeId == 1176);
            switch (body.TypeId)
            {
                case MessageTypeId.TechnologyResearched:
                    ReportType.Set((int)Type.TechnologyResearched);
                    // Without a technology id TechId keeps its earlier value.
                    if (body.TechnologyId != null) TechId.Set(body.TechnologyId.Value);
                    break;
                case MessageTypeId.DrawingPartResearched:
                    ReportType.Set((int)Type.DrawingPartResearched);
                    // For a drawing, TechId is the technology that static data returns for that
                    // drawing type.
                    TechId.Set(StaticData.GetTechnologyForDrawing(body.DrawingPart.TypeId).Id);
                    break;
                case MessageTypeId.RaidLocationAdded:
                    ReportType.Set((int)Type.RaidLocationAdded);
                    if (body.RaidLocationId.HasValue)
                    {
                        // The id is kept so ShowDetails can look the location up again at click
                        // time.
                        _locationId = body.RaidLocationId.Value;
                        RaidLocation location;
                        using (var user = AppModel.ReadUserOrUseCurrent()) location = user.Raids.Locations.FirstOrDefault(location1 => location1.Id == _locationId);
                        AvatarContext.Set(location);
                    }
                    break;
                case MessageTypeId.TeleportationSucceeded:
                    ReportType.Set((int)Type.TeleportSuccess);
                    break;
                case MessageTypeId.TeleportationFailed:
                case MessageTypeId.TeleportationTargetHasMoved:
                case MessageTypeId.TeleportationTargetIsInactive:
                    ReportType.Set((int)Type.TeleportFailed);
                    break;
                case MessageTypeId.AllianceCityUnitsMoveBack:
                case MessageTypeId.AllianceCityDeleted:
                    ReportType.Set((int)Type.AllianceCity);
                    break;
                case MessageTypeId.DynamicMineTargetMineCantBeAttacked:
                    ReportType.Set((int)Type.DynamicMineTargetMineHasExpired);
                    var notes = AdvisersReportHelper.GetNotes(value.Message);
                    AvatarContext.Set(notes.LocationNote);
                    break;
            }

            // Raid location reports and wizard target reports are not simple; every other type is.
            IsSimple.Set(body.TypeId != MessageTypeId.RaidLocationAdded && !WizardTarget);
        }

        /// <summary>
        /// Deleting a technology or drawing report tries the same quest completion as opening it.
        /// </summary>
        public override void Delete()
        {
            base.Delete();
            TryCompleteDrawingQuest();
        }

        #endregion

        #region UI handlers

        //"Details" in this meaning like: move by hyperlink, close, or save some other useful information
        public override void ShowDetails()
        {
            // The base call marks the report read before the branch runs.
            base.ShowDetails();
            switch (ReportType.Value)
            {
                case (int)Type.TechnologyResearched:
                case (int)Type.DrawingPartResearched:
                    // The quest completion is attempted before the technology info form opens for
                    // TechId.
                    using (var user = AppModel.ReadUser()) QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAdviser, 4);
                    AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(TechId.Value));
                    break;
                case (int)Type.DynamicMineTargetMineHasExpired:
                    break;
                case (int)Type.RaidLocationAdded:
                    if (IsSimple) break;
                    RaidLocation location;
                    // The location is read again at click time; if it is gone or closed, an alert
                    // is shown instead of the map.
                    using (var user = AppModel.ReadUserOrUseCurrent()) location = user.Raids.Locations.FirstOrDefault(location1 => location1.Id == _locationId);
                    if (location != null && !location.Closed)
                    {
                        AppViewModel.MainScene.OpenMap(location.MapPos, GlobalMapContext.GlobalMapStates.Normal);
                        // The map is opened first and then the current form is closed.
                        AppViewModel.Forms.Close();
                    }
                    else
                        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-reportItem-raidLocationIsClosedAlert"), DialogResult.Ok, true);
                    break;
            }
        }

        /// <summary>
        /// When user delete sci reports, he can complete quest
        /// </summary>
        private void TryCompleteDrawingQuest()
        {
            // Only technology and drawing reports try the quest; other types do nothing.
            switch (ReportType.Value)
            {
                case (int)Type.TechnologyResearched:
                case (int)Type.DrawingPartResearched:
                    using (var user = AppModel.ReadUserOrUseCurrent()) QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAdviser, 4);
                    break;
            }
        }

        #endregion
    }
}
