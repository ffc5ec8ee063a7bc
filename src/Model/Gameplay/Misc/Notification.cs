using System.Collections.Generic;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Gameplay.Misc {
    /// <summary>
    /// Resources, buildings, abilities, items, missions or something else was updated.
    /// Need to show UI notification for player.
    /// </summary>
    public class Notification {
        /// <summary>
        /// Base UI notification. ObjectId and TypeId are fixed at construction; the other fields
        /// are set by whoever raises the notification.
        /// </summary>
        public Notification(long id, UiNotificationTypeId typeId) {
            ObjectId = id;
            TypeId = typeId;
        }

        public long ObjectId { get; private set; }

        public UiNotificationTypeId TypeId { get; private set; }

        public Resources Resources { get; set; }

        public List<int> SelectedBonuses { get; set; }

        public string Message { get; set; }

        /// <summary>The achievement whose bonus an AllianceAchievementBonusReceived pop-up shows.</summary>
        public Achievements.AllianceAchievementTypeId AllianceAchievementTypeId { get; set; }
    }

    /// <summary>
    /// Same as <see cref="Notification"/> but with specific object.
    /// </summary>
    /// <typeparam name="T">Type of updated object.</typeparam>
    public class Notification<T> : Notification
        where T : class, IUpdatable<T> {

        /// <summary>
        /// ObjectId is always 0 here; the updated object is reached through Object, which is tied
        /// to the user's context.
        /// </summary>
        public Notification(UserReadContext user, T obj, UiNotificationTypeId typeId) 
            : base(0, typeId) {

            Object = new UserRef<T>(user, obj);
        }

        public UserRef<T> Object { get; private set; }
    }
}
