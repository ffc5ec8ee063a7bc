/*
 * Backs one adviser report row in the mail form. Set copies a message's id, read flag, local-time
 * date string and report text into bindable properties, and the action methods then work from the
 * stored MessageId. Subclasses call base.Set first and then add their own fields. MarkAsRead and
 * Delete edit the user model through AppModel.EditUser.
 */
namespace Assets.ViewModel.Forms.MailForm.AdvisersReportsItems
{
    using Model;
    using Model.Common.Localization;
    using Model.Gameplay;
    using Model.Gameplay.Messages.Data;
    using Common;
    using Common.Contextes;
    using Common.Contextes.Core;

    public class BaseReportContext : SimpleContext, ISettableContext<Message>
    {
        public readonly LongProperty MessageId = new LongProperty();
        public readonly BoolProperty IsRead = new BoolProperty();
        public readonly BoolProperty IsInEditMode = new BoolProperty();
        public readonly IntProperty ReportType = new IntProperty();
        public readonly StringProperty DateTime = new StringProperty();
        public readonly StringProperty Message = new StringProperty();

        public virtual void Set(Message message)
        {
            // A null message leaves every property at its previous value.
            if (message == null) return;
            UpdateEditMode();
            MessageId.Set(message.Header.Id);
            IsRead.Set(message.Header.IsRead);
            var format = Localizer.Instance.CurrentCulture.DateTimeFormat;
            // Treats Body.Time as UTC and shifts it by the local offset for that moment; with an
            // offset of +3 hours, 09:00 becomes 12:00.
            var offset = System.TimeZone.CurrentTimeZone.GetUtcOffset(message.Body.Time);
            var date = message.Body.Time + offset;
            DateTime.Set(date.ToString(format.ShortDatePattern + " " + format.ShortTimePattern));
            Message.Set(AdvisersReportHelper.GetReportText(message));
        }

        public virtual void UpdateEditMode()
        {
            IsInEditMode.Set(MailContext.MessagesEditModeEnabled);
        }

        public virtual void MarkAsRead()
        {
            // The model is only edited when the row is still unread and AppModel.IsActive; IsRead
            // is set true locally either way.
            if (!IsRead && AppModel.IsActive)
            {
                using (var u = AppModel.EditUser())
                    u.Messages.MarkMessageAsRead(MessageId);
            }
            IsRead.Set(true);
        }

        public virtual void Delete()
        {
            using (var u = AppModel.EditUser())
                u.Messages.RemoveMessage(MessageId);
        }

        public virtual void ShowDetails()
        {
            MarkAsRead();
        }
    }
}
