/*
 * Per-user notification data: a DateTime and a chosen NotificationState for each notification
 * type, serialized under short JSON keys.
 */
using System;
using System.Collections.Generic;

using Assets.Serialization;

namespace Assets.Model.Gameplay.Misc
{
    public class UnityNotificationData
    {
        [Json("s")] public Dictionary<NotificationTypeId, DateTime> MessagesLastSentDateByTypes;
        [Json("m")] public Dictionary<NotificationTypeId, NotificationState> NotificationSettings;
    }
}
