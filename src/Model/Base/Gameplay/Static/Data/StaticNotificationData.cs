/*
 * Maps an int key to a notification settings group, each holding a localized name and a list of
 * notification type ids.
 */
using System.Collections.Generic;
using Assets.Model.Common.Localization;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticNotificationData
    {
        #region serialization

        [Json("n")]
        public Dictionary<int, NotificationSettingsGroupData> NotificationSettings;

        #endregion
    }

    public class NotificationSettingsGroupData
    {
        [Json("n")]
        public List<int> NotificationTypes;

        [Json("g")]
        public LocalizedText GroupName;
    }
}
