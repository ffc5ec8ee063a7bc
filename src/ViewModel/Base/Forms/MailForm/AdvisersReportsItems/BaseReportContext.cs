using Assets.Model.Base;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.MailForm;

namespace Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
    /// <summary>
    /// Base view-model for one adviser report row. Set fills the shared fields from a message;
    /// subclasses add their own fields after calling base.Set.
    /// </summary>
    public class BaseReportContext : SimpleContext, ISettableContext<BaseReportContext.Parameters>
    {
        #region Properties

        /// <summary>
        /// Mesaage id from message.header.id
        /// </summary>
        public readonly LongProperty MessageId = new LongProperty();
        /// <summary>
        /// Is message read from message.header.isRead
        /// </summary>
        public readonly BoolProperty IsRead = new BoolProperty();
        /// <summary>
        /// Is user edit messages now
        /// </summary>
        public readonly BoolProperty IsInEditMode = new BoolProperty();
        /// <summary>
        /// Type of report
        /// </summary>
        public readonly IntProperty ReportType = new IntProperty();
        /// <summary>
        /// Message time from message.body.time
        /// </summary>
        public readonly StringProperty DateTime = new StringProperty();
        /// <summary>
        /// Full message, if user click on the message 
        /// </summary>
        public readonly StringProperty Message = new StringProperty();
        /// <summary>
        /// Is something should be show "pointer". Show which message is last.
        /// </summary>
        public readonly BoolProperty ShowPointer = new BoolProperty();

        #endregion

        #region Parameters

        public class Parameters
        {
            /// <summary>
            /// Index must be set any value. It needs to located scrolls at the same position, if some messages were deleted;
            /// </summary>
            public int Index;
            /// <summary>
            /// simple syslog message
            /// </summary>
            public Message Message;
            /// <summary>
            /// How to show time.
            /// </summary>
            public string DayFormat;
        }

        #endregion

        #region Interface methods

        public virtual void Set(Parameters value)
        {
            // A null parameter leaves every property as it was; subclasses repeat this check after
            // base.Set.
            if (value == null) return;

            // Edit mode is read from the mail form's shared flag on every Set, so reused items
            // pick up the current mode.
            UpdateEditMode();
            DateTime.Set(Localizer.GetLocalDateTimeString(time: value.Message.Body.Time, dayFormat: value.DayFormat));
            MessageId.Set(value.Message.Header.Id);
            IsRead.Set(value.Message.Header.IsRead);
            Message.Set(AdvisersReportHelper.GetReportText(value.Message));
        }


        #endregion

        #region UI handlers

        public virtual void UpdateEditMode()
        {
            IsInEditMode.Set(MailContext.MessagesEditModeEnabled);
        }

        public virtual void MarkAsRead()
        {
            // The model is only written when the item was unread and the app is active; the local
            // flag still turns true either way, so the row shows as read even if the server call
            // was skipped.
            if (!IsRead && AppModel.IsActive)
                using (var user = AppModel.EditUser())
                    user.Messages.MarkMessageAsRead(MessageId);

            IsRead.Set(true);
        }

        public virtual void Delete()
        {
            // Only the model is changed here; the item's own properties are not reset.
            using (var user = AppModel.EditUser())
                user.Messages.RemoveMessage(MessageId);
        }

        public virtual void SetPointerVisibility(bool active)
        {
            ShowPointer.Set(active);
        }

        /// <summary>
        /// Show report with more details that simple ui-item
        /// </summary>
        public virtual void ShowDetails()
        {
            // Opening details always counts as reading the report.
            MarkAsRead();
        }

        #endregion
    }
}
