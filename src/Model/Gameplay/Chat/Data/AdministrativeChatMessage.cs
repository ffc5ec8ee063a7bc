/*
 * Carries the data of a server-generated chat event, such as a diplomatic change, tower capture or
 * achievement, under short JSON keys. Which fields are filled depends on Type, and many are
 * nullable; ChatManager builds the displayed text from them.
 */
using System;

using Assets.Model.Gameplay.Achievements;
using Assets.Model.Gameplay.Alliances.Data;
using Assets.Model.Gameplay.Map;
using Assets.Serialization;
using MapPos = Assets.Model.Base.Gameplay.Map.MapPos;

namespace Assets.Model.Gameplay.Chat.Data
{
    public class AdministrativeChatMessage
    {
        [Json("t")] public AdministrativeChatMessageType Type;
        [Json("u")] public long? UserId;
        [Json("a")] public long? AllianceA;
        [Json("b")] public long? AllianceB;
        [Json("z")] public string AllianceNameA;
        [Json("x")] public string AllianceNameB;
        [Json("i")] public long? TowerId;
        [Json("n")] public int? TowerNumber;
        [Json("l")] public int? TowerLevel;
        [Json("p")] public MapPos TowerPos;
        [Json("c")] public AllianceAchievementTypeId? AchievementTypeId;
        [Json("h")] public long? AchievementLevel;
        [Json("d")] public DateTime Time;
        [Json("e")] public AllianceEventsStatistics AllianceEventStatistics;
        [Json("s")] public long? Points;
        [Json("f")] public string Name;

    }


}
