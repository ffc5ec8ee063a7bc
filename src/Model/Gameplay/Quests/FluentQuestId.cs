/*
 * Gives names to fixed fluent quest prototype ids. Most of them fall in the 200101–200319 block,
 * two promo ids lie far below it, and two account ids sit at 215000 and 215001.
 */
namespace Assets.Model.Gameplay.Quests
{
    public class FluentQuestId
    {
        /// <summary>
        /// Lower bound of the fluent range. BuyGunPromo (70760) and BuyImmortalsPromo (70631) lie
        /// below it, so a range test against this value does not catch them.
        /// </summary>
        public const int MinQuestFactoryPrototypeId = 200000;

        /// <summary>
        /// ResourceClickers and CollectResources share 200178, so a switch over these constants
        /// cannot list both as case labels.
        /// </summary>
        public const int ResourceClickers = 200178;
        public const int ReinforsmentFromOberon = 200183;

        /// <summary>
        /// Same value as TutorialQuests (200184); the same switch limit applies.
        /// </summary>
        public const int FinishAllTutorial = 200184;

        public const int OpenDailyPrototype = 200319;
        public const int BuildFarm = 200101;
        public const int BuildMine = 200102;

        public const int BuildiTwoFarms = 200115;
        public const int BuildTwoMines = 200116;
        public const int BuildTwoHouses = 200117;

        public const int BuildHouse = 200103;

        public const int BuildWareHouse = 200105;
        public const int BuildTwoWareHouses = 200126;
        public const int BuildBank = 200106;
        public const int BuildTwoBank = 200125;

        public const int BuildBarraks = 200108;
        public const int SteelTech = 200107;
        public const int Spearman = 200109;
        public const int Bow = 200118;
        public const int Huntress = 200119;

        public const int Mail = 200111;

        public const int Ratings = 200180;

        public const int Settings = 200127;
        public const int BlackMarket = 200121;
        public const int JoinAlliance = 200122;
        public const int ChangeName = 200123;
        public const int BuyGun = 200162;
        /// <summary>
        /// This promo id sits far below MinQuestFactoryPrototypeId.
        /// </summary>
        public const int BuyGunPromo = 70760;
        public const int BuyImmortals = 200163;
        public const int BuyImmortalsPromo = 70631;
        public const int SendTroopsToBoonker = 200171;
        public const int RecallTroopsFromBunker = 200172;
        public const int ReviveUnits = 200140;
        public const int GetDrawing = 200151;

        public const int RaidLocationQuest1 = 200110;
        public const int RaidLocationQuest2 = 200120;
        public const int RaidLocationQuest3 = 200129;
        public const int RaidLocationQuest4 = 200139;
        public const int RaidLocationQuest5 = 200150;

        public const int SendResourcesUnit = 200179;
        public const int CollectResources = 200178;
        public const int OberonReinforcements = 200128;

        public const int TutorialQuests = 200184;

        public const int BuyDrawing = 200181;
        public const int TakeIntelligence = 200156;

        /// <summary>
        /// These two ids sit at 215000 and 215001, outside the 2001xx–2003xx block of the other
        /// quests.
        /// </summary>
        public const int CreateBraredexId = 215000;
        public const int CreateFacebookId = 215001;
    }
}
