using System;
using Assets.Model.Base.Gameplay.Common.Buff;
using Assets.Model.Base.Gameplay.Common.Buildings.ScenarioRuntime;
using Assets.Model.Base.Gameplay.Common.Requirements;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Features.Common.Data;
using Assets.Model.Base.Gameplay.Locations.Common;
using Assets.Model.Base.Gameplay.Partners.Users;
using Assets.Model.Base.Gameplay.Popups;
using Assets.Model.Base.Gameplay.ReputationObjects;
using Assets.Model.Base.Gameplay.Resources;
using Assets.Model.Base.Gameplay.Showcases;
using Assets.Model.Base.Gameplay.Statistics;
using Assets.Model.Base.Gameplay.Tasks;
using Assets.Model.Base.Gameplay.Tasks.NotificationTasks.Data.User;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Base.Gameplay.Worlds.External.Commands.DTO;
using Json;

namespace Assets.Model.Base.Gameplay.Tracking
{
    /// <summary>
    /// Payload describing what the client did with a push notification. Nullable fields are absent
    /// for notifications without a receipt time, group or deeplink.
    /// </summary>
    public class PushNotificationClientAction
    {
        [JsonAttribute("t")]
        public int PushNotificationTypeId;

        /// <summary>
        /// True for locally scheduled notifications, false for ones pushed from outside.
        /// </summary>
        [JsonAttribute("l")]
        public bool LocalNotification;

        /// <summary>
        /// Sent as "a"; the enum's underlying values must agree with the server's action ids.
        /// </summary>
        [JsonAttribute("a")]
        public PushNotificationClientActionId ActionId;

        [JsonAttribute("d")]
        public DateTime? ReceivingDate;

        [JsonAttribute("gi")]
        public int? GroupId;

        [JsonAttribute("dt")]
        public int? DeeplinkTarget;

        [JsonAttribute("ds")]
        public int? DeeplinkSource;
    }
}
