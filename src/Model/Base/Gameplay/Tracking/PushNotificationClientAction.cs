/*
 * Serializable record of a client's action on a push notification, written with short JSON keys:
 * type id, whether local, action id, receive date, group, and deeplink target and source.
 */
using System;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Tracking
{
    public class PushNotificationClientAction
    {
        [JsonAttribute("t")]
        public int PushNotificationTypeId;

        [JsonAttribute("l")]
        public bool LocalNotification;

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
