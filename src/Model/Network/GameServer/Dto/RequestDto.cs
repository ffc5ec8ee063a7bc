/*
 * Common request body fields. They cover what the client already knows (user revision, server
 * time, quest ids), message removals and read marks, favourites, changed settings, session timing,
 * clicked resource buildings and refresh flags. The generic subclass adds a typed payload under
 * "o".
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Misc;
using Assets.Model.Gameplay.SectorScene;
using Assets.Model.Gameplay.Users.Data;
using Assets.Serialization;

namespace Assets.Model.Network.GameServer.Dto
{
    public class RequestDto
    {
        [Json("r")]
        public long KnownUserRevision;

        [Json("t")]
        public DateTime KnownServerTime;

        [Json("q")]
        public List<int> KnownQuestIds;

        [Json("n")]
        public RefreshRequestsDto RefreshRequests;

        [Json("z")]
        public IEnumerable<long> MessagesRemoveIds;

        [Json("m")]
        public IEnumerable<long> MessagesMarkAsReadIds;

        [Json("y")]
        public IEnumerable<int> GlobalMessagesMarkAsReadIds;

        [Json("k")]
        public FavoriteUser[] FavoriteUsers;

        [Json("s")]
        public UserGameSettings UpdatedSettings;

        /// <summary>
        /// Nullable, so the session start time and in-game time can be absent from a request.
        /// </summary>
        [Json("u")]
        public DateTime? CurrentUserSessionStartTime;

        [Json("g")]
        public long? CurrentUserSessionInGameTimeMs;

        [Json("e")]
        public List<ClickedBuildingInfo> ClickedResourceBuildingIds;

        #region Nested type: RefreshRequestsDto

        public class RefreshRequestsDto
        {
            [Json("n")]
            public bool RefreshKnownUserNotes;
        }

        #endregion
    }

    public class RequestDto<T> : RequestDto
    {
        [Json("o")]
        public T Value;
    }
}
