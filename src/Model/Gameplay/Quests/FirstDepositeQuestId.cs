/*
 * Names fixed prototype ids for first-deposit quests: a lower bound, and seventeen aggressive
 * quests numbered consecutively from 61500 to 61516.
 */
namespace Assets.Model.Gameplay.Quests
{
    public class FirstDepositeQuestId
    {
        /// <summary>
        /// Lowest prototype id of this range; every aggressive quest id below lies above it.
        /// </summary>
        public const int MinPrototypeId = 60000;

        /// <summary>
        /// Aggressive quest N has id 61499 + N, so quest 10 is 61509 and quest 17 is 61516.
        /// </summary>
        public const int AggressiveQuest1PrototypeId = 61500;
        public const int AggressiveQuest2PrototypeId = 61501;
        public const int AggressiveQuest3PrototypeId = 61502;
        public const int AggressiveQuest4PrototypeId = 61503;
        public const int AggressiveQuest5PrototypeId = 61504;
        public const int AggressiveQuest6PrototypeId = 61505;
        public const int AggressiveQuest7PrototypeId = 61506;
        public const int AggressiveQuest8PrototypeId = 61507;
        public const int AggressiveQuest9PrototypeId = 61508;
        public const int AggressiveQuest10PrototypeId = 61509;
        public const int AggressiveQuest11PrototypeId = 61510;
        public const int AggressiveQuest12PrototypeId = 61511;
        public const int AggressiveQuest13PrototypeId = 61512;
        public const int AggressiveQuest14PrototypeId = 61513;
        public const int AggressiveQuest15PrototypeId = 61514;
        public const int AggressiveQuest16PrototypeId = 61515;
        public const int AggressiveQuest17PrototypeId = 61516;
    }
}
