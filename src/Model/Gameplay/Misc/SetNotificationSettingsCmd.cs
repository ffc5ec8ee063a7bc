/*
 * Sends the user's per-type notification settings to the game server as the
 * UnityNotificationManager.SaveSettings command. After an OK reply, OnOk writes the same
 * dictionary into the local game data through an edit context, which the using block disposes.
 */
using System.Collections.Generic;
using Assets.Model.Common.Analytics;
using Assets.Model.Network.GameServer;
using Assets.Serialization;

namespace Assets.Model.Gameplay.Misc
{
    public class SetNotificationSettingsCmd : GameCmdNoResult<SetNotificationSettingsCmd.Input>
    {
        private readonly Input _input;

        public SetNotificationSettingsCmd(Dictionary<NotificationTypeId, NotificationState> settings)
        {
            EventCategory = EventCategory.Settings;
            _input = new Input { Settings = settings };

            Init("UnityNotificationManager.SaveSettings", _input);
        }

        protected override void OnOk()
        {
            using (var context = AppModel.EditUser())
            {
                context.Notifications.SaveSettings(_input.Settings);
            }
        }

        public class Input
        {
            /// <summary>
            /// Serialized under the JSON key s.
            /// </summary>
            [Json("s")] public  Dictionary<NotificationTypeId, NotificationState> Settings;
        }
    }
}
