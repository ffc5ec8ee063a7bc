/*
 * Alliance reply bodies keyed by short JSON names, with the generic subclass adding a payload
 * under "o". A null AllianceGameData makes the manager skip the refresh. The troop-stat
 * dictionaries are keyed by member user id, and tower stats form a two-level dictionary.
 */
using System.Collections.Generic;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Serialization;

namespace Assets.Model.Network.GameServer.Dto
{
    public class AllianceResponseDto
    {
        [Json("e")]
        public long RefreshTimeoutMs;

        [Json("f")]
        public long RefreshUserNoteTimeoutMs;

        [Json("n")]
        public string Name;

        [Json("d")]
        public AllianceGameData AllianceGameData;

        [Json("w")]
        public KnownAllianceData KnownAllianceData;

        [Json("m")]
        public Dictionary<long, AllianceUserTroopsStats> UserTroopsStats;

        [Json("b")]
        public Dictionary<long, AllianceUserTroopsStats> UserTroopsStatsLastWeek;

        [Json("z")]
        public Dictionary<long, Dictionary<long, AllianceUserTroopsStats>> TowerUnitsStats;
    }

    public class AllianceResponseDto<T> : AllianceResponseDto
    {
        [Json("o")]
        public T Value;
    }
}
