using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Common.SceneObjects;
using Assets.Model.Gameplay.Normalization;
using Assets.Serialization;

namespace Assets.Model.Gameplay.SectorScene
{
    /// <summary>
    /// Sector state kept in user game data; Update copies a newer server copy into this instance in
    /// place, and CalcHash folds the same fields into one value.
    /// </summary>
    public class Sector : INormalizable, IUpdatable<Sector>
    {
        [Json("i")] 
        public string Name;

        [Json("a")] 
        public string Avatar;

        [Json("s")]
        public Scene SectorScene;

        [Json("f")]
        public List<long> BuildingRepairedByUserIds;

        [Json("o")]
        public List<long> BuildingRepairedForUserIds;
        
        [Json("r")]
        public List<long> BuildingsDeletedByUserTypeIds;

        [Json("c")]
        public long LastResourceBuildingClickId;

        #region IUpdatable<Sector> impl

        /// <summary>
        /// Name and avatar are compared first so that notifications and the user-notes refresh fire
        /// only on a real change; the id lists are replaced by reference, not merged.
        /// </summary>
        public void Update(UserEditContext user, Sector sector)
        {
            var nameChanged = UpdatableUtils.Update(ref Name, sector.Name);
            var avatarChanged = UpdatableUtils.Update(ref Avatar, sector.Avatar);

            if (nameChanged)
            {
                user.Notifications.NickChanged();
            }

            if (avatarChanged)
            {
                user.Notifications.AvatarChanged();
            }

            if (nameChanged || avatarChanged)
            {
                // Runs after both fields are updated, so the notes receive the new name and avatar
                // together even when only one changed.
                AppModel.UserNotes.Update(user.Id, Name, Avatar);
                user.Sector.OnUserInfoChanged.Enqueue();
            }

            SectorScene.Update(user, sector.SectorScene);
            BuildingRepairedByUserIds = sector.BuildingRepairedByUserIds;
            BuildingRepairedForUserIds = sector.BuildingRepairedForUserIds;
            BuildingsDeletedByUserTypeIds = sector.BuildingsDeletedByUserTypeIds;
            LastResourceBuildingClickId = sector.LastResourceBuildingClickId;
        }

        /// <summary>
        /// Avatar is not part of this hash, so a change to the avatar alone leaves the hash
        /// unchanged. A null list or scene adds 0 before the next multiply.
        /// </summary>
        public int CalcHash()
        {
            var hash = Name != null ? Name.GetHashCode() : 0;
            hash = hash*397 ^ LastResourceBuildingClickId.GetHashCode();
            hash = hash*397 ^ (SectorScene != null ? SectorScene.CalcHash() : 0);

            hash = hash*397 ^ (BuildingRepairedByUserIds != null ? UpdatableUtils.CalcHash(BuildingRepairedByUserIds) : 0);
            hash = hash*397 ^ (BuildingRepairedForUserIds != null ? UpdatableUtils.CalcHash(BuildingRepairedForUserIds) : 0);
            hash = hash*397 ^ (BuildingsDeletedByUserTypeIds != null ? UpdatableUtils.CalcHash(BuildingsDeletedByUserTypeIds) : 0);

            return hash;
        }

        #endregion
        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            // The time is passed by reference and comes back as the finish time of the building
            // found, which becomes the event time.
            var building = GetNextFinishedBuilding(ref time);
            return building == null ? null : new NEventBuildingFinished(building, time);
        }

        /// <summary>
        /// Returns the last finished building in scene order whose finish time is not after the
        /// given time, and moves the time to that finish. Each later match must finish no later
        /// than the previous match, so the result is never later than the input time.
        /// </summary>
        private SceneObject GetNextFinishedBuilding(ref DateTime time)
        {
            SceneObject next = null;
            foreach (var so in SectorScene.SceneObjects)
            {
                if (so.BuildingInfo == null) continue;
                var finishTime = so.ConstructionInfo.ConstructionFinishTime;
                if (!finishTime.HasValue || (finishTime.HasValue && finishTime.Value > time)) continue;
                next = so;
                time = finishTime.Value;
            }
            return next;
        }                     
    }
}
