/*
 * Common reply fields: refresh timeouts, refreshed user notes, server time, quests, user revision,
 * normalization time and user game data. The generic subclass adds a typed payload under "o".
 */
using System;
using System.Collections.Generic;
using Assets.Model.Gameplay.Quests.Data;
using Assets.Model.Gameplay.Users.Data;
using Assets.Model.Gameplay.Users.Notes;
using Assets.Serialization;

namespace Assets.Model.Network.GameServer.Dto
{
    public class ResponseDto
    {
        [Json("e")]
        public long RefreshTimeoutMs;

        [Json("f")]
        public long RefreshUserNoteTimeoutMs;

        [Json("r")]
        public RefreshResultsDto RefreshResults;

        /// <summary>
        /// Initialized to DateTime.MinValue, so a freshly created DTO holds that value until a time
        /// is assigned.
        /// </summary>
        [Json("t")]
        public DateTime ServerTime = DateTime.MinValue;

        [Json("q")]
        public List<Quest> Quests;

        [Json("v")]
        public long UserRevision;

        [Json("n")]
        public DateTime? UserNormalizationTime;

        [Json("g")]
        public UserGameData UserGameData;

        #region Nested type: RefreshResultsDto

        public class RefreshResultsDto
        {
            [Json("n")]
            public List<UserNote> UserNotes;
        }

        #endregion
    }

    public class ResponseDto<T> : ResponseDto
    {
        [Json("o")]
        public T Value;
    }
}
