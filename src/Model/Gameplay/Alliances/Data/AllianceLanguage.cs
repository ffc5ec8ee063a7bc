/*
 * Alliance languages with explicit values 0 to 12.
 */
namespace Assets.Model.Gameplay.Alliances.Data
{
    public enum AllianceLanguage
    {
        None   = 0,
        English = 1,
        Russian = 2,
        German = 3,
        French = 4,
        Spanish = 5,
        Italian = 6,
        Portuguese = 7,
        Chinese = 8,
        Korean = 9,
        Japanese = 10,
        Chinese2 = 11,
        Japanese2 = 12,
        /// <summary>
        /// Unspecified has no explicit value, so it takes 13, one past Japanese2.
        /// </summary>
        Unspecified
    }
}
