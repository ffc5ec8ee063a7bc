/*
 * Builds a display name: ("Wolves", "WLF") gives "Wolves [FFF073][WLF][-]". A null or empty short
 * name returns the alliance name unchanged.
 */
namespace Assets.Model.Common.Misc

{
    public static class AllianceNameHelper
    {
        public static string GetExtendedAllianceName(string allianceName, string shortName)
        {
            return string.IsNullOrEmpty(shortName) 
                ? allianceName 
                : string.Format("{0} [{1}][{2}][-]", allianceName, "FFF073", shortName);
        }
    }
}
