/*
 * Builds one display row for a mail message: the text prefixed with date and time, whether the
 * current user sent it, and, when an alliance id is given, that alliance's emblem from the
 * alliance notes. The parameterless constructor leaves every property at its default.
 */
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.Model.Gameplay.Messages.Data;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Forms.Embassy.Emblem;
using System;

namespace Assets.ViewModel.Forms.MailDialog
{
    public class MessageListItem: SimpleContext
    {
        public readonly StringProperty MessageText = new StringProperty();

        public readonly BoolProperty MessageOwner = new BoolProperty();

        public readonly BoolProperty IsAllainceMessage = new BoolProperty();

        public readonly BoolProperty ColorIndex = new BoolProperty();

        public readonly BoolProperty IsNpcMessage = new BoolProperty();

        public readonly StringProperty MessageTime = new StringProperty();

        public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();

        public MessageListItem()
        {
        }

        public MessageListItem(Message message, bool isUserMessage, long? allianceId, bool gameCharacterMessage)
        {
            var date = message.Body.Time;
            // ColorIndex is true for ordinary messages and false for game character ones.
            ColorIndex.Set(!gameCharacterMessage);
            if (gameCharacterMessage)
            {
                // Only game character messages are shifted by the local UTC offset, so a time of
                // 10:00 shows as 13:00 at UTC+3.
                var offset = TimeZone.CurrentTimeZone.GetUtcOffset(date);
                date += offset;
            }
            // Day.month.year, then 24-hour time, a line break and the body text.
            MessageText.Set(string.Format("{0}, {1}{2}{3}", date.ToString("dd.MM.yyyy"), date.ToString("HH:mm:ss"), Environment.NewLine,message.Body.Text));
            MessageOwner.Set(isUserMessage);
            // Without an alliance id, IsAllainceMessage stays false and the emblem is not set.
            if (allianceId.HasValue)
            {
                var note = AppModel.AllianceNotes[allianceId.Value];
                IsAllainceMessage.Set(true);
                AllianceEmblem.Set(note.Logo, note.Id, note.Name);
            }
        }
    }
}
