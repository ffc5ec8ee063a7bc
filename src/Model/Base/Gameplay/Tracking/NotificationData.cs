/*
 * Serializable record of one notification, keyed by full field names, holding whether it was
 * local, its type and action, receive and send dates, failure, group, and deeplink target and
 * source.
 */
using System;
using Assets.Serialization;

namespace Assets.Model.Base.Gameplay.Tracking
{
    public class NotificationData
    {
        [JsonAttribute("Id")] 
        public string Id;

        [JsonAttribute("IsLocal")]
        public bool isLocal;

        [JsonAttribute("TypeId")]
        public int TypeId;

        [JsonAttribute("Action")]
        public int Action;

        [JsonAttribute("ReceivingDate")]
        public DateTime? ReceivingDate;

        [JsonAttribute("IsFailed")]
        public bool IsFailed;

        /// <summary>
        /// Date serializes under "SendingDate", so its JSON key differs from the field name.
        /// </summary>
        [JsonAttribute("SendingDate")]
        public DateTime? Date;

        [JsonAttribute("GroupId")]
        public int? GroupId;

        [JsonAttribute("TargetForm")]
        public int? DeeplinkTargetForm;

        [JsonAttribute("Source")]
        public int? DeeplinkSource;
    }
}
