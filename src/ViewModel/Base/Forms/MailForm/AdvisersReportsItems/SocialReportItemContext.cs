/*
 * Turns a social message, an alliance event or an arrival of resources, into display state and
 * routes clicks on it. Set maps the message type to the local Type values, stores the alliance id,
 * fills the achievement or resources where present, and takes the avatar from the first non-null
 * note, remembering a map position only for location notes. ShowDetails picks between the embassy
 * alliance list, the embassy alliance info tab and another alliance's description based on the
 * user's membership. OnLocationImageClick opens the map at the remembered position, for resource
 * reports only.
 */
using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Gameplay.Map;
using Assets.Model.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy;
using Assets.ViewModel.Forms.Embassy.EmbassyItems;
using Assets.ViewModel.Forms.AllianceDescription;

namespace Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
    public class SocialReportItemContext : BaseReportContext
    {
        #region Consts

        public enum Type
        {
            ResourcesArrived = 0,
            AllianceAccepted,
            AllianceDeclined,
            AllianceAchievementCompleted,
            AllianceRemoved,
            AllianceRankChanged
        }

        #endregion

        #region Properties

        public readonly AchieveItemContext AllianceAchievement = new AchieveItemContext();
        public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();
        public readonly ResourcesContext Resources = new ResourcesContext();

        /// <summary>
        /// Could be null, if report has no alliance id
        /// </summary>
        private long? _allianceId;

        /// <summary>
        /// Set only when the avatar comes from a location note and never reset on later Set calls;
        /// OnLocationImageClick tests it for null.
        /// </summary>
        private MapPos _locationMapPos;

        #endregion

        #region Interface methods

        public override void Set(Parameters value)
        {
            base.Set(value);
            if (value == null) return;

            // Overwritten on every Set, including with null when the message has no alliance id.
            _allianceId = value.Message.Body.AllianceId;
            switch (value.Message.Body.TypeId)
            {
                case MessageTypeId.AllianceInvited:
                case MessageTypeId.AllianceMemberAdded:
                case MessageTypeId.AllianceRequestAccepted:
                    ReportType.Set((int)Type.AllianceAccepted);
                    break;
                case MessageTypeId.AllianceRequestDeclined:
                    ReportType.Set((int)Type.AllianceDeclined);
                    break;
                case MessageTypeId.AllianceAchievementCompleted:
                    ReportType.Set((int)Type.AllianceAchievementCompleted);
                    // The achievement is filled only when the message carries an achievement type
                    // id.
                    if (value.Message.Body.AllianceAchievementTypeId != null)
                        AllianceAchievement.Set(value.Message.Body.AllianceAchievementTypeId.Value, value.Message.Body.AllianceAchievementLevel);
                    break;
                case MessageTypeId.AllianceRemoved:
                case MessageTypeId.AllianceMemberDeleted:
                    ReportType.Set((int)Type.AllianceRemoved);
                    break;
                case MessageTypeId.AllianceRankChanged:
                case MessageTypeId.AllianceMemberRankChanged:
                    ReportType.Set((int)Type.AllianceRankChanged);
                    break;
                case MessageTypeId.ResourcesArrived:
                case MessageTypeId.DynamicMineResourcesArrived:
                    ReportType.Set((int)Type.ResourcesArrived);
                    Resources.Set(value.Message.Body.Resources, string.Empty);
                    break;
            }

            // The avatar comes from the first note present, in the order user, location, raid
            // location; with none of them it is left unchanged.
            var notes = AdvisersReportHelper.GetNotes(value.Message);
            if (notes.UserNote != null) AvatarContext.Set(notes.UserNote);
            else if (notes.LocationNote != null)
            {
                _locationMapPos = notes.LocationNote.MapPos;
                AvatarContext.Set(notes.LocationNote);
            }
            else if (notes.RaidLocation != null) AvatarContext.Set(notes.RaidLocation);
        }

        #endregion

        #region UI handlers

        public override void ShowDetails()
        {
            base.ShowDetails();
            // A resource report without an alliance stops after being marked read.
            if (ReportType == (int)Type.ResourcesArrived && _allianceId == null) return;

            // sameAlliance becomes true when the user's alliance id matches, or when the stored
            // alliance note has a deletion time; without an alliance id both flags stay false.
            var sameAlliance = false;
            var hasAlliance = false;
            if (_allianceId != null)
            {
                using (var user = AppModel.ReadUser())
                {
                    hasAlliance = user.Alliance.HasAlliance;
                    sameAlliance = user.Alliance.HasAlliance && user.Alliance.Id == _allianceId.Value;
                    if (!sameAlliance)
                    {
                        var note = AppModel.AllianceNotes[_allianceId.Value];
                        if (note != null && note.DeletionTime.HasValue) sameAlliance = true;
                    }
                }
            }

            // A user without an alliance always gets the alliance list. A member gets their own
            // alliance info when the ids match or the referenced alliance was deleted, and
            // otherwise the description of the referenced alliance. For a member of alliance 5, a
            // report about alliance 7 opens the description of 7.
            if (!hasAlliance) AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State { TabToOpen = EmbassyContext.Tab.Alliances });
            else if (sameAlliance) AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State { TabToOpen = EmbassyContext.Tab.AllianceInfo });
            else AppViewModel.Forms.Open(FormType.AllianceDescriptionForm, new AllianceDescriptionContex.State { AllianceId = _allianceId.Value });
        }

        /// <summary>
        /// Open location, if it has realization
        /// </summary>
        public void OnLocationImageClick()
        {
            // Only resource reports with a remembered location position open the map, after which
            // the form is closed.
            if (ReportType != (int)Type.ResourcesArrived || _locationMapPos == null) return;
            AppViewModel.MainScene.OpenMap(_locationMapPos, GlobalMapContext.GlobalMapStates.Normal);
            AppViewModel.Forms.Close();
        }

        #endregion
    }
}
