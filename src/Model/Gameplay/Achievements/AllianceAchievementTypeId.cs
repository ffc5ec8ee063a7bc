/*
 * Lists alliance achievement types numbered 1 to 17, with two alias bounds at the end.
 */
namespace Assets.Model.Gameplay.Achievements
{
    public enum AllianceAchievementTypeId
    {
        BrotherhoodOfSteel = 1,
        Raiders = 2,
        Overlords = 3,
        DogsOfWar = 4,
        Supermutants = 5,
        TheChosen = 6,
        Enclave = 7,
        Spartans = 8,
        BandOfBrothers = 9,
        KingsRanson = 10,
        Desperados = 11,
        TroopsTrained = 12,
        RaidLocationsCompleted = 13,
        ResourcesRobbed = 14,
        DailyQuestsCompleted = 15,
        TroopsKilled = 16,
        TowersUpgraded = 17,

        /// <summary>
        /// TypeBegin and TypeEnd alias 1 and 17. A loop from TypeBegin to TypeEnd inclusive visits
        /// every type, and 0 has no name.
        /// </summary>
        TypeBegin = BrotherhoodOfSteel,
        TypeEnd = TowersUpgraded
    }
}
